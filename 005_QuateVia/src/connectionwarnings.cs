/*
 * Each frame, while servers are in use, shows the internet warning exactly when the player
 * selector reports any of three server failures. The message is the localized text loaded once at
 * Start, with the selector's error detail in parentheses when there is one.
 */
using QuateVia.playerselector;
using UnityEngine;

//for showing a warning icon to user when there is problem with the connection
public class ConnectionWarnings : MonoBehaviour
{
    public GameObject internetWarning;
    private string errorText;
    private PlayerSelector playerSelector;

    public TMPro.TextMeshProUGUI textComponent;

    private void Start()
    {
        // Looked up once. If no PlayerSelector exists at Start, the warning is never updated.
        playerSelector = FindObjectOfType<PlayerSelector>();
        errorText = Language.Get( "noServerConn", "Servers" );
    }

    private void Update()
    {
        if (QuateVia.game.GameSettings.onlineSettings.useServers)
        {
            if (playerSelector != null)
            {
                bool serverErrors = playerSelector.UnableToLoadPlayerProfilesFromServer || playerSelector.UnableToSendPlayerDataToServer || playerSelector.UnableToSendLogDataToServer;
                internetWarning.SetActive( serverErrors );

                if (serverErrors)
                {
                    string msg = errorText;
                    if (!string.IsNullOrEmpty( playerSelector.serverErrorText))
                        msg += " ("+playerSelector.serverErrorText+")";
                    textComponent.SetText( msg );
                }
                else
                {
                    // Clearing the detail once no failure remains keeps an old error text out of
                    // the next warning.
                    playerSelector.serverErrorText = null;
                }
            }
        }
    }
}
