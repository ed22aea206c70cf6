/*
 * Yes/no dialog. Accept or Cancel records the answer and closes the menu, and CallListeners later
 * passes the answer to resultListener.
 */
using TMPro;

namespace QuateVia.ui.menus
{
  public class ConfirmDialog : BaseDialogUI
  {

    public BoolDelegate resultListener;

    public TextMeshProUGUI question;

    private bool result;

    public void Accept()
    {
      result = true;
      CloseMenu();
    }

    public void Cancel()
    {
      result = false;
      CloseMenu();
    }

    internal override void OnShowMenu()
    {
      // Reset on each showing, so a dialog closed by any other path reports false.
      result = false;
    }

    internal override void CallListeners()
    {
      if (resultListener != null)
      {
        resultListener(result);
      }
    }
  }
}
