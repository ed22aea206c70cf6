/*
 * Shows the login button or the user-options button on enable, depending on whether the current
 * user is local, and hides both when servers are not used; nothing changes when loginButton is
 * unset.
 */
using UnityEngine;

public class UserOptionsVisibility : MonoBehaviour {
    public GameObject loginButton;
    public GameObject userOptionsButton;

    void OnEnable() {
        if (loginButton != null) {
            if (QuateVia.game.GameSettings.onlineSettings.useServers) {
                loginButton.SetActive(QuateVia.user.UserHandler.Instance.CurrentUser.isLocal);
                userOptionsButton.SetActive(!QuateVia.user.UserHandler.Instance.CurrentUser.isLocal);
            } else {
                loginButton.SetActive(false);
                userOptionsButton.SetActive(false);
            }
        }
    }
}
