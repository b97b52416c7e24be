/*
 * Contract for objects set up from a string-keyed dictionary. Reconfigure takes a dictionary of
 * the same shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;

namespace RensaVel.CoreUnitySystems
{
	public interface IConfigurable
	{
		void Configure(IDictionary<string, object> dictionary);
		void Reconfigure(IDictionary<string, object> dictionary);
	}
}
