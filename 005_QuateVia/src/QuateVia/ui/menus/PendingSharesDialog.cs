/*
 * Lists either the shares sent to the current user or the shares the user created; Init picks
 * which one. Init arms a fetch that the next OnShowMenu performs once, so coming back from a
 * sub-menu does not reload unless ViewShare's listener asks for it. The server callback rebuilds
 * the rows by cloning a hidden template item under sharesListContents and enables the done button.
 * Each row's details button opens ConfirmShareDialog, in owner mode for created shares.
 */
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PendingSharesDialog : ShareBaseMenu
    {
        public enum ShareDialogType
        {
            PendingShares,
            SentShares
        }

        [SerializeField]
        private GameObject shareItemModel;
        [SerializeField]
        private RectTransform sharesListContents;
        [SerializeField]
        private Button doneButton;
        [SerializeField]
        private TMP_Text infoText;

        /// <summary>
        /// Component of every cloned row; cleared together with the row objects.
        /// </summary>
        private List<PendingShareUIEntry> entries = new List<PendingShareUIEntry>();

        public ShareDialogType dialogPurpose { get; set; }

        /// <summary>
        /// Set by Init and consumed by the first OnShowMenu after it.
        /// </summary>
        private bool fetchShares;

        public void Init(ShareDialogType purpose) {
            dialogPurpose = purpose;
            shareItemModel.SetActive(false);
            fetchShares = true;
            // Done stays disabled until the first list callback arrives, whether it succeeds or
            // fails.
            doneButton.interactable = false;
        }

        internal override void OnShowMenu() {
            base.OnShowMenu();
            // Fetches only once per Init, so showing the menu again after a sub-menu keeps the
            // current rows.
            if (fetchShares) {
                FetchShares();
                fetchShares = false;
            }
            infoText.text = Language.Get(dialogPurpose == ShareDialogType.PendingShares ? "sharing_incomingShares" : "sharing_createdShares");
        }

        private void FetchShares() {
            ClearShares();
            ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);
            if (dialogPurpose == ShareDialogType.PendingShares) {
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.ListPendingShares(UserHandler.Instance.CurrentUser, null, ListSharesCallback);
                });
            } else if (dialogPurpose == ShareDialogType.SentShares) {
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.ListCreatedShares(UserHandler.Instance.CurrentUser, ListSharesCallback);
                });
            }
        }

        private void ListSharesCallback(GraphoStatusCode result, List<PendingShare> shares) {
            ProgressDialogUI.CloseProgressDialog();
            doneButton.interactable = true;
            if (result == GraphoStatusCode.Success) {
                print("List shares: " + result + ", " + shares.Count + " shares");
                PopulateShares(shares);
            } else {
                Debug.LogError("Could not get pending/created shares: " + result);
                // On failure the list is rebuilt empty instead of keeping stale rows.
                PopulateShares(new List<PendingShare>());
            }
        }

        internal override void OnLeavingMenus() {
            base.OnLeavingMenus();
            ClearShares();
        }

        private void PopulateShares(List<PendingShare> shares) {
            // The template is active during cloning so that clones start active, and it is hidden
            // again afterwards.
            shareItemModel.SetActive(true);
            ClearShares();
            if (shares != null) {
                foreach (PendingShare share in shares) {
                    AddShare(share);
                }
            }
            shareItemModel.SetActive(false);
        }

        private void ClearShares() {
            // Counts down and stops before index 0, so the first child, which must be the
            // template, survives. With 4 children it destroys children 3, 2 and 1.
            for (int i = sharesListContents.childCount - 1; i > 0; i--) {
                Destroy(sharesListContents.GetChild(i).gameObject);
            }
            entries.Clear();
        }

        private void AddShare(PendingShare share) {
            print(" - got share: " + share.authCode + ", " + share.sharerName);
            GameObject shareObj = Instantiate(shareItemModel);
            PendingShareUIEntry entry = shareObj.GetComponent<PendingShareUIEntry>();
            // A share counts as a group share only if groupNames has entries; otherwise
            // playerNames is used and must not be null.
            bool isGroupShare = share.groupNames != null && share.groupNames.Count > 0;
            // For example, three group names format "sharing_unitGroups" with 3.
            int targetCount = isGroupShare ? share.groupNames.Count : share.playerNames.Count;
            string numShareGroupsPlayerText = string.Format(Language.Get(isGroupShare ? "sharing_unitGroups" : "sharing_unitPlayers"), targetCount);
            if (dialogPurpose == ShareDialogType.PendingShares) {
                entry.shareName.text = numShareGroupsPlayerText;
                entry.shareInfo.text = string.Format(Language.Get("sharing_fromUser"), share.sharerName);
                entry.detailsButton.gameObject.SetActive(true);
                entry.shareCode.gameObject.SetActive(false);
            } else if (dialogPurpose == ShareDialogType.SentShares) {
                // Created shares show the target email, or "-" when there is none, plus the share
                // code.
                entry.shareName.text = string.IsNullOrEmpty(share.targetEmail) ? "-" : share.targetEmail;
                entry.shareInfo.text = numShareGroupsPlayerText;
                entry.shareCode.text = share.authCode;
                entry.detailsButton.gameObject.SetActive(true);
                entry.shareCode.gameObject.SetActive(true);
            }

            entry.detailsButton.onClick.AddListener(delegate
            {
                // The delegate captures this row's share, so each button opens its own share.
                ViewShare(share);
            });
            // worldPositionStays is false, so the clone keeps its local layout under the list.
            shareObj.transform.SetParent(sharesListContents, false);
            entries.Add(entry);
        }

        private void ViewShare(PendingShare share) {
            MenuManager.Instance.SwitchMenu("ConfirmShareDialog", delegate (GameObject go)
            {
                ConfirmShareDialog menu = go.GetComponent<ConfirmShareDialog>();
                // Created shares open in owner mode, where the only action is removal.
                menu.Init(share, dialogPurpose == ShareDialogType.SentShares);
                menu.listener = delegate (bool accepted)
                {
                    // Incoming shares always reload after the dialog closes; created shares reload
                    // only when the dialog reports true, which happens after a successful removal.
                    if (dialogPurpose == ShareDialogType.PendingShares) {
                        HandleShareAccepted(accepted);
                        FetchShares();
                    } else if (accepted) {
                        FetchShares();
                    }
                };
            });
        }
    }
}
