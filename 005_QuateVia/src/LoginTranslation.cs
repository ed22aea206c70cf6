/*
 * On each enable, sets the label to the login text for a local user and to the logout text
 * otherwise.
 */
using TMPro;
using UnityEngine;

public class LoginTranslation : MonoBehaviour
{
    public TextMeshProUGUI tmp;

    private void OnEnable()
    {
        if(tmp != null)
        {
            tmp.text = Language.Get(QuateVia.user.UserHandler.Instance.CurrentUser.isLocal ? "loginscreen_login" : "loginscreen_logout", "Servers");
        }
    }
}
