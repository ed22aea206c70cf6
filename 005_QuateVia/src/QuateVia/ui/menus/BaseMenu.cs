/*
 * Base class for menus driven by MenuManager. It provides virtual hooks that are called when a
 * menu is shown, hidden, left, or receives an ESC press. It also provides button-friendly helpers
 * that forward to the manager. Subclasses override OnShowMenu to reset their per-showing state and
 * CallListeners to report their result once they are closed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
  public class BaseMenu : MonoBehaviour
  {

    public bool useGlobalBackButton = true;

    public bool overrideESCHandler = false;

    /// <summary>
    /// Called when this menu is shown (is at top of the menu stack)
    /// </summary>
    virtual internal void OnShowMenu()
    {
    }

    /// <summary>
    /// Called when menu is hidden (hidden under other menus)
    /// </summary>
    virtual internal void OnHideMenu()
    {
    }

    /// <summary>
    /// Used to call the listeners of this menu.
    /// This should be called explicitly!
    /// </summary>
    virtual internal void CallListeners()
    {

    }

    /// <summary>
    /// Called when user presses ESC key
    /// </summary>
    /// <returns>true = overrides default handler</returns>
    virtual internal bool HandleESCPress()
    {
      // Returning false lets the default ESC handling run.
      return false;
    }

    /// <summary>
    /// Called when user leaves all menus.
    /// </summary>
    virtual internal void OnLeavingMenus()
    {
      // Leaving the menus releases the stored screenshot, so overrides should call the base method
      // to keep this.
      QuateVia.camera.ScreenShotTaker.FreeScreenShot();
    }

    public void SwitchMenu(string menu)
    {
      MenuManager.Instance.SwitchMenu(menu);
    }

    /// <summary>
    /// Switch to previous menu
    /// </summary>
    public void BackToPreviousMenu()
    {
      MenuManager.Instance.BackToPreviousMenu();
    }

    public void CloseMenu()
    {
      MenuManager.Instance.CloseMenu(gameObject);
    }

    public void OpenFeedbackForm()
    {
      // The feedback form opens only if the parental gate reports success. The coroutine runs on
      // MenuManager, so it is not tied to this menu object.
      ParentalGate.ShowParentalGate((bool result) =>
      {
        if (result)
        {
          MenuManager.Instance.StartCoroutine(MenuManager.Instance.OpenFeedbackFormCoroutine());
        }
      });
    }
  }
}
