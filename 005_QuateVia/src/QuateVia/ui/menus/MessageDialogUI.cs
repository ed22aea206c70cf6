/*
 * Plain message dialog. CloseDialog closes the menu, and CallListeners then runs closeEvent if one
 * was set.
 */
using TMPro;

namespace QuateVia.ui.menus
{

  public class MessageDialogUI : BaseDialogUI
  {

    public TextMeshProUGUI message;

    public DefaultDelegate closeEvent;

    internal override void CallListeners()
    {
      if (closeEvent != null)
      {
        closeEvent();
      }
    }

    public void CloseDialog()
    {
      CloseMenu();
    }
  }
}
