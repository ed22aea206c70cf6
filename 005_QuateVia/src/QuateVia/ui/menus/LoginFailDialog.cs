/*
 * Dialog shown after a failed login, offering Cancel or Forgot password. Each button records the
 * choice and closes the menu, and CallListeners then calls only the matching listener. Both flags
 * are reset on each showing, so closing by any other path calls no listener.
 */
using TMPro;

namespace QuateVia.ui.menus
{
  public class LoginFailDialog : BaseDialogUI
  {

    public TextMeshProUGUI message;

    public DefaultDelegate cancelListener;
    public DefaultDelegate forgotPasswordListener;

    private bool canceled;
    private bool forgotPassword;

    internal override void OnShowMenu()
    {
      canceled = false;
      forgotPassword = false;
    }

    public void Cancel()
    {
      canceled = true;
      CloseMenu();
    }

    public void ForgotPassword()
    {
      forgotPassword = true;
      CloseMenu();
    }

    internal override void CallListeners()
    {
      if (canceled)
      {
        if (cancelListener != null)
          cancelListener();
      }
      else if (forgotPassword)
      {
        if (forgotPasswordListener != null)
          forgotPasswordListener();
      }
    }
  }
}
