/*
 * Common base for dialogs; it adds only a title text.
 */
using TMPro;

namespace QuateVia.ui.menus
{
  public abstract class BaseDialogUI : BaseMenu
  {

    public TextMeshProUGUI title;

  }
}
