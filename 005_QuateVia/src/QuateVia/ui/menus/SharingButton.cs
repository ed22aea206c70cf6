/*
 * Opens the sharing submenu only after the parental gate is passed, first hiding the
 * incoming-share notification, which is looked up by name when no tooltip was assigned.
 */
namespace QuateVia.ui.menus
{
	using QuateVia;
	using UnityEngine;

	public class SharingButton : MonoBehaviour
    {
        public GameObject tooltip;
        public void OnClick()
        {
            if (tooltip == null) {
                tooltip = GameObject.Find("IncomingShareNotification");
            }
            if (tooltip != null) {
                tooltip.SetActive(false);
            }

            ParentalGate.ShowParentalGate((result =>
            {
                if (result)
                    MenuManager.Instance.SwitchMenu("SharingSubmenu", null);
            }));
        }
    }
}
