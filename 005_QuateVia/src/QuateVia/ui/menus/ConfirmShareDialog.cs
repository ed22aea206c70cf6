/*
 * Shows one share either to the person it was sent to, who can accept or decline it, or to its
 * creator, who can only remove it. The button's choice goes to the game server as a queued network
 * call keyed by the share's auth code. On success the outcome is stored in wasAccepted and the
 * dialog goes back. CallListeners then hands that stored value to listener. Init must run before
 * the dialog is used, because it stores the share and resets the outcome. A failed server call
 * keeps the dialog open so the user can retry.
 */
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class ConfirmShareDialog : BaseMenu
    {

        [SerializeField]
        private TMP_Text shareTitle;
        [SerializeField]
        private TMP_Text shareNames;
        [SerializeField]
        private TMP_Text shareQuestion;
        [SerializeField]
        private Button acceptButton;
        [SerializeField]
        private Button declineButton;
        [SerializeField]
        private Button removeButton;

        private PendingShare share;
        public BoolDelegate listener;
        /// <summary>
        /// Outcome that CallListeners reports. Init resets it so a reused dialog never reports the
        /// previous share's result.
        /// </summary>
        private bool wasAccepted;
        /// <summary>
        /// True when the share's creator is viewing it; this selects the remove-only layout and
        /// changes how a server success is reported.
        /// </summary>
        private bool ownerDialog;

        public void Init(PendingShare share, bool ownerDialog = false) {
            this.share = share;
            this.ownerDialog = ownerDialog;
            wasAccepted = false;

            // Group names win when both lists are set. If both are null, the title and name texts
            // keep whatever an earlier Init left in them.
            if (ownerDialog) {
                if (share.groupNames != null) {
                    shareTitle.text = Language.Get("sharing_ownerGroupsTitle");
                    shareNames.text = share.groupNames.ListToString("\n");
                } else if (share.playerNames != null) {
                    shareTitle.text = Language.Get("sharing_ownerPlayersTitle");
                    shareNames.text = share.playerNames.ListToString("\n");
                }
                shareQuestion.text = Language.Get("sharing_ownerRemoveQuestion");
                acceptButton.gameObject.SetActive(false);
                declineButton.gameObject.SetActive(false);
                removeButton.gameObject.SetActive(true);
            } else {
                if (share.groupNames != null) {
                    shareTitle.text = string.Format(Language.Get("sharing_confirmGroupShare"), share.sharerName);
                    shareNames.text = share.groupNames.ListToString("\n");
                } else if (share.playerNames != null) {
                    shareTitle.text = string.Format(Language.Get("sharing_confirmPlayerShare"), share.sharerName);
                    shareNames.text = share.playerNames.ListToString("\n");
                }
                shareQuestion.text = Language.Get("sharing_confirmShareQuestion");
                acceptButton.gameObject.SetActive(true);
                declineButton.gameObject.SetActive(true);
                removeButton.gameObject.SetActive(false);
            }
        }

        internal override void CallListeners() {
            // listener is invoked without a null check, so the opening menu must assign it before
            // this runs.
            listener(wasAccepted);
        }

        public void ConfirmShare(bool accept) {
            Debug.Log("Accept share: " + accept);
            ProgressDialogUI.ShowProgressDialog("", true, false);
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.ConfirmShare(UserHandler.Instance.CurrentUser, share.authCode, accept, ConfirmShareCallback);
            });
        }

        private void ConfirmShareCallback(GraphoStatusCode result, bool accepted) {
            ProgressDialogUI.CloseProgressDialog();
            if (result == GraphoStatusCode.Success) {
                // In owner mode any server success counts as true, so a sent-shares list that only
                // refetches on true reloads after a removal.
                if (ownerDialog) {
                    wasAccepted = true;
                } else {
                    wasAccepted = accepted;
                }
                BackToPreviousMenu();
            } else {
                Debug.LogError("Failed to confirm share on the server: " + result);
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_confirmShareFailed") + " " + result);
            }
        }

        public void Cancel() {
            // Leaves without contacting the server and reports false.
            wasAccepted = false;
            BackToPreviousMenu();
        }
    }
}
