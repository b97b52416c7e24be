/*
 * One callback that reports purchase verification with an internal id and an error code.
 */
namespace RensaVel.CoreUnitySystems
{
	public interface IDMOIAPDelegate {
		void OnVerifyPurchase(string internalId, int errorCode);
	}
}
