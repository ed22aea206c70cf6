/*
 * Game module for the avatar step of player creation. It loads the pending player from
 * BasePlayerCreationForm into the preview avatar and the colour choosers. On Apply it copies the
 * avatar settings back and registers the player with the selected groups. The result callback
 * either records the new player as most recent or shows an error, and both paths leave through
 * ExitModule to the scene held in the static nextModule.
 */
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.playercreation;
using QuateVia.playerselector;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.avatar.customization
{
    public class PlayerAvatarCustomization : GameModule
    {
        [Header("PlayerAvatarCustomization")]

        /// <summary>
        /// Contains wrapper for player avatar
        /// </summary>
        [SerializeField] protected PlayerAvatar playerAvatar;

        /// <summary>
        /// Items in RHS panel
        /// </summary>
        [SerializeField] protected ColorChoosers colorChoosers;

        /// <summary>
        /// This field is static, so a value given to SetPreviousModule before this module loads is
        /// still there when it exits.
        /// </summary>
        private static SceneName nextModule;

        protected virtual void Awake()
        {
            if (BasePlayerCreationForm.newPlayer == null)
            {
                Debug.LogError("No player data!");
            }

            if (colorChoosers != null)
            {
                // This happens in Awake so the choosers have the new player before their Start
                // builds the colour rows.
                colorChoosers.SetPlayer(BasePlayerCreationForm.newPlayer);
            }

            playerAvatar.playerData = BasePlayerCreationForm.newPlayer;

            // The preview avatar edits the pending player's avatar settings, and the choosers
            // write their colour IDs into them.
            playerAvatar.playerAvatarSettings = BasePlayerCreationForm.newPlayer.avatarSettings;
            playerAvatar.gameObject.SetActive(true);
        }

        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            return false;
        }

        public override bool ExitModule()
        {
            DisableGUIButtons();

            // fallback to player create scene if no previous scene set
            if (nextModule == SceneName.InvalidScene)
            {
                nextModule = SceneName.PlayerCreationScene;
            }

            // Returning to player creation drops the half-made player, so the form starts fresh.
            if (nextModule == SceneName.PlayerCreationScene)
            {
                BasePlayerCreationForm.newPlayer = null;
            }

            Game.Instance.ActivateModule(nextModule);
            return true;
        }

        /// <summary>
        /// Called from confirmbuttonbase
        /// </summary>
        internal void CreatePlayer()
        {
            // The enabled flag doubles as a guard: a second call while registration is pending
            // returns here, and only the failure path turns it back on.
            if (!this.enabled) { return; }
            this.enabled = false;

            PlayerGroup currentGroup = UserHandler.Instance.CurrentUser.CurrentGroup;

            //If should select currently selected group and it's not alrady in the list of groups for new players, add it
            if (NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup && (!currentGroup.isDefault) && (!BasePlayerCreationForm.SelectedGroupsForNewPlayer.Contains(currentGroup.groupID)))
            {
                // The current group is added only when the flag asks for it, it is not the default
                // group, and it is not already listed, so no ID appears twice.
                BasePlayerCreationForm.SelectedGroupsForNewPlayer.Add(currentGroup.groupID);
            }

            if (Game.IsDebugBuild)
            {
                Debug.Log("Registering new player with following groups (+ default):");
                BasePlayerCreationForm.SelectedGroupsForNewPlayer.PrintList();
            }

            PlayerHandler.RegisterNewPlayer(BasePlayerCreationForm.newPlayer, BasePlayerCreationForm.SelectedGroupsForNewPlayer, RegisterPlayerCallback);
        }

        public void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID)
        {
            if (result == GraphoStatusCode.SUCCESS)
            {
                Loom.QueueOnMainThread(() =>
                {

                });

                Debug.Log("Player registered: " + result);

                // The new ID goes to the front of the list of recent players, and
                // highlightNewPlayer flags it for PlayerSelector.
                List<long> players = PlayerSelector.LoadLatestPlayersFile();
                players.Insert(0, newPlayerID);
                PlayerSelector.SaveLatestPlayersFile(players);

                PlayerSelector.highlightNewPlayer = true;

                // Clearing the pending player and the chosen groups makes the next creation start
                // empty.
                BasePlayerCreationForm.newPlayer = null;
                BasePlayerCreationForm.SelectedGroupsForNewPlayer.Clear();

                nextModule = SceneName.PlayerCreationScene;

                ExitModule();
            }
            else
            {
                Debug.LogWarning("Failed to create player " + result);
                // Re-enabling allows another attempt through CreatePlayer, and hiding the choosers
                // leaves only the error dialog, whose close exits to player creation.
                this.enabled = true;

                nextModule = SceneName.PlayerCreationScene;

                if (colorChoosers != null) { colorChoosers.gameObject.SetActive(false); }

                MenuManager.Instance.ShowErrorDialog(null,
                    Language.Get("playerCreationFailed", "Servers") + " " + result,
                    () => { ExitModule(); });
            }
        }

        /// <summary>
        /// This sets where ExitModule goes, and InvalidScene is treated as player creation.
        /// </summary>
        public static void SetPreviousModule(SceneName previousModule)
        {
            nextModule = previousModule;
        }


        public virtual void Apply()
        {
            // The settings are copied before registering, so the request carries the colours
            // picked in the choosers.
            BasePlayerCreationForm.newPlayer.avatarSettings = playerAvatar.playerAvatarSettings;

            Debug.Log("Using player avatar settings: " + playerAvatar.playerAvatarSettings);

            CreatePlayer();
        }
    }
}
