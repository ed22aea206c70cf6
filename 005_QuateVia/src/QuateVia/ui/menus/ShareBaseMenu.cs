/*
 * Gives share menus one shared reaction to an accepted share. When shown, it finds the scene's
 * PlayerSelector or PlayerManager. Once a share is accepted, it refreshes whichever of them exists
 * from the server and then shows a confirmation dialog. PlayerSelector wins when both exist. The
 * PlayerManager path chains two queued server calls, first groups and players and then their
 * profiles, and falls back to a forced player reload when either call fails.
 */
namespace QuateVia.ui.menus
{
	using QuateVia.connection;
	using QuateVia.playerselector;
	using QuateVia.Protobuf.User;
	using QuateVia.user;
	using UnityEngine;

	/// <summary>
	/// The base menu for all the share menu (e.g. sharing profile, sharing a group or accepting a share)
	/// </summary>
	public class ShareBaseMenu : BaseMenu
	{
		PlayerSelector plSelector;
		PlayerManager plManager;

        internal override void OnShowMenu()
        {
			// Each lookup runs only while its field is still null, so a found object is cached for
			// later showings. A scene without that object leaves the field null, and that null is
			// what picks the refresh path in HandleShareAccepted.
			if (plSelector == null)
				plSelector = FindObjectOfType<QuateVia.playerselector.PlayerSelector> ();  // null when called from Player manager.  null means refresh Player Manager.
			if (plManager == null)
				plManager = FindObjectOfType<PlayerManager> ();
        }

		/// <summary>
		/// Side-efect.. Reset the UI on the refresh..
		/// </summary>
        protected void HandleShareAccepted(bool accepted)
        {
            if (accepted) {
                // Only reached when accepted is true. With nothing to refresh it returns before
                // the confirmation dialog, so the user gets no message at all.
                if (plManager == null && plSelector == null) {
                    // a hard-luck case - log error and just bail.
                    Debug.LogError("This shouldn't happen, but of course it did: share was accepted but neither PlayerSelector nor PlayerManager was found!");
                    return;
                }
					if (plSelector != null) {  // it is null when invoked from player Manager.
						print ("SHARE ACCEPTED, about to refresh player selector..");
						plSelector.StartUpdatePlayerGroupsFromServer();  
					} else if(plManager != null) {
						print ("SHARE ACCEPTED, about to refresh player manager..");
                       GameServer.Instance.QueueNetworkCall(() => {
                           GameServer.Instance.GetGroupsAndPlayers((result, statusByte, players, groupNames) => {
                                if (result == GraphoStatusCode.OK) {
                                    // The group list is repopulated as soon as groups arrive,
                                    // before the profile update below has even been queued.
                                    plManager.playerGroupList.PopulateList();

                                    GameServer.Instance.QueueNetworkCall(() => {
                                       GameServer.Instance.UpdatePlayerProfiles(players, (updateResult, updatedPlayers) => {
                                            // update the player group in the player manager..
                                            if (updateResult == GraphoStatusCode.OK) {
                                                // Runs only after both calls succeed, refreshing the
                                                // manager's list for the current user's current
                                                // group.
                                                plManager.OnPlayerGroupChanged(UserHandler.Instance.CurrentUser.CurrentGroup.groupID);  // this will update the player list in the player manager.
                                            } else {
                                                // if updating fails
                                                PlayerSelector.ForcePlayersReload();
                                            }
                                        });
                                    }, 10);
                                } else {
                                    PlayerSelector.ForcePlayersReload();
                                }
                            });
                        }, 10);
                    }
				MenuManager.Instance.ShowMessageDialog(Language.Get("sharing_shareAcceptedTitle"), Language.Get("sharing_shareAccepted"));
            }
        }
	}
}
