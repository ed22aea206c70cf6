/*
 * Shows the adopt button only when servers are in use, the current user is not local, a connection
 * is available and some player group has unregistered players; the check is made again each time
 * the object is enabled.
 */
using QuateVia.connection;
using QuateVia.user;
using UnityEngine;

public class AdoptButtonVisibility : MonoBehaviour 
{
    public GameObject adoptButton;

	
	void OnEnable()
	{
        if (adoptButton != null)
	    {
            // Any one of these conditions hides the button and ends the check before the local
            // user group is loaded.
            if (!QuateVia.game.GameSettings.onlineSettings.useServers ||
                UserHandler.Instance.CurrentUser.isLocal ||
                !GameServer.ConnectionAvailable)
            {
                adoptButton.SetActive(false);
                return;
            }


            var localUserGroup = User.LoadLocalUserPlayerGroup();
            var showAdopt = UserHandler.Instance.CurrentUser.CurrentGroup.HasUnregisteredPlayers() || 
                                (localUserGroup != null && localUserGroup.HasUnregisteredPlayers());

            adoptButton.SetActive(showAdopt);
	    }
		
	}
}
