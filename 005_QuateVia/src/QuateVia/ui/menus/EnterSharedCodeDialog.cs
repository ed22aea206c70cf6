/*
 * Lets the user type a share code and redeem it. The validator checks the code format, and
 * UpdateButtonStatus copies the result to the accept button. VerifyCode asks the server for
 * pending shares that match the code. Exactly one match opens ConfirmShareDialog; when that dialog
 * reports back, this dialog also goes back and passes the result to the inherited
 * HandleShareAccepted.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class EnterSharedCodeDialog : ShareBaseMenu
    {
        [SerializeField]
        private TMP_InputField codeField;
        [SerializeField]
        private TMPInputFieldValidator validator;
        [SerializeField]
        private Button acceptButton;

        private string enteredCode;

        private void Awake() {
            // += adds ValidateCode alongside any delegate already assigned to textValidator.
            validator.textValidator += ValidateCode;
        }

        private bool ValidateCode(string text) {
            text = text.Trim();
            // The pattern accepts three groups of four word characters with optional hyphens, for
            // example "AB12-CD34-EF56" or "AB12CD34EF56". \w already covers digits and underscore,
            // so "(\w|\d)" accepts the same characters as "\w".
            if (Regex.IsMatch(text, "\\A(\\w|\\d){4}-?(\\w|\\d){4}-?(\\w|\\d){4}\\Z")) {
                return true;
            } else {
                return false;
            }
        }

        internal override void OnShowMenu() {
            base.OnShowMenu();
            // Disabled on every show, until the validator reports a valid code.
            acceptButton.interactable = false;
        }

        public void UpdateButtonStatus() {
            acceptButton.interactable = validator.isValid;
        }

        public void VerifyCode() {
            // Trimmed the same way as in ValidateCode. The code is kept in a field so the callback
            // can log it.
            enteredCode = codeField.text.Trim();
            ProgressDialogUI.ShowProgressDialog(string.Empty, true, false);
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.ListPendingShares(UserHandler.Instance.CurrentUser, enteredCode, PendingShareCallback);
            });
        }


        private void PendingShareCallback(GraphoStatusCode result, List<PendingShare> share) {
            ProgressDialogUI.CloseProgressDialog();
            // Success with zero or several matching shares falls through to the last branch and is
            // logged as an error.
            if (result == GraphoStatusCode.Success && share.Count == 1) {
                codeField.text = string.Empty;
                ConfirmShare(share[0]);
            } else if (result == GraphoStatusCode.ERR_NO_RELATIONSHIP) {
                Debug.Log("Failed to retrieve the share " + enteredCode + " from the server: " + result);
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_failedToGetShare"));
            } else {
                Debug.LogError("Failed to retrieve the share " + enteredCode + " from the server: " + result);
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_failedToGetShare"));
            }
        }

        private void ConfirmShare(PendingShare share) {
            MenuManager.Instance.SwitchMenu("ConfirmShareDialog", delegate (GameObject dialog)
            {
                ConfirmShareDialog menu = dialog.GetComponent<ConfirmShareDialog>();
                menu.Init(share);
                menu.listener = delegate (bool accepted)
                {
                    // Leaves this dialog as well, then passes the confirmation result on.
                    BackToPreviousMenu();
                    HandleShareAccepted(accepted);
                };
            });
        }
    }
}
