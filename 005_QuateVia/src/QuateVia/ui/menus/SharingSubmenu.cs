/*
 * Hub menu for sharing that routes to the pending-shares list, the shared-code entry dialog or the
 * player manager module.
 */
namespace QuateVia.ui.menus
{
	using QuateVia;
	using UnityEngine;

	public class SharingSubmenu : BaseMenu
    {
        [SerializeField] private GameObject openPlayerManagerButton;

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            // Hides the player manager button when that module is already the current one.
            if (Game.Instance.CurrentModuleIs(SceneName.PlayerManager)) {
                openPlayerManagerButton.SetActive(false);
            }
        }

        public void ListShares(bool pendingShares)
        {
			// true opens the outgoing list, false the incoming one.
			MenuManager.Instance.SwitchMenu("PendingSharesDialog", dialog =>
				dialog.GetComponent<PendingSharesDialog>().Init(pendingShares ? PendingSharesDialog.ShareDialogType.SentShares : PendingSharesDialog.ShareDialogType.PendingShares));
        }

        public void OpenEnterSharedCodeMenu()
        {
            MenuManager.Instance.SwitchMenu("EnterSharedCodeDialog", null);
        }

        public void OpenPlayerManager()
        {
            Game.Instance.ActivateModule(SceneName.PlayerManager);
        }
    }
}
