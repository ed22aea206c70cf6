/*
 * Forwards Unity's application pause, focus and quit messages to C# events, so classes that are
 * not components, such as PlayerDataSaver, can react. The focus event reuses the pause handler
 * type and passes the focus flag. Each event is raised only when it has subscribers.
 */
using UnityEngine;

public class PlayerDataSaverEvents : MonoBehaviour
{

    public delegate void OnApplicationPauseHandler(bool pauseStatus);
    public event OnApplicationPauseHandler OnApplicationPauseListener;
    public event OnApplicationPauseHandler OnApplicationFocusListener;

    public delegate void OnApplicationQuitHandler();
    public event OnApplicationQuitHandler OnApplicationQuitListener;

    /// <summary>
    /// Unity calls this with true when the app pauses and false when it resumes.
    /// </summary>
    protected virtual void OnApplicationPause(bool pauseStatus)
    {
        if (OnApplicationPauseListener != null)
        {
            OnApplicationPauseListener(pauseStatus);
        }
    }

    protected virtual void OnApplicationFocus(bool focusStatus)
    {
        if (OnApplicationFocusListener != null)
        {
            OnApplicationFocusListener(focusStatus);
        }
    }

    protected virtual void OnApplicationQuit()
    {
        if (OnApplicationQuitListener != null)
        {
            OnApplicationQuitListener();
        }
    }
}
