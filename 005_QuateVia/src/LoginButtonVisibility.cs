/*
 * Shows loginButton on each enable only when the online settings use servers. Each frame, for a
 * non-local user, it makes the button clickable only while none of the auth, game and log servers
 * is processing.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginButtonVisibility : MonoBehaviour
{
    public GameObject loginButton;

    private void OnEnable()
    {
        if(loginButton != null)
        {
            if(QuateVia.game.GameSettings.onlineSettings.useServers)
            {
                loginButton.SetActive(true);
            }
            else
            {
                loginButton.SetActive(false);
            }
        }
    }

    // ugly solution, but the OnEnable _may_ be called before connection handlers are initialized
    void Update()
    {
        if(loginButton != null && loginButton.activeInHierarchy)
        {
            // Local users skip this check, so their button keeps whatever interactable state it
            // already had.
            if(!QuateVia.user.UserHandler.Instance.CurrentUser.isLocal)
            {
                loginButton.GetComponent<Button>().interactable = !QuateVia.connection.AuthServer.InstanceProcessing &&
                    !QuateVia.connection.GameServer.InstanceProcessing && !QuateVia.connection.LogServer.InstanceProcessing;
            }
        }
    }
}
