using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	public class ComScoreAndroidManager : ComScoreManager
	{
		
		/// <summary>
		/// The base is not called, so nothing is initialised from Unity on Android and only a
		/// warning is logged.
		/// </summary>
		public override void Initialize()
		{
			// Initialization for Android is moved out patching additional static java code in the APK through build scripts.
			Logger.LogWarning(this, "ComScore Android Initialization is now moved to Activity Java Class :: OnCreate", Logger.TagFlags.NO_TAG);
		}
	}
}
