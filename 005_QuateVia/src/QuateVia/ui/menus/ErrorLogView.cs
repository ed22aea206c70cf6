/*
 * On-screen log for debug builds. The static Log methods always write to the Unity console, and in
 * debug builds they also open this menu and add a line cloned from a hidden text template. The
 * static instance is set in Awake and cleared in OnDestroy, so lines are added only while the view
 * exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
  public class ErrorLogView : BaseMenu
  {
    [SerializeField]
    Transform content;

    [SerializeField]
    TMP_Text messageTextModel;

    private static ErrorLogView _instance;

    public static bool HasInstance
    {
      get
      {
        return _instance != null;
      }
    }

    void Awake()
    {
      _instance = this;
      // The template is hidden so only its clones are shown.
      messageTextModel.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
      _instance = null;
    }

    internal override bool HandleESCPress()
    {
      // ESC quits the application instead of going back, and returning true skips the default
      // handler.
      QuitGame();
      return true;
    }

    public static void Open()
    {
      if (MenuManager.Instance.CanSwitchToMenu("ErrorLogView"))
      {
        MenuManager.Instance.SwitchMenu("ErrorLogView");
      }
    }

    public static void AppendText(string text)
    {
      if (!Game.IsDebugBuild)
      {
        //Do not display any debug messages on screen, when this isn't a debug build.
        return;
      }

      // The menu is switched to first, giving the view a chance to set _instance. If it still is
      // not there, the text reaches only the console.
      Open();

      if (_instance == null)
      {
        return;
      }

      var entry = Instantiate(_instance.messageTextModel, _instance.content);
      entry.text = text;
      entry.gameObject.SetActive(true);
    }

    public static void Log(string text, Object context = null)
    {
      Debug.Log(text, context);
      AppendText(text);
    }

    public static void LogWarning(string text, Object context = null)
    {
      Debug.LogWarning(text, context);
      // The colour tag is left open, so it colours the whole entry.
      AppendText("<color=orange>" + text);
    }

    public static void LogError(string text, Object context = null)
    {
      Debug.LogError(text, context);
      AppendText("<color=red>" + text);
    }

    public static void LogException(System.Exception ex, Object context = null)
    {
      Debug.LogException(ex, context);
      // Only the exception message appears on screen; the console gets the full exception.
      AppendText("<color=red>" + ex.Message);
    }

    public void QuitGame()
    {
      Application.Quit();
    }
  }
}
