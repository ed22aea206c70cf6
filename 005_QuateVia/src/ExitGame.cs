/*
 * On click, either leaves the running level for the previous menu or shuts the application down,
 * depending on the exitType set in the inspector.
 */
using QuateVia;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Script to exit game. Depending on exitType, either the current level
/// is aborted or the application is exited.
/// </summary>
public class ExitGame : MonoBehaviour
{
    public enum ExitType
    {
        AbortLevel,
        ExitApplication
    }

    public ExitType exitType;

    public void OnClick()
    {
        if (exitType == ExitType.AbortLevel)
        {
            var ingameGame = GameModule.FindModule<BaseTrialGame>();
            // Without a running trial game nothing happens beyond the log, not even the menu
            // change.
            if (ingameGame == null)
            {
                Debug.LogError("Could not find BaseTrialGame component in " + SceneManager.GetActiveScene().name);
                return;
            }

            MenuManager.Instance.BackToPreviousMenu();
            ingameGame.AbortLevel();
        }
        else
        {
            // GUI buttons are disabled before exiting, so no other button can be pressed on the
            // way out.
            GameModule.DisableGUIButtons();
            Ekapeli.ExitGame();
        }

    }
}
