/*
 * Enums for asset deployment type and a reachability mode: any network, or WiFi only.
 */
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public enum ELVOFENAssetDeploymentType {
		Embedded,
		Required,
		Optional,
		Premium
	}

	public enum ELVOFENNetworkReachabilityMode {
		Any,
		WiFiOnly
	}
}
