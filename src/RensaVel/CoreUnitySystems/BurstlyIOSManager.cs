/*
 * Inherits BurstlyManager unchanged, so every virtual keeps its base behavior.
 */
using UnityEngine;
using LitJson;


namespace RensaVel.CoreUnitySystems
{
	public class BurstlyIOSManager : BurstlyManager
	{
		
	}
}
