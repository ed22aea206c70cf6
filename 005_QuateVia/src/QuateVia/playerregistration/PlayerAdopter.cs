/*
 * Lists this device's unregistered, non-archived players as toggle entries and registers the
 * ticked ones with the server one at a time. RegisterSelected fills a queue from the ticked
 * entries. If the current user has more than two group rights, it first switches to the group
 * assignment dialog; that dialog's confirm callback sets the phase to GroupsAssigned, so the next
 * OnShowMenu starts the run with the chosen groups. Each queued player then goes through optional
 * research code validation, registration, game state upload and minilog upload, chained through
 * callbacks. Every chain ends in PlayerRegistrationDone, which dequeues the player and either
 * continues with the next one or finishes. OnHideMenu resets every flag and, if anything was
 * registered, reloads the player selector.
 */
using System;
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerregistration
{
	/// <summary>
	/// This is the UI script for displaying full-screen players list and issuing registration calls for those players.
	/// </summary>
	public class PlayerAdopter : BaseMenu
	{
		public AdoptablePlayerEntry adoptablePlayerPrefab;
		public RectTransform playersHolder;

		[SerializeField]
		private Button adoptButton;
		/// <summary>
		/// Static. OpenPlayerAdopterIfRequired sets it to true before switching to this menu, and
		/// OnShowMenu sets it back to false after populating, so entries start ticked only on that
		/// first showing.
		/// </summary>
		public static bool PlayersSelectedByDefault;

		/// <summary>
		/// Entries currently on screen. Each successful registration removes its entry, and
		/// PlayerRegistrationDone closes the menu once this list is empty.
		/// </summary>
		private List<AdoptablePlayerEntry> playerEntries = new List<AdoptablePlayerEntry>();
		/// <summary>
		/// The head is the player being processed. RegisterNextQueued only peeks and
		/// PlayerRegistrationDone dequeues, so the head stays in place through every callback of
		/// one player's chain.
		/// </summary>
		private Queue<AdoptablePlayerEntry> selectedEntries = new Queue<AdoptablePlayerEntry>();
		/// <summary>
		/// Group IDs handed to the group assign dialog and passed to every RegisterLocalPlayer call
		/// of a run.
		/// </summary>
		private List<long> selectedGroupsForAdoptedPlayers = new List<long>();

		/// <summary>
		/// Set by any successful registration; OnHideMenu reads it to decide whether the player
		/// selector must reload.
		/// </summary>
		bool registered;
		/// <summary>
		/// Set to false while the group dialog is open, so coming back to this menu keeps the
		/// current entries and their ticks instead of rebuilding them.
		/// </summary>
		bool shouldRepopulate = true;
		/// <summary>
		/// Handed to the group dialog. It is cleared after the first confirmed assignment and
		/// restored to true only in OnHideMenu.
		/// </summary>
		bool shouldSelectCurrentGroup = true;

		private AdoptionPhase adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
		/// <summary>
		/// Moves from selection to AssignGroups when the dialog opens, to GroupsAssigned when the
		/// dialog confirms, and back to selection when a run ends or the menu hides.
		/// </summary>
		private enum AdoptionPhase
		{
			AdoptablePlayerSelection = 0,
			AssignGroups = AdoptablePlayerSelection + 1,
			GroupsAssigned = AssignGroups + 1
		}

		internal override void OnShowMenu()
		{
			// Runs when the menu shows again after the group dialog. A confirmed dialog starts the
			// run right away; a dialog left without confirming never ran its callback, so the
			// phase is still AssignGroups and drops back to selection.
			switch (adoptionPhase)
			{
				case AdoptionPhase.GroupsAssigned:
					if (Game.IsDebugBuild)
					{
						UnityEngine.Debug.Log("Registering adopted players with following groups (+ default):");
						selectedGroupsForAdoptedPlayers.PrintList();
					}
					// selectedEntries still holds the queue that RegisterSelected built, because
					// OnHideMenu returned early in AssignGroups and did not clear the entries.
					StartAdoption();

					break;
				case AdoptionPhase.AssignGroups:
					adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
					break;
			}

			// This is false on the path from the dialog, and it has to be: Populate calls
			// ClearEntries, which would empty the queue that StartAdoption has just begun.
			if (shouldRepopulate)
			{
				adoptButton.interactable = false;
				// The button is disabled first; Populate ends by calling SelectionChanged, which
				// enables it again if entries start ticked.
				Populate();

				// Stretch the bottom of the menu, if there is space for more players to select
				if (playerEntries.Count > 4)
				{
					// With more than four entries, the menu's bottom edge is set 10 units above
					// its anchor and its top edge 40 units below its anchor.
					var rectTransform = GetComponent<RectTransform>();
					rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 10);
					rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -40);
				}
			}

			PlayersSelectedByDefault = false;
		}

		internal override void OnHideMenu()
		{
			if (adoptionPhase == AdoptionPhase.AssignGroups)
			{
				// Player adoption menu will still be shown after player group assignment has been completed, so don't mess with the
				// groups in that state. The group assignment menu will handle PlayerAdoption menu showing and hiding by itself.
				return;
			}

			// Captured before the reset on the next line clears it.
			var triggerLocalPlayerReload = registered;
			registered = false;
			shouldRepopulate = true;
			shouldSelectCurrentGroup = true;
			adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
			selectedGroupsForAdoptedPlayers.Clear();

			ClearEntries();
			// The reload happens only when the player selector is the current scene;
			// ActivateModule re-enters it so the newly registered players appear.
			if (triggerLocalPlayerReload && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.PlayerSelector)
			{
				PlayerSelector.ForcePlayersReload();
				Ekapeli.EkapeliInstance.ActivateModule(SceneName.PlayerSelector);
			}
		}

		public void Close()
		{
			BackToPreviousMenu();
		}

		/// <summary>
		/// Adds the children player entries to the player list.
		/// </summary>
		private void Populate()
		{
			adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;
			
			ClearEntries();

			// Null when the local group is missing or empty, in which case no entries are built.
			var players = GetUserPlayers();
			if (players != null)
			{
				for (int i = 0; i < players.Count; i++)
				{
					var entry = Instantiate(adoptablePlayerPrefab);
					entry.transform.SetParent(playersHolder, false);
					entry.Player = players[i];
					// The tick is set before the listener is attached, so setting it does not fire
					// SelectionChanged; the call at the end of Populate syncs the button instead.
					entry.toggle.isOn = PlayersSelectedByDefault;
					// Clearing the listeners first ensures this menu's SelectionChanged is
					// attached only once per toggle.
					entry.toggle.onValueChanged.RemoveAllListeners();
					entry.toggle.onValueChanged.AddListener(SelectionChanged);

					playerEntries.Add(entry);
				}

				// Make sure the last played player is the last on the list
				playerEntries.Sort((a, b) =>
				{
					// When both players have an overview, they sort in ascending last-played time,
					// so a player with timestamp 5 comes before one with 9 and the most recent
					// player is last. Otherwise the two are compared by name.
					if(a.Player.progressOverview != null && b.Player.progressOverview != null)
						return a.Player.progressOverview.lastPlayedTimeStamp.CompareTo(b.Player.progressOverview.lastPlayedTimeStamp);
					else
						return a.Player.playerName.CompareTo(b.Player.playerName);
				});

				// Apply the sorted order to the on-screen entries as well
				for (int i = 0; i < playerEntries.Count; i++)
				{
					playerEntries[i].transform.SetAsLastSibling();
				}
			}
			
			SelectionChanged(PlayersSelectedByDefault);
		}

		/// <summary>
		/// Called when some entry was selected or deselected
		/// </summary>
		private void SelectionChanged(bool selected)
		{
			// If "All" was selected, the selection state is always "on", if some child was deselected, it is definitely "off".

			if (selected)
			{
				// A tick means at least one entry is on, so no scan is needed.
				adoptButton.interactable = true;
			}
			else
			{
				// Check if some player is selected with the toggle
				// In other cases,(when "All" is deselected) the state of toggle doesn't tell anything
				foreach (var entry in playerEntries)
				{
					// The first ticked entry found enables the button; if none is ticked, the loop
					// falls through and the button is disabled.
					if(entry.toggle.isOn)
					{
						adoptButton.interactable = true;
						return;
					}
				}

				adoptButton.interactable = false;
			}
		}

		/// <summary>
		/// Clear all the player entries from the list
		/// </summary>
		private void ClearEntries()
		{
			// Also empties the registration queue, so any pending run is dropped along with the
			// entries.
			selectedEntries.Clear();
			
			for(int i = 0; i < playerEntries.Count; i++)
			{
				Destroy(playerEntries[i].gameObject);
			}

			playerEntries.Clear();
		}

		public List<Player> GetUserPlayers()
		{
			PlayerGroup unregisteredPlayerGroup = null;
			
			unregisteredPlayerGroup = User.LoadLocalUserPlayerGroup();
			// When the archived group (index 0) does not load, no player is excluded by it.
			var archivedGroup = PlayerGroup.LoadPlayerGroupByName(User.GetArchivedPlayerGroupName(0));
			// A loaded group with players can still give an empty list, if every player is
			// registered or archived.
			if (unregisteredPlayerGroup != null && unregisteredPlayerGroup.count > 0)
			{
				List<Player> result = new List<Player>();

				foreach (var player in unregisteredPlayerGroup.iterablePlayers)
				{
					if (!player.IsRegistered)
					{
						if (archivedGroup == null || !archivedGroup.ContainsPlayerID(player.playerID))
							result.Add(player);
					}
				}

				return result;
			}

			return null;
		}

		/// <summary>
		/// Registers selected players
		/// </summary>
		public void RegisterSelected()
		{
			// The queue is rebuilt from the current ticks in list order, which is the sorted
			// order, so the least recently played player is registered first.
			selectedEntries.Clear();

			for (int i = 0; i < playerEntries.Count; i++)
			{
				var entry = playerEntries[i];
				if (entry.toggle.isOn)
				{
					selectedEntries.Enqueue(entry);
				}
			}

			if (selectedEntries.Count > 0)
			{
				// If there are some group buttons besides default group and archive group
				if (UserHandler.Instance.CurrentUser.playerGroupRights.Count > 2)	
				{
					// Show the player group assign dialog
					shouldRepopulate = false;
					adoptionPhase = AdoptionPhase.AssignGroups;
					// The callback configures the dialog once its object exists.
					MenuManager.Instance.SwitchMenu("PlayerGroupAssignDialog", dialogObj =>
					{
						var playerGroupAssignDialog = dialogObj.GetComponent<PlayerGroupAssignDialog>();

						playerGroupAssignDialog.DialogPurpose = PlayerGroupAssignDialog.GroupDialogType.NewPlayerGroupAssignment;
						// The dialog receives this list instance, and registration later reads the
						// groups from this field.
						playerGroupAssignDialog.SelectedGroups = selectedGroupsForAdoptedPlayers;
						playerGroupAssignDialog.ShowDefaultGroup = true;
						playerGroupAssignDialog.ShouldSelectCurrentGroup = shouldSelectCurrentGroup;
						playerGroupAssignDialog.OnPlayerGroupsAssigned = () =>
						{
							adoptionPhase = AdoptionPhase.GroupsAssigned;
							shouldSelectCurrentGroup = false;
						};
					});
				}
				else
				{
					// Without the dialog, groups left over from an earlier run are dropped, so
					// these players register with an empty group list.
					selectedGroupsForAdoptedPlayers.Clear();
					StartAdoption();
				}

				return;
			}
		}

		/// <summary>
		/// This starts the actual registration process.
		/// </summary>
		private void StartAdoption()
		{
			// The progress dialog stays up for the whole run and is closed only in
			// PlayerRegistrationDone.
			ProgressDialogUI.ShowProgressDialog(Language.Get("registerLocalPlayersWait", "Servers"));
			RegisterNextQueued();
		}

		/// <summary>
		/// This registers next player in the queued players.
		/// </summary>
		private void RegisterNextQueued()
		{
			// Requires a non-empty queue. Peek leaves the entry at the head until
			// PlayerRegistrationDone.
			var player = selectedEntries.Peek().Player;

			// Local data is loaded before ResearchCode is read from it.
			player.LoadLocalData();

			string oldResearchCode = player.ResearchCode;

			// Validation happens only when all four hold: research codes are asked, servers are
			// used, the user is not local, and validation is enabled.
			if (GameSettings.playerCreation.askPlayerResearchCode && GameSettings.onlineSettings.useServers
			    && !UserHandler.Instance.CurrentUser.isLocal && GameSettings.playerCreation.validatePlayerCode)
			{
				PlayerHandler.ValidateLocalPlayerCode(UserHandler.Instance.CurrentUser, player, oldResearchCode, ValidationCallback);
			}
			else
			{
				PlayerHandler.RegisterLocalPlayer(player, player.playerID, oldResearchCode, RegisterCallback, selectedGroupsForAdoptedPlayers);
			}
		}

		/// <summary>
		/// Called after research code has been validated
		/// </summary>
		private void ValidationCallback(bool result, Player player, string newResearchCode)
		{
			if (result)
			{
				// The code held before validation is passed on as the old code, while the player
				// now carries the validated one.
				string oldResearchCode = player.ResearchCode;
				if (oldResearchCode != newResearchCode)
					player.ResearchCode = newResearchCode;

				PlayerHandler.RegisterLocalPlayer(player, player.playerID, oldResearchCode, RegisterCallback, selectedGroupsForAdoptedPlayers);
			}
			else
			{
				Debug.LogWarning("Failed to validate research code " + player.ResearchCode + " for player " + player.playerName);
				// A failed validation skips registering this player and moves straight on to the
				// next.
				PlayerRegistrationDone(player.playerID);
			}
		}

		/// <summary>
		/// This is called after player has been registered to the server.
		/// </summary>
		/// <param name="updatedPlayer">Player data received from the server</param>
		private void RegisterCallback(GraphoStatusCode result, Player updatedPlayer, long oldPlayerID, long newPlayerID)
		{
			if (result == GraphoStatusCode.Success)
			{
				registered = true;
				Debug.Log("Local player " + oldPlayerID + " registered as " + newPlayerID);

				// Remove the corresponding entry from menu
				for (int i = 0; i < playerEntries.Count; i++)
				{
					var entry = playerEntries[i];
					if (entry.PlayerID == oldPlayerID)
					{
						// Entries match by the local ID the player had before registration. The
						// queue still references this entry, but PlayerRegistrationDone only
						// dequeues it.
						playerEntries.RemoveAt(i);
						Destroy(entry.gameObject);
						break;
					}
				}

				updatedPlayer.LoadLocalData();
				updatedPlayer.ChangeGraphoPointsCount(1);
				// The server-updated player is saved to disk before its game state is uploaded.
				PlayerHandler.SavePlayerToDisk(updatedPlayer);
				PlayerDataSaver.Instance.SaveToDisk();

				// The game state upload is queued on the server's call queue, and its callback
				// continues the chain.
				GameServer.Instance.QueueNetworkCall(delegate {
					GameServer.Instance.SetGameState(updatedPlayer, PlayerDataSent, false);
				});
			}
			else
			{
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerCreationFailed", "Servers") + oldPlayerID + ", " + result);
				// A failed registration ends this player's chain after showing the error.
				PlayerRegistrationDone(oldPlayerID);
			}
		}

		/// <summary>
		/// Called after player data has been sent to the server
		/// </summary>
		private void PlayerDataSent(GraphoStatusCode result, Player player, int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
		{
			if (result == GraphoStatusCode.Success)
			{
				Debug.Log("Game state set for player " + player.playerID + ", sending minilogs");

				// Minilogs are queued only after the game state has been stored successfully.
				GameServer.Instance.QueueNetworkCall(delegate {
					GameServer.Instance.SendMinilogs(player, MiniLogsSent);
				});
			}
			else
			{
				MenuManager.Instance.ShowErrorDialog("Error sending data", "Failed to send game data of player" + player.playerName + ", result code: " + result);
				PlayerRegistrationDone(player.playerID);
			}
		}

		/// <summary>
		/// Called after mini logs have been sent to the server
		/// </summary>
		private void MiniLogsSent(GraphoStatusCode result, User user, Player player)
		{
			if (result == GraphoStatusCode.Success)
			{
				Debug.Log("Minilogs sent for player " + player.playerID);
			}
			else
			{
				MenuManager.Instance.ShowErrorDialog("Error sending data", "Failed to send minilogs of player" + player.playerName + ", result code: " + result);
			}

			// Reached on both outcomes, so a failed minilog upload still moves the run on.
			PlayerRegistrationDone(player.playerID);
		}

		/// <summary>
		/// Called when every network operation for the player has been done (successes and failures)
		/// </summary>
		private void PlayerRegistrationDone(long playerID)
		{
			// The guard keeps Dequeue from throwing on an empty queue.
			if (selectedEntries.Count > 0)
				selectedEntries.Dequeue();

			// The run stops when the queue is empty or the connection is gone; players still
			// queued stay in the list with their ticks.
			if (selectedEntries.Count <= 0 || !GameServer.ConnectionAvailable)
			{
				// Set to true so the next showing rebuilds the list.
				shouldRepopulate = true;
				adoptionPhase = AdoptionPhase.AdoptablePlayerSelection;

				// Deselect the adopted players
				SelectionChanged(false);

				// The call above recomputes the button from the remaining entries' ticks without
				// changing any toggle.
				ProgressDialogUI.CloseProgressDialog();

				// Close the menu, if no players are left to be adopted
				if (playerEntries.Count <= 0)
				{
					Close();
				}
			}
			else
			{
				RegisterNextQueued();
			}
		}

		/// <summary>
		/// This opens the full-screen player adoption view if current player count is zero or
		/// the local user hasn't been checked for local login since last login.
		/// </summary>
		internal static void OpenPlayerAdopterIfRequired(int currentPlayerCount)
		{
			// Check if player has already been checked since last login.
			string prefsKey = "localPlayersChecked_" + UserHandler.Instance.CurrentUser.UserID;

			// Only open the player adopter if there are some local players (unable to join the server players) and player group directory is empty.
			if (PlayerPrefs.GetInt(prefsKey, 0) == 0 || currentPlayerCount == 0)
			{
				if (HasUnregisteredPlayers())
				{
					// The per-user flag is set only when the menu actually opens. Example: with
					// the flag already at 1 and three current players, nothing opens; with zero
					// current players it opens again whenever unregistered players exist.
					PlayerPrefs.SetInt(prefsKey, 1);
					PlayersSelectedByDefault = true;
					MenuManager.Instance.SwitchMenu("PlayerAdoption");
				}
			}
		}

		/// <summary>
		/// Checks if the local user has unregistered players.
		/// </summary>
		/// <returns>Returns true if unregistered games are found from the prefs</returns>
		private static bool HasUnregisteredPlayers()
		{
			var unregisteredPlayerGroup = User.LoadLocalUserPlayerGroup();
			return unregisteredPlayerGroup != null && unregisteredPlayerGroup.HasUnregisteredPlayers();
		}
	}
}
