using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
    /// <summary>
    /// This class implements Android specific functionality for 
    /// the Google Play Game Services platform.
    /// </summary>
    public class GooglePlayGameServicesAndroidManager : GooglePlayGameServicesManager
    {
        /// <summary>
        /// A reference to the Android Java object of our Google Play Game Services Bridge.
        /// </summary>
        private AndroidJavaObject m_javaBridge;

        /// <summary>
        /// Initialization for our Google Play Game Services Android Manager.
        /// 
        /// This will call Initialize() on our Google Play Game Services Bridge to
        /// obtain the Android platform specific Google Play Game Services object.
        /// </summary>
        public override void Init()
        {
            base.Init();

            //Fetch the java bridge interface object from the singleton
            AndroidJavaClass javaClass = new AndroidJavaClass("com.cytera.glendale.googleplaygameservices.GooglePlayGameServicesBridge");
            // If Init is not run, or the bridge is null, every call below does nothing and
            // IsSignedIn returns false.
            m_javaBridge = javaClass.CallStatic<AndroidJavaObject>("instance");
            javaClass.Dispose();
        }

        /// <summary>
        /// Begin the user initiate sign in flow on the Android platform.
        /// 
        /// This happens when the player clicks on a button or other UI element
        /// requesting GPGS functionality. This will explicitly ask them to sign-in.
        /// </summary>
        public override void BeginUserInitiatedSignIn()
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("beginUserInitiatedSignIn");
            }
        }

        /// <summary>
        /// Attempt automatic sign in on the Android platform.
        /// 
        /// This should happen when a game launches without requesting user interaction
        /// in order to periodically/silently sign in.
        /// </summary>
        public override void AttemptAutoSignIn()
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("attemptAutoSignIn");
            }
        }

        /// <summary>
        /// Is our user signed into Google Play Game Services.
        /// </summary>
        /// <returns>True if signed in, false otherwise.</returns>
        public override bool IsSignedIn()
        {
            bool isSignedIn = false;
            // Without a bridge, this reports the user as signed out rather than failing.
            if (m_javaBridge != null)
            {
                isSignedIn = m_javaBridge.Call<bool>("isSignedIn");
            }

            return isSignedIn;
        }

        /// <summary>
        /// Sign the current user out of Google Play Game Services.
        /// </summary>
        public override void SignOut()
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("signOut");
            }
        }

        /// <summary>
        /// Show all only the players completed achievements.
        /// </summary>
        public override void ShowAchievements()
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("showAchievements");
            }
        }

        /// <summary>
        /// Reveal an achievement whose state is REVEALED.
        /// 
        /// Allows achievements that are in the REVEALED states to remain
        /// in that state. This only called for achievements who we want
        /// to ensure they are listed as revealed. If they are not, then
        /// it should not be called.
        /// </summary>
        /// <param name="achievementId">The ID of the achievement to reveal</param>
        public override void RevealAchievement(string achievementId)
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("revealAchievement", achievementId);
            }
        }

        /// <summary>
        /// Unlock an achievement.
        ///  
        /// When this happens, Google Play Game Services will automatically show 
        /// a pop-up user interface element on screen to notify the user of an 
        /// achievement unlock and navigate them to the achievements interface.
        /// </summary>
        /// <param name="achievementId">The ID of the achievement to unlock</param>
        public override void UnlockAchievement(string achievementId)
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("unlockAchievement", achievementId);
            }
        }

        /// <summary>
        /// Increment an achievement.
        /// 
        /// When this happens, Google Play Game Services will automatically show 
        /// a pop-up user interface element on screen to notify the user of an 
        /// achievement increment (when the incremental achievement is fully
        /// unlocked) and navigate them to the achievements interface.
        /// </summary>
        /// <param name="achievementId">The ID of the achievement to increment by the specified number of steps</param>
        /// <param name="numStepsToIncrement">The number of steps by which to increment the specified achievement</param>
        public override void IncrementAchievement(string achievementId, int numStepsToIncrement)
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("incrementAchievement", achievementId, numStepsToIncrement);
            }
        }

        /// <summary>
        /// Set the current steps for a specific incremental achievement.
        /// </summary>
        /// <param name="achievementId">The ID of the achievement to set current steps for.</param>
        /// <param name="numSteps">The current number of steps to set the specified achievement to.</param>
        public override void SetCurrentStepsForAchievement(string achievementId, int numSteps)
        {
            // Step counts of zero or below are never forwarded to the bridge.
            if (m_javaBridge != null && numSteps > 0)
            {
                m_javaBridge.Call("setStepsForAchievement", achievementId, numSteps);
            }
        }

        /// <summary>
        /// Fetch all Achievement Metadata.
        /// 
        /// This is used when first launching your game as a means to populate/
        /// cache the list of achievements in the GooglePlayGameServicesAchievements
        /// object. This MUST be called before attempting to query any achievements
        /// data from GooglePlayGameServicesAchievements.GetAchievementByIndex( int index )
        /// because it will be null.
        /// 
        /// It should only be called once. However, it will also likely come back if
        /// the user signs out and then back in. OnAchievementsLoaded( object messageObject )
        /// will be called when this completes and all data will be populated in the 
        /// GooglePlayGameServicesAchievements object.
        /// </summary>   
        /// <param name="forceReload">If set to true, this will force a cache reload from the GPGS servers. If false, it will not. </param>  
        public override void FetchAllAchievementMetaData(bool forceReload)
        {
            if (m_javaBridge != null)
            {
                // Completion is reported later through OnAchievementsLoaded, not by this call.
                m_javaBridge.Call("fetchAllAchievementMetaData", forceReload);
            }
        }

        /// <summary>
        /// Show a specific leaderboard that we have posted scores to from within our game.
        /// </summary>
        /// <param name="leaderboardId">The ID of the leaderboard to show.</param>
        public override void ShowLeaderboard(string leaderboardId)
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("showLeaderboard", leaderboardId);
            }
        }

        /// <summary>
        /// Show all leaderboards that we have posted scores to from within our game.
        /// </summary>
        public override void ShowAllLeaderboards()
        {
            if (m_javaBridge != null)
            {
                m_javaBridge.Call("showAllLeaderboards");
            }
        }

        /// <summary>
        /// Submit a score for a leaderboard attempt to GPGS.
        /// </summary>
        /// <param name="leaderboardId">The ID of the leaderboard to submit the score to.</param>
        /// <param name="score">An integer representing the score in points.</param>
        public override void SubmitScore(string leaderboardId, long score)
        {
            if (m_javaBridge != null)
            {
                // The score is passed as a Java long, matching the long parameter.
                m_javaBridge.Call("submitScore", leaderboardId, score);
            }
        }
    }
}
