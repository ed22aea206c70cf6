/*
 * Builds the player's avatar from player data. Awake picks the player and takes that player's
 * avatar settings, with the gender copied in, or fresh defaults. It then runs base setup and
 * restarts a size effect that still has time left. Assigning new settings after setup applies
 * gender, items and colours at once, while an earlier assignment only marks a colour update. Worn
 * items are recorded by prefab ID. UpdateFaceModels applies head, ear and eyebrow choices to the
 * model and hands the new head to the EyeFollower.
 */
using QuateVia.avatar.items;
using QuateVia.player;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.avatar
{
    /// <summary>
    /// This MonoBehaviour attaches itself to a 3D avatar prefab in the game world and
    /// conforms it to fit with a given player's current settings/customization.
    /// </summary>
    public class PlayerAvatar : BaseAvatar
    {
        [Header("Player Avatar")]
        public bool useCurrentPlayerAvatar = true;
        /// <summary>
        /// Shared by all player avatars. When false, RestoreScaleEffect does nothing.
        /// </summary>
        internal static bool restoreScalerEffect = true;

        /// <summary>
        /// Set at the end of Awake, after base setup.
        /// </summary>
        public bool initialized
        {
            get;
            private set;
        }

        public player.Player playerData
        { get; set; }

        private PlayerAvatarSettings _avatarSettings;
        public PlayerAvatarSettings playerAvatarSettings
        {
            get => _avatarSettings;
            // Before Awake finishes, or while the object is inactive, the change is only marked.
            // Afterwards, gender is applied first and then items and colours.
            set
            {
                _avatarSettings = value;
                if(initialized && gameObject.activeInHierarchy)
                {
                    UpdateGender(false);
                    UpdateItemsAndColors(true);
                }
                else
                {
                    updated = UpdateType.Colors;
                }
             }
        }

        /// <summary>
        /// Static helper method for finding player avatars that are currently available
        /// in the scene
        /// </summary>
        /// <returns>game object of the found player avatar game object or null if none found</returns>
        public static GameObject FindActivePlayerAvatar()
        {
            // FindGameObjectsWithTag returns only active objects. The first one carrying a
            // PlayerAvatar wins.
            var playerGOs = GameObject.FindGameObjectsWithTag("Player");
            foreach (var playerGO in playerGOs)
            {
                var playerAvatar = playerGO.GetComponent<PlayerAvatar>();
                if (playerAvatar != null)
                {
                    return playerGO;
                }
            }
            return null;
        }

        protected override void Awake()
        {
            // A player assigned before Awake is kept. Otherwise the current player is used, which
            // may be null.
            if (playerData == null)
            {
                playerData = PlayerHandler.CurrentPlayer;
            }

            // Assigning through the property here always takes the deferred branch, since
            // initialized is still false.
            if (playerAvatarSettings == null)
            {
                if (useCurrentPlayerAvatar && playerData != null)
                {
                    // The player's own settings object is used, and its gender is overwritten with
                    // the player's gender.
                    playerAvatarSettings = playerData.avatarSettings;
                    playerAvatarSettings.Gender = playerData.gender;
                }
                else
                {
                    playerAvatarSettings = new PlayerAvatarSettings();
                }
            }
            // The base class receives this same settings object as its customization source.
            avatarCustomization = this._avatarSettings;

            base.Awake();

            initialized = true;

            RestoreScaleEffect();

            // Equip events are routed to EquipItem, which passes the item's prefab ID to the
            // settings.
            itemEquipListener = new ItemEquipListener(EquipItem);
        }

        /// <summary>
        /// Restarts a saved TimedAvatarScaler when none exists yet and time remains. Elapsed
        /// seconds are the player's total game time minus the saved start stamp. For example, a 10
        /// minute effect started at 1000 with a total of 1300 has 300 elapsed, which is under 600.
        /// So a scaler is added to the Game object with 10 - 300/60 = 5 minutes left. A spent
        /// effect is removed from progress instead.
        /// </summary>
        private void RestoreScaleEffect()
        {
            if(!restoreScalerEffect)
            {
                return;
            }

            if (playerData == null)
            {
                return;
            }

            if (GameObject.FindObjectOfType<TimedAvatarScaler>() == null)
            {
                QuateVia.Protobuf.ProtoTimedAvatarScaler savedScaler = playerData.progress.GetSetting<QuateVia.Protobuf.ProtoTimedAvatarScaler>(ProgressID.avatarScalerData);
                if (savedScaler != null)
                {
                    float playtimeSendWhenEnded = playerData.analysisData.TotalGameTimeSeconds;
                    float gameTimeWhenEnded = savedScaler.startTimeStamp;
                    float elapsedTime = playtimeSendWhenEnded - gameTimeWhenEnded;
                    if(Game.IsDebugBuild)
                    {
                        ErrorLog.LogInfo("ABOUT TO RESTORE SCALER, elapsed play time: " + elapsedTime+ " / "+savedScaler.durationInMinutes*60);
                    }
                    if(elapsedTime < savedScaler.durationInMinutes*60)
                    {
                        TimedAvatarScaler scaler = Game.Instance.gameObject.AddComponent<TimedAvatarScaler>();

                        // The loaded object is changed in place before being handed to the scaler.
                        // Max keeps the minutes from going below zero.
                        savedScaler.durationInMinutes = Mathf.Max(0, savedScaler.durationInMinutes - (float)elapsedTime/60);

                        scaler.ProtoData = savedScaler;

                        if (Game.IsDebugBuild)
                        {
                            ErrorLog.LogInfo("RESTORING.. " + savedScaler.durationInMinutes);
                        }
                        
                        scaler.StartScaler(true);
                    }
                    else
                    {
                        playerData.progress.RemoveSetting(ProgressID.avatarScalerData);
                    }
                }
            }
        }

        public void EquipItem(WearableItem itemDefinition, bool worn)
        {
            if(worn)
            {
                playerAvatarSettings.EquipItem(itemDefinition.prefabID);
            }
            else
            {
                playerAvatarSettings.UnEquipItem(itemDefinition.prefabID);
            }
        }

        /// <summary>
        /// Older models always use hair ID 0; new models use the settings' default hair prefab.
        /// </summary>
        protected override int GetDefaultHairID()
        {
            return IsNewAvatarModel ? playerAvatarSettings.DefaultHairPrefabID : 0;
        }

        /// <summary>
        /// Applies the settings' head, ears and eyebrows to the model in the same way as
        /// NPCAvatarSettings.UpdateModels. It also gives the EyeFollower the active head.
        /// </summary>
        internal void UpdateFaceModels()
        {
            // Finds a BaseAvatar on this object. Without it or its model instance, nothing
            // happens.
            BaseAvatar avatar = GetComponent<BaseAvatar>();

            if (avatar == null || avatar.ModelInstance == null)
            {
                return;
            }

            NewAvatarCustomization customization = avatar.ModelInstance.GetComponent<NewAvatarCustomization>();

            if (customization != null)
            {
                GameObject oldHead = customization.GetActiveHead();
                customization.ActivateHead((int)_avatarSettings.HeadModel);
                customization.ActivateEars((int)_avatarSettings.EarsModel);

                GameObject oldEyebrow = customization.GetActiveBrows();
                customization.ActivateBrows((int)_avatarSettings.EyeBrowsModel);

                if(oldEyebrow != customization.GetActiveBrows())
                {
                    // was reactivated
                    avatar.UpdateHairColor();
                }

                // new skins also require eye follower to be updated
                if (oldHead != customization.GetActiveHead() || oldEyebrow != customization.GetActiveBrows())
                {
                    NewAvatarExpressions facialExpressions = avatar.GetComponent<NewAvatarExpressions>();
                    if (facialExpressions != null)
                    {
                        var currentExpression = facialExpressions.CurrentExpression;
                        facialExpressions.SetupSkins(customization.GetActiveHead().GetComponent<SkinnedMeshRenderer>(), customization.GetActiveBrows().GetComponent<SkinnedMeshRenderer>());
                    }
                }

                EyeFollower ef = GetComponent<EyeFollower>();
                if (ef != null)
                {
                    // SetHeadModel refreshes the follower's head renderer, so the visibility check
                    // that gates its Update tracks the new head.
                    ef.SetHeadModel(customization.GetActiveHead());
                }
            }
        }
    }
}
