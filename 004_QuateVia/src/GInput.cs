using UnityEngine;
using System.Collections.Generic;
using QuateVia;

/// <summary>
/// Use this class instead of Input class.
/// This class provides a way to disable all input processing and has a method to manage Escape key handling.
/// </summary>
public class GInput
{
    private static List<EscapeHandler> escapeHandlers = new List<EscapeHandler>();
    private static List<EscapeHandler> copyEscapeHandlers = new List<EscapeHandler>();
    private static List<EscapeHandler> escapeHandlersBackup = new List<EscapeHandler>();

    private static bool _inputEnabled = true;

    public static event EscapeHandler OnEscapePressedEvent
    {
        add
        {
            if (escapeHandlers.Contains(value))
            {
                return;
            }
            escapeHandlers.Add(value);
        }

        remove
        {
            escapeHandlers.Remove(value);
        }
    }

    public static bool inputEnabled
    {
        get { return _inputEnabled; }
        set { _inputEnabled = value; }
    }

    public static void SendEscapeHandlerToTop(EscapeHandler handler)
    {
        if (!escapeHandlers.Contains(handler))
        {
            Debug.LogWarning("Cannot send escape handler " + handler.Target + " to top, it isn't registered!");
            return;
        }

        if (escapeHandlers[escapeHandlers.Count - 1] != handler)
        {
            escapeHandlers.Remove(handler);
            escapeHandlers.Add(handler);
        }
    }

    public static bool UpdateEscapeHandlers()
    {
        if (escapeHandlers.Count > 0 && Input.GetKeyDown(KeyCode.Escape))
        {
            bool isEscapeHandled = false;
            // Send escape back to the top
            // Escape listeners can be changed when the escape event is being handled
            // We need to make sure we don't crash because the list we are traversing was changed
            // So a temporary copy of the list is created and processed. this is pretty slow, but the epctation is that
            // the escape key will not be pressed often. Also escape usually is pressed once, so making this more efficient
            // does not make sense, because most likely  than list will be re-created the next time escape key is pressed
            copyEscapeHandlers.AddRange(escapeHandlers);
            for (int i = copyEscapeHandlers.Count - 1; i >= 0; i--)
            {
                EscapeHandler handler = copyEscapeHandlers[i];
                if (handler != null && handler())
                {
                    isEscapeHandled = true;
                    break;
                }
            }
            copyEscapeHandlers.Clear();

            return isEscapeHandled;
        }

        return true;
    }

    public static void ClearEscapeHandlers(bool storeCurrentHandlers)
    {
        if (storeCurrentHandlers)
        {
            escapeHandlersBackup.Clear();
            escapeHandlersBackup.AddRange(escapeHandlers);
        }

        escapeHandlers.Clear();
    }

    public static void RestorePreviousEscapeHandlers()
    {
        escapeHandlers.Clear();
        escapeHandlers.AddRange(escapeHandlersBackup);
        ClearPreviousEscapeHandlersBackup();
    }

    public static void ClearPreviousEscapeHandlersBackup()
    {
        escapeHandlersBackup.Clear();
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void PrintEscapeHandlers()
    {
#if UNITY_EDITOR
        Debug.Log("Escape Handlers");

        for (int i = 0; i < escapeHandlers.Count; i++)
        {
            Debug.Log("  " + i + ") " + escapeHandlers[i].Target);
        }
#endif
    }

    #region Mimic Input class functions

    public static bool GetKey(KeyCode keyCode)
    {
        return inputEnabled && Input.GetKey(keyCode);
    }

    public static bool GetKeyDown(KeyCode keyCode)
    {
        return inputEnabled && Input.GetKeyDown(keyCode);
    }

    public static bool GetKeyUp(KeyCode keyCode)
    {
        return inputEnabled && Input.GetKeyUp(keyCode);
    }

    private static Vector3 mousePositionInternal;
    public static Vector3 mousePosition
    {
        get
        {
            if (inputEnabled)
            {
                mousePositionInternal = Input.mousePosition;
            }
            return mousePositionInternal;
        }
    }

    public static string inputString
    {
        get
        {
            if (inputEnabled)
            {
                return Input.inputString;
            }
            return string.Empty;
        }
    }

    public static bool GetMouseButton(int key)
    {
        return inputEnabled && Input.GetMouseButton(key);
    }

    public static float GetAxis(string axisName)
    {
        if (!inputEnabled)
            return 0f;

        return Input.GetAxis(axisName);
    }

    public static bool anyKey
    {
        get
        {
            return inputEnabled && Input.anyKey;
        }
    }

    #endregion
}
