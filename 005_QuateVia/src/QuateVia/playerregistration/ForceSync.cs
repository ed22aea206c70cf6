/*
 * Menu that lists the current user's registered, non-archived players as toggle rows and lets the
 * user push the selected players' data to the server or discard their local copies. Rows are
 * rebuilt every time the menu is enabled, and the selection is read from the toggles only when an
 * action button runs. Both actions require servers enabled, a non-local user and an available
 * connection; otherwise they show an error dialog.
 */
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;
using QuateVia.game;
using System.IO;
using static QuateVia.player.PlayerHandler;

namespace QuateVia.playerregistration
{
	public class ForceSync : BaseMenu
	{
		public void Close (bool reload)
		{
			this.ClearEntries ();
			MenuManager.Instance.BackToPreviousMenu ();
			// Reloading applies only when the player list scene is current; from any other scene
			// the menu just returns to the previous one.
			if (reload && Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.PlayerListMenu) {
				UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup ();
				PlayerSelector.ForcePlayersReload ();
				Game.Instance.ActivateModule (SceneName.PlayerListMenu, false);
			}
		}

		private void OnEnable()
		{
			this.Populate();
		}

		private void Populate()
		{
			// Clearing first keeps repeated enables from stacking duplicate rows.
			this.ClearEntries();
			List<Player> userPlayers = this.GetUserPlayers();
			if (userPlayers != null)
			{
				for (int i = 0; i < userPlayers.Count; i++)
				{
					AdoptablePlayerEntry adoptablePlayerEntry = Object.Instantiate<AdoptablePlayerEntry>(this.adoptablePlayerPrefab);
					adoptablePlayerEntry.transform.SetParent(this.playersHolder, false);
					adoptablePlayerEntry.Player = userPlayers[i];
					this.playerEntries.Add(adoptablePlayerEntry);

				}
			}
		}

		private void ClearEntries()
		{
			// The selection is cleared along with the rows, so it never refers to destroyed
			// entries.
			this.selectedEntries.Clear();
			for (int i = 0; i < this.playerEntries.Count; i++)
			{
				Object.Destroy(this.playerEntries[i].gameObject);
			}
			this.playerEntries.Clear();
		}

		public List<Player> GetUserPlayers()
		{
			PlayerGroup playerGroup = UserHandler.Instance.CurrentUser.CurrentGroup;
			// Null for no group or an empty group; a group whose players are all unregistered or
			// archived gives an empty list instead.
			if (playerGroup != null && playerGroup.count > 0)
			{
				List<Player> list = new List<Player>();
				foreach (Player player in playerGroup.iterablePlayers)
				{
					if (player.IsRegistered && !PlayerManager.IsArchived(player.playerID))
					{
						list.Add(player);
					}
				}
				return list;
			}
			return null;
		}

		public void ForceUploadSelected()
		{
			if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && connection.GameServer.ConnectionAvailable) {
				Debug.Log ("Force send player data");
				this.UpdateSelected();
				for (int i = 0; i < this.selectedEntries.Count; i++) {
					Player p = this.selectedEntries [i].Player;
					if (p.IsRegistered) {
						// Local data is loaded before sending, so the upload carries what is
						// stored on the device.
						p.LoadLocalData();
						PlayerHandler.SendPlayerData(p, true);
					}
				}
			} else {
				MenuManager.Instance.ShowErrorDialog(null, "No server connection!");
			}
		}

		public void ForceDownloadSelected()
		{
			if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal && connection.GameServer.ConnectionAvailable) {
				Debug.Log ("Force load player data");
				this.UpdateSelected();
				for (int i = 0; i < this.selectedEntries.Count; i++) {
					Player p = selectedEntries [i].Player;
					if (p.IsRegistered) {
						// Deleting the local file is the whole download step; Close(true) then
						// reloads the player list without those files.
						FileInfo fileInfo = PlayerHandler.GetPlayerFile(p.playerID);
						if (fileInfo.Exists)
						{
							fileInfo.Delete();
							fileInfo.Refresh();
						}
					}
				}
				this.Close(true);
			} else {
				MenuManager.Instance.ShowErrorDialog(null, "No server connection!");
			}

		}

		private void UpdateSelected()
		{
			this.selectedEntries.Clear();
			for (int i = 0; i < this.playerEntries.Count; i++)
			{
				AdoptablePlayerEntry adoptablePlayerEntry = this.playerEntries[i];
				// The selection comes from the toggle states at the moment the action runs.
				if (adoptablePlayerEntry.toggle.isOn)
				{
					this.selectedEntries.Add(adoptablePlayerEntry);
				}
			}
		}

		public AdoptablePlayerEntry adoptablePlayerPrefab;

		public RectTransform playersHolder;

		private List<AdoptablePlayerEntry> playerEntries = new List<AdoptablePlayerEntry>();

		private List<AdoptablePlayerEntry> selectedEntries = new List<AdoptablePlayerEntry>();
	}
}
