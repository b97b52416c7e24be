using UnityEngine;
using System.Collections.Generic;
using RensaVel.CoreUnitySystems.Utility;

namespace RensaVel.CoreUnitySystems.Utility.Algorithms
{
	/// <summary>
	/// Interface that defines the contract for external classes that support the Topology methods in this module.
	/// </summary>
	public interface ITopologicalNode
	{
		// Return a string that uniquely IDs this node.
		string TopologicalIdentifier { get; }

		// Return a list of TopologicalIDs this asset depends on.
		List<string> TopologicalDependencies { get; }
	}
}
