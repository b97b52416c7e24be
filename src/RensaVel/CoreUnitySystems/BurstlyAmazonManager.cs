namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// The Amazon build's ad manager: the same SDK calls as on Android, registered separately for
	/// the "Amazon" store tag.
	/// </summary>
	public class BurstlyAmazonManager : BurstlyAndroidManager
	{
	}
}
