/*
 * Initializes with identity and device strings, sets the server, network and concurrency options,
 * and fetches the local and server catalogs. It also queues downloads by asset name and suspends,
 * resumes, counts or stops the queue.
 */
using RensaVel.CoreUnitySystems;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems
{	
	//this is the interface defining what the native plugin needs to support
	public interface IDMOAssetManagerHelper
	{
		void Initialize(string gameObjectName, string tag, string ampsPath, string appName, string locale, string quality, string version, string device, string sizeString);
		
		void SetUseStagingServer(bool useStagingServer);
		void SetNetworkReachabilityMode(ELVOFENNetworkReachabilityMode reachabilityMode);
		void SetMaxConcurrentDownloads(int maxConcurrentDownloads);
		
		void DownloadAssetCatalogFromServer(bool doBuildAssetCatalog);
		/// <summary>
		/// The local catalog is keyed by string. The server catalog comes back as a plain list.
		/// </summary>
		Dictionary<string, ELVOFENAsset> GetCurrentLocalAssetCatalog();
		List<ELVOFENAsset> GetServerAssetCatalog();
		
		void DownloadAssetNamed(string assetName, Dictionary<string, object> userInfo);
		/// <summary>
		/// This overload names a specific asset version. In both overloads, userInfo is a
		/// dictionary passed along with the request.
		/// </summary>
		void DownloadAssetNamed(string assetName, string assetVersion, Dictionary<string, object> userInfo);
		void AddAssetToLocalAssetCatalog(ELVOFENAsset asset);
		
		bool ServerHasNewerVersionForAssetNamed(string assetName);
		string LatestVersionForAssetNamed(string assetName);
		
		void SuspendDownloadQueue();
		void ResumeDownloadQueue();
		/// <summary>
		/// Returns how many downloads are still waiting. Suspend and resume pause and continue the
		/// queue without emptying it.
		/// </summary>
		int PendingDownloads();
		void StopAllDownloads();
	}
}
