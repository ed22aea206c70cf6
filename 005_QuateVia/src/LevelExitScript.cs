/*
 * Lets the player leave a level. While the level has started, Escape exits the module and
 * Shift+Escape aborts the level; the OnClick button exits unless a menu is open. The Escape
 * handler is subscribed only while the component is enabled, and Start disables it when no
 * BaseTrialGame module is found.
 */
using QuateVia.ingame;
using UnityEngine;

[DisallowMultipleComponent]
public class LevelExitScript : MonoBehaviour {
    private BaseTrialGame gameModule;

    // Use this for initialization
    private void Start() {
        gameModule = GameModule.FindModule<BaseTrialGame>();

        if (gameModule == null) {
            Debug.LogError("Could not find BaseTrialGame");
            enabled = false;
        }
    }

    private void OnEnable()
    {
        GInput.OnEscapePressedEvent += OnEscPressed;
    }

    private void OnDisable()
    {
        GInput.OnEscapePressedEvent -= OnEscPressed;
    }

    /// <summary>
    /// Returns true only when a started level was acted on; otherwise Escape is left unhandled.
    /// </summary>
    private bool OnEscPressed()
    {
        if (gameModule.levelStarted)
        {
            if (GInput.GetKey(KeyCode.LeftShift) || GInput.GetKey(KeyCode.RightShift))
            {
                // Disabling first also unsubscribes the handler, so further Escape presses are
                // ignored during the abort.
                enabled = false;
                gameModule.AbortLevel(true);            
            }
            else
            {
                gameModule.ExitModule();
            }
            return true;
        }
        return false;
    }

    public void OnClick()
    {
        if (!MenuManager.Instance.InMenus())
        {
            gameModule.ExitModule();
        }
    }

}
