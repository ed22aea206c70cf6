/*
 * Serves as the dialog both for creating a player group and for renaming one; the caller picks the
 * mode through dialogPurpose before showing it. The input validator calls ValidateGroupName as the
 * text changes, and Update enables the submit and rename buttons each frame only while the name is
 * valid and a server connection is available. Submitting queues a server call; its callback closes
 * the progress dialog, goes back on success and fires OnGroupUpdated once, or shows an error and
 * keeps the dialog open.
 */
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class CreatePlayerGroup : BaseMenu
    {
        public enum DialogPurpose
        {
            CreateNewGroup,
            RenameGroup
        }

        [SerializeField]
        private TMP_InputField nameField;
        [SerializeField]
        private TMPInputFieldValidator inputFieldValidator;
        [SerializeField]
        private Button submitButton;
        [SerializeField]
        private Button renameButton;
        [SerializeField]
        private GameObject titleText;
        /// <summary>
        /// Group name captured when rename mode is shown; it is written back into the field if the
        /// server rejects the new name as invalid.
        /// </summary>
        private string previousGroupName;

        /// <summary>
        /// One-shot handler: the success callbacks invoke it and then set it to null, so a later
        /// use of the dialog must assign it again.
        /// </summary>
        public DefaultDelegate OnGroupUpdated { get; set; }

        public DialogPurpose dialogPurpose { get; set; }

        /// <summary>
        /// Must be set before a rename dialog is shown; RenameGroup dereferences it without a null
        /// check.
        /// </summary>
        public PlayerGroup GroupToRename { get; set; }

        void Awake() {
            // Plain assignment, so any validator set earlier on this component is replaced.
            inputFieldValidator.textValidator = ValidateGroupName;
        }

        private bool ValidateGroupName(string text) {
            // Don't allow empty, short or very long names:
            if (text.Length <= 2 || text.Length > 64) {
                return false;
            }

            // Don't allow the default group name or its mirror names, or archived group name
            if (text.EndsWith("_default") || text.EndsWith("_archived")) {
                return false;
            }

            // Check for valid characters
            for (int i = 0; i < text.Length; i++) {
                if (!IsValidCharacter(text[i])) {
                    return false;
                }
            }

            // Compares against every group of the current user with EqualsIgnoreCase, so "Team A"
            // clashes with "team a". If the group being renamed is in that list, its unchanged
            // name fails validation.
            foreach (PlayerGroup group in UserHandler.Instance.CurrentUser.GetAllPlayerGroups()) {
                if (group.groupName.EqualsIgnoreCase(text)) {
                    return false;
                }
            }

            return true;
        }

        public bool IsValidCharacter(char c) {
            // char.IsLetter and char.IsDigit accept Unicode letters and digits, not only ASCII, so
            // "Équipe 1" is valid.
            return char.IsLetter(c) || char.IsDigit(c) || c == ' ' || c == '-' || c == '_' || c == '&' || c == '+' || c == '#' || c == '!' || c == '%';
        }

        internal override void OnShowMenu() {
            base.OnShowMenu();
            // Create mode always starts from an empty field with no select-all on focus.
            if (dialogPurpose == DialogPurpose.CreateNewGroup) {
                nameField.text = string.Empty;
                nameField.onFocusSelectAll = false;
                titleText.SetActive(true);
                submitButton.gameObject.SetActive(true);
                renameButton.gameObject.SetActive(false);
            } else {
                titleText.SetActive(false);
                submitButton.gameObject.SetActive(false);
                renameButton.gameObject.SetActive(true);
                // The title and buttons are already switched to rename mode. Only the prefill and
                // focus are skipped.
                if (GroupToRename == null) {
                    Debug.LogError("Trying to rename null-group!");
                    return;
                }
                nameField.text = GroupToRename.groupName;
                // Records the current name as the restore value for an invalid-name error.
                if (previousGroupName != GroupToRename.groupName) {
                    previousGroupName = GroupToRename.groupName;
                }
                // The whole prefilled name gets selected on focus, so typing replaces it.
                nameField.onFocusSelectAll = true;
            }
            // The field is focused automatically only on non-mobile platforms.
            if (!Game.IsMobile) {
                nameField.ActivateInputField();
            }
        }

        public void CreateGroup() {
            // Ignores the call unless the dialog is in create mode, so a click on the wrong button
            // does nothing.
            if (dialogPurpose == DialogPurpose.CreateNewGroup) {
                Debug.Log("Creating group named " + nameField.text);
                ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressCreateGroup"), true, false);

                GameServer.Instance.QueueNetworkCall(() =>
                {
                    // nameField.text is read when the queued call runs, not when CreateGroup is
                    // called.
                    GameServer.Instance.AddPlayerGroup(nameField.text, AddCallback);
                });
            }
        }

        public void RenameGroup() {
            if (dialogPurpose == DialogPurpose.RenameGroup) {
                Debug.Log("Renaming group " + GroupToRename.groupName + " -> " + nameField.text);
                ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true, false);
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RenamePlayerGroup(GroupToRename, nameField.text, RenameCallback);
                });
            }
        }

        private void RenameCallback(GraphoStatusCode result, PlayerGroup group) {
            ProgressDialogUI.CloseProgressDialog();
            switch (result) {
                case GraphoStatusCode.Success:
                    Debug.Log("Player group " + group.groupName + " renamed");
                    // Navigates back before invoking the handler, then clears it so it fires only
                    // once per assignment.
                    MenuManager.Instance.BackToPreviousMenu();

                    if (OnGroupUpdated != null) {
                        OnGroupUpdated();
                    }
                    OnGroupUpdated = null;
                    break;

                case GraphoStatusCode.ERR_INVALID_NAME:
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorInvalidName"));
                    Debug.LogError("Invalid group name");
                    // Puts the name captured in OnShowMenu back into the field; the dialog stays
                    // open.
                    nameField.text = previousGroupName;
                    break;

                default:
                    Debug.LogError("Renaming player group failed: " + result);
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups") + " " + result);
                    break;
            }
        }

        private void AddCallback(GraphoStatusCode result, string groupName, long groupID) {
            ProgressDialogUI.CloseProgressDialog();
            switch (result) {
                case GraphoStatusCode.Success:
                    Debug.Log("Player group " + groupName + " created");
                    MenuManager.Instance.BackToPreviousMenu();

                    if (OnGroupUpdated != null) {
                        OnGroupUpdated();
                    }
                    OnGroupUpdated = null;
                    break;

                case GraphoStatusCode.ERR_INVALID_NAME:
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorInvalidName"));
                    Debug.LogError("Invalid group name");
                    // After an invalid-name error in create mode the field is cleared rather than
                    // restored.
                    nameField.text = "";
                    break;

                default:
                    Debug.LogError("Creating player group failed: " + result);
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorCreatingGroup") + " " + result);
                    break;
            }
        }

        void Update() {
            // Re-evaluated every frame, so losing the connection disables both buttons
            // immediately. The rename button mirrors the submit button.
            submitButton.interactable = inputFieldValidator.isValid && GameServer.ConnectionAvailable;
            renameButton.interactable = submitButton.interactable;
        }
    }
}
