/*
 * Callbacks for loading the server list and for asset download events. Each one receives its
 * result as a single JSON string, including failures and progress updates.
 */
using RensaVel.CoreUnitySystems;

namespace RensaVel.CoreUnitySystems
{
	public interface IDMOAssetManagerDelegate {
		void OnServerListLoaded(string resultJSON);
		void OnServerListLoadFailed(string resultJSON);
		
		void OnAssetDownloadAllFinished(string resultJSON);
		
		void OnAssetDownloadComplete(string resultJSON);
		void OnAssetDownloadCanceled(string resultJSON);
		void OnAssetDownloadStarted(string resultJSON);
		void OnAssetDownloadFailed(string resultJSON);
		void OnAssetDownloadProgressUpdate(string resultJSON);
		void OnAssetDownloadTotalProgressUpdate(string resultJSON);
		
		
	}
}
