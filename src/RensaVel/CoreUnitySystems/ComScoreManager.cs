using UnityEngine;

namespace RensaVel.CoreUnitySystems
{	
	/// <summary>
	/// iOS uses this class directly, so this log line is all its initialisation does.
	/// </summary>
	public class ComScoreManager : AutoConfigurable
	{		
		// client should override this to set correct app name	
        public string mAppName = "TODO_SETAPPNAME";
		
		public virtual void Initialize()
		{
			Logger.LogInfo(this, "ComScore Initialized (base class), App Name = "+mAppName, Logger.TagFlags.NO_TAG);
		}
	}
}
