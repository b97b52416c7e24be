/*
 * Base class for the game-services bridge. Its request methods are virtual and do nothing, and
 * IsSignedIn reports false, so a platform subclass must override them. Its On* methods each take
 * one string, write a debug log line and raise the matching static event. Callbacks that carry
 * data first parse the string as JSON with LitJson, turn string-encoded numbers into int or long,
 * and wrap them in AchievementMetaData or ScoreSubmissionData. Init must run before Instance
 * returns anything other than null.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace RensaVel.CoreUnitySystems
{
    public class GooglePlayGameServicesManager : MonoBehaviour
    {
        /// <summary>
        /// Declared order matters: OnAchievementMetaDataReceived casts the numeric "state" field to
        /// this enum, so 0 is UNLOCKED, 1 is REVEALED and 2 is HIDDEN.
        /// </summary>
        public enum AchievementState
        {
            UNLOCKED,
            REVEALED,
            HIDDEN
        }

        /// <summary>
        /// Declared order matters: the numeric "type" field is cast to this enum, so 0 is STANDARD
        /// and 1 is INCREMENTAL.
        /// </summary>
        public enum AchievementType
        {
            STANDARD,
            INCREMENTAL
        }

        /// <summary>
        /// One achievement's data as built by OnAchievementMetaDataReceived; progress is derived
        /// there rather than read from the JSON.
        /// </summary>
        public class AchievementMetaData
        {
            public string achievementId;

            public int currentSteps;

            public string description;

            public string formattedCurrentSteps;

            public string formattedTotalSteps;

            public long lastUpdatedTimestamp;

            /// <summary>
            /// Value from 0 to 1 when the steps are in range: currentSteps/totalSteps for
            /// incremental achievements, otherwise 1 when unlocked and 0 when not.
            /// </summary>
            public double progress;

            public string name;

            public string revealedImageUri;

            public AchievementState state;

            public int totalSteps;

            public AchievementType type;

            public string unlockedImageUri;
        }

        /// <summary>
        /// Result of a successful score submission, built from the "result" object of the callback
        /// JSON.
        /// </summary>
        public class ScoreSubmissionData
        {
            public string leaderboardId;

            public bool newBest;

            public long rawScore;

            public string formattedScore;
        }

        /// <summary>
        /// Set only by Init; read through Instance.
        /// </summary>
        public static GooglePlayGameServicesManager s_instance;

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised directly even when nothing
        /// has subscribed.
        /// </summary>
        public static event Action SignInCancelledEvent = delegate
        {
        };

        public static event Action AutoSignInIgnoredEvent = delegate
        {
        };

        public static event Action SignInFailedEvent = delegate
        {
        };

        public static event Action SignInSucceededEvent = delegate
        {
        };

        /// <summary>
        /// The achievement events carry the achievement id received by the matching callback.
        /// </summary>
        public static event Action<string> AchievementUnlockedEvent = delegate
        {
        };

        public static event Action<string> AchievementUnlockFailedEvent = delegate
        {
        };

        public static event Action<string> AchievementRevealedEvent = delegate
        {
        };

        public static event Action<string> AchievementIncrementedEvent = delegate
        {
        };

        /// <summary>
        /// Carries the achievement id and the currentValue parsed in OnAchievementStepsSet.
        /// </summary>
        public static event Action<string, int> AchievementStepsSetEvent = delegate
        {
        };

        public static event Action<string> AchievementUnknownEvent = delegate
        {
        };

        public static event Action<string> AchievementNotIncrementalEvent = delegate
        {
        };

        public static event Action LicenseCheckFailedEvent = delegate
        {
        };

        public static event Action NetworkErrorNoDataEvent = delegate
        {
        };

        public static event Action NetworkErrorStaleDataEvent = delegate
        {
        };

        public static event Action NetworkErrorOperationDeferredEvent = delegate
        {
        };

        public static event Action ReconnectRequiredEvent = delegate
        {
        };

        public static event Action InternalErrorEvent = delegate
        {
        };

        public static event Action UnknownErrorEvent = delegate
        {
        };

        /// <summary>
        /// Raised with the list built by OnAchievementMetaDataReceived, which may be empty.
        /// </summary>
        public static event Action<List<AchievementMetaData>> AchievementMetaDataReceivedEvent = delegate
        {
        };

        /// <summary>
        /// Carries the leaderboard id and the error text from the failure JSON.
        /// </summary>
        public static event Action<string, string> SubmitScoreFailedEvent = delegate
        {
        };

        public static event Action<ScoreSubmissionData> SubmitScoreSucceededEvent = delegate
        {
        };

        /// <summary>
        /// Null until Init has run on some instance.
        /// </summary>
        public static GooglePlayGameServicesManager Instance => s_instance;

        public virtual void Init()
        {
            // Later calls to Init replace the stored instance, so the most recent caller becomes
            // Instance.
            s_instance = this;
        }

        public virtual void BeginUserInitiatedSignIn()
        {
        }

        public virtual void AttemptAutoSignIn()
        {
        }

        /// <summary>
        /// The base version always reports false, so GooglePlayServicesEventReceiver's delayed
        /// achievement report does nothing unless a subclass overrides this.
        /// </summary>
        public virtual bool IsSignedIn()
        {
            return false;
        }

        public virtual void SignOut()
        {
        }

        public virtual void ShowLeaderboard(string leaderboardId)
        {
        }

        public virtual void ShowAllLeaderboards()
        {
        }

        public virtual void SubmitScore(string leaderboardId, long score)
        {
        }

        public virtual void ShowAchievements()
        {
        }

        public virtual void RevealAchievement(string achievementId)
        {
        }

        public virtual void UnlockAchievement(string achievementId)
        {
        }

        public virtual void IncrementAchievement(string achievementId, int numStepsToIncrement)
        {
        }

        public virtual void SetCurrentStepsForAchievement(string achievementId, int numSteps)
        {
        }

        /// <summary>
        /// In the base class nothing is fetched, so AchievementMetaDataReceivedEvent fires only
        /// when a subclass or caller invokes OnAchievementMetaDataReceived.
        /// </summary>
        public virtual void FetchAllAchievementMetaData(bool forceReload)
        {
        }

        /// <summary>
        /// The string argument is ignored; it is there so that every callback has the same
        /// one-string signature.
        /// </summary>
        public virtual void OnSignInCancelled(string emptyString)
        {
            Logger.LogDebug(this, "OnUserCanceledSignIn");
            GooglePlayGameServicesManager.SignInCancelledEvent();
        }

        public virtual void OnAutoSignInIgnored(string emptyString)
        {
            Logger.LogDebug(this, "OnAutoSignInIgnored");
            GooglePlayGameServicesManager.AutoSignInIgnoredEvent();
        }

        public virtual void OnSignInFailed(string emptyString)
        {
            Logger.LogDebug(this, "OnSignInFailed");
            GooglePlayGameServicesManager.SignInFailedEvent();
        }

        public virtual void OnSignInSucceeded(string emptyString)
        {
            Logger.LogDebug(this, "OnSignInSucceeded");
            GooglePlayGameServicesManager.SignInSucceededEvent();
        }

        public virtual void OnAchievementUnlocked(string achievementId)
        {
            Logger.LogDebug(this, "OnAchievementUnlocked");
            GooglePlayGameServicesManager.AchievementUnlockedEvent(achievementId);
        }

        public virtual void OnAchievementUnlockFailed(string achievementId)
        {
            Logger.LogDebug(this, "OnAchievementUnlockFailed");
            GooglePlayGameServicesManager.AchievementUnlockFailedEvent(achievementId);
        }

        public virtual void OnAchievementRevealed(string achievementId)
        {
            Logger.LogDebug(this, "OnAchievementRevealed");
            GooglePlayGameServicesManager.AchievementRevealedEvent(achievementId);
        }

        public virtual void OnAchievementIncremented(string achievementId)
        {
            Logger.LogDebug(this, "OnAchievementIncremented");
            GooglePlayGameServicesManager.AchievementIncrementedEvent(achievementId);
        }

        public virtual void OnAchievementStepsSet(string json)
        {
            // The payload must be a JSON object with "achievementId" and "currentValue".
            IDictionary<string, object> dictionary = LitJson.JsonMapper.ToObjectSimple(json).AsDic();
            Logger.LogDebug(this, "OnAchievementStepsSet");
            string achievementId = dictionary["achievementId"] as string;
            // Explicit unboxing succeeds only if the parsed value is a boxed int; any other boxed
            // type throws InvalidCastException.
            int currentValue = (int)dictionary["currentValue"];
            GooglePlayGameServicesManager.AchievementStepsSetEvent(achievementId, currentValue);
        }

        public virtual void OnAchievementUnknown(string achievementId)
        {
            Logger.LogDebug(this, "OnAchievementUnknown");
            GooglePlayGameServicesManager.AchievementUnknownEvent(achievementId);
        }

        public virtual void OnAchievementNotIncremental(string achievementId)
        {
            Logger.LogDebug(this, "OnAchievementNotIncremental");
            GooglePlayGameServicesManager.AchievementNotIncrementalEvent(achievementId);
        }

        public virtual void OnLicenseCheckFailed(string emptyString)
        {
            Logger.LogDebug(this, "OnLicenseCheckFailed");
            GooglePlayGameServicesManager.LicenseCheckFailedEvent();
        }

        public virtual void OnNetworkErrorNoData(string emptyString)
        {
            Logger.LogDebug(this, "OnNetworkErrorNoData");
            GooglePlayGameServicesManager.NetworkErrorNoDataEvent();
        }

        public virtual void OnNetworkErrorStaleData(string emptyString)
        {
            Logger.LogDebug(this, "OnNetworkErrorStaleData");
            GooglePlayGameServicesManager.NetworkErrorStaleDataEvent();
        }

        public virtual void OnNetworkErrorOperationDeferred(string emptyString)
        {
            Logger.LogDebug(this, "OnNetworkErrorOperationDeferred");
            GooglePlayGameServicesManager.NetworkErrorOperationDeferredEvent();
        }

        public virtual void OnReconnectRequired(string emptyString)
        {
            Logger.LogDebug(this, "OnReconnectRequired");
            GooglePlayGameServicesManager.ReconnectRequiredEvent();
        }

        public virtual void OnInternalError(string emptyString)
        {
            Logger.LogDebug(this, "OnInternalError");
            GooglePlayGameServicesManager.InternalErrorEvent();
        }

        public virtual void OnUnknownError(string emptyString)
        {
            Logger.LogDebug(this, "OnUnknownError");
            GooglePlayGameServicesManager.UnknownErrorEvent();
        }

        public virtual void OnAchievementMetaDataReceived(string jsonToParse)
        {
            List<AchievementMetaData> list = new List<AchievementMetaData>();
            // The as-cast means a payload that is not a JSON object produces an empty list instead
            // of an exception, and the event is still raised.
            IDictionary<string, object> dictionary = LitJson.JsonMapper.ToObjectSimple(jsonToParse) as IDictionary<string, object>;
            if (dictionary != null)
            {
                // Each element of the "achievements" array is read as one achievement object.
                foreach (object item in dictionary["achievements"] as ArrayList)
                {
                    IDictionary<string, object> achievementDictionary = item as IDictionary<string, object>;
                    AchievementMetaData achievementMetaData = new AchievementMetaData();
                    achievementMetaData.achievementId = (achievementDictionary["achievementId"] as string);
                    // Numeric fields come in as strings; Convert.ToInt32 of a null string returns
                    // 0, so a missing-string value becomes 0 rather than throwing.
                    achievementMetaData.currentSteps = Convert.ToInt32(achievementDictionary["currentSteps"] as string);
                    achievementMetaData.description = (achievementDictionary["description"] as string);
                    achievementMetaData.formattedCurrentSteps = (achievementDictionary["formattedCurrentSteps"] as string);
                    achievementMetaData.formattedTotalSteps = (achievementDictionary["formattedTotalSteps"] as string);
                    achievementMetaData.lastUpdatedTimestamp = Convert.ToInt64(achievementDictionary["lastUpdatedTimestamp"] as string);
                    achievementMetaData.name = (achievementDictionary["name"] as string);
                    achievementMetaData.revealedImageUri = (achievementDictionary["revealedImageUri"] as string);
                    // The integer is cast directly to the enum, so values outside 0 to 2 are kept
                    // as undefined enum values without any error.
                    achievementMetaData.state = (AchievementState)Convert.ToInt32(achievementDictionary["state"] as string);
                    achievementMetaData.totalSteps = Convert.ToInt32(achievementDictionary["totalSteps"] as string);
                    achievementMetaData.type = (AchievementType)Convert.ToInt32(achievementDictionary["type"] as string);
                    achievementMetaData.unlockedImageUri = (achievementDictionary["unlockedImageUri"] as string);
                    // Progress defaults to 0, which covers standard achievements that are not
                    // unlocked.
                    achievementMetaData.progress = 0.0;
                    if (achievementMetaData.type == AchievementType.INCREMENTAL)
                    {
                        // Example: 3 of 10 steps gives 0.3. The division is done in float and then
                        // widened to double; with totalSteps 0 it gives NaN or Infinity instead of
                        // throwing.
                        achievementMetaData.progress = (float)achievementMetaData.currentSteps / (float)achievementMetaData.totalSteps;
                    }
                    else if (achievementMetaData.state == AchievementState.UNLOCKED)
                    {
                        achievementMetaData.progress = 1.0;
                    }
                    list.Add(achievementMetaData);
                }
            }
            Logger.LogDebug(this, "OnAchievementMetaDataReceived");
            if (GooglePlayGameServicesManager.AchievementMetaDataReceivedEvent != null)
            {
                GooglePlayGameServicesManager.AchievementMetaDataReceivedEvent(list);
            }
        }

        public virtual void OnSubmitScoreFailed(string json)
        {
            // The values sit inside a nested "result" object, not at the top level of the JSON.
            IDictionary<string, object> dictionary = LitJson.JsonMapper.ToObjectSimple(json).AsDic()["result"].AsDic();
            string leaderboardId = dictionary["leaderboardId"] as string;
            string error = dictionary["error"] as string;
            // The whole raw JSON is logged, not only the parsed fields.
            Logger.LogDebug(this, "OnSubmitScoreFailed: " + json);
            GooglePlayGameServicesManager.SubmitScoreFailedEvent(leaderboardId, error);
        }

        public virtual void OnSubmitScoreSucceeded(string json)
        {
            IDictionary<string, object> dictionary = LitJson.JsonMapper.ToObjectSimple(json).AsDic()["result"].AsDic();
            ScoreSubmissionData scoreSubmissionData = new ScoreSubmissionData();
            scoreSubmissionData.leaderboardId = (dictionary["leaderboardId"] as string);
            // "newBest" must parse as a JSON boolean so that unboxing to bool succeeds.
            scoreSubmissionData.newBest = (bool)dictionary["newBest"];
            // The score arrives as a string and is converted to long; a null string converts to 0.
            scoreSubmissionData.rawScore = Convert.ToInt64(dictionary["rawScore"] as string);
            scoreSubmissionData.formattedScore = (dictionary["formattedScore"] as string);
            Logger.LogDebug(this, "OnSubmitScoreSucceeded: " + json);
            GooglePlayGameServicesManager.SubmitScoreSucceededEvent(scoreSubmissionData);
        }
    }
}
