/*
 * Lets an adult choose which groups a set of players belongs to, or which groups a player being
 * created will join. OnShowMenu rebuilds the list from the current user's groups, cloning a
 * template row per group and setting each toggle from the selected players' membership. In
 * new-player mode, applying only writes the chosen group IDs into SelectedGroups. In assignment
 * mode it edits every changed group, saves it locally and queues one server update per group.
 * UpdateGroupsCallback counts the replies and, after the last one, closes the dialog, reloads the
 * current group and reports any errors.
 */
using QuateVia.connection;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.user;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PlayerGroupAssignDialog : BaseMenu
    {
        public enum GroupDialogType
        {
            PlayerGroupAssignment,
            NewPlayerGroupAssignment
        }

        /// <summary>
        /// List of selected players Ids when choosing player groups for the player(s).
        /// </summary>
        public List<long> SelectedPlayers { get; set; }
        /// <summary>
        /// List of selected groups
        /// </summary>
        public List<long> SelectedGroups { get; set; }
        /// <summary>
        /// Should we show Default group in the list? Depends on context where assigning groups is being done.
        /// </summary>
        public bool ShowDefaultGroup
        {
            get
            {
                return showDefaultGroup;
            }
            set
            {
                showDefaultGroup = value;
            }
        }
        public GroupDialogType DialogPurpose { get; set; }
        public bool ShouldSelectCurrentGroup { get; set; }
        public DefaultDelegate OnPlayerGroupsAssigned { get; set; }

        public PlayerManager Manager { get; set; }

        [SerializeField]
        private GameObject groupItemModel;
        [SerializeField]
        private RectTransform groupsListContents;
        [Header("Group assignment")]
        [SerializeField]
        private Button assignGroupsButton;
        [SerializeField]
        private Button newGroupButton;
        [SerializeField]
        private GameObject assignmentInfoText;
        [SerializeField]
        private GameObject newPlayerInfoText;


        /// <summary>
        /// Set by any toggle change; applying without it just goes back and skips all saving and
        /// server calls.
        /// </summary>
        private bool isDirty;
        private bool showDefaultGroup = true;
        private List<PlayerGroupUIEntry> entries = new List<PlayerGroupUIEntry>();
        /// <summary>
        /// groupsUpdated and groupsWithErrors count server replies for one apply; both are reset
        /// before the calls are queued.
        /// </summary>
        private int groupsUpdated;
        private int groupsWithErrors;
        private CanvasGroup canvasGroup;

        void Awake()
        {
            // The canvas group is what blocks input while updates are in flight.
            canvasGroup = gameObject.AddOrGetComponent<CanvasGroup>();
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            PopulateGroups();
            newPlayerInfoText.SetActive(DialogPurpose == GroupDialogType.NewPlayerGroupAssignment);

            assignGroupsButton.gameObject.SetActive(true);
            newGroupButton.gameObject.SetActive(true);
            assignmentInfoText.SetActive(DialogPurpose == GroupDialogType.PlayerGroupAssignment);
        }

        internal override void OnLeavingMenus()
        {
            base.OnLeavingMenus();
            entries.Clear();
            // SelectedPlayers is cleared on leaving, so the opener has to set it again before each
            // showing in assignment mode.
            SelectedPlayers = null;
        }

        private void PopulateGroups()
        {
            // Re-enabled here because an earlier apply leaves the dialog non-interactable.
            canvasGroup.interactable = true;
            //destroy all childs from the last entry
            for (int c = groupsListContents.childCount - 1; c > 0; c--)
            {
                // The loop stops before index 0, so the first child under the list is never
                // destroyed. DestroyImmediate removes the old rows at once, before new ones are
                // added.
                DestroyImmediate(groupsListContents.GetChild(c).gameObject);
            }

            // The template is switched on while cloning so every copy starts active, then switched
            // off at the end so only the copies show.
            groupItemModel.SetActive(true);

            if (DialogPurpose == GroupDialogType.PlayerGroupAssignment &&
                (SelectedPlayers == null || SelectedPlayers.Count <= 0))
            {
                // Assignment mode needs at least one selected player to compute toggle states;
                // without it the list stays empty and the template hidden.
                Debug.LogError("Tried to show player group assignment dialog with no SelectedPlayers set!");
                groupItemModel.SetActive(false);
                return;
            }

            isDirty = false;

            entries.Clear();

            // The default group is always first; it is loaded separately and skipped in the loop
            // below so it appears once.
            if (ShowDefaultGroup)
            {
                PlayerGroup g = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
                AddGroup(g);
            }

            List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
            // Sorted by name with string.CompareTo, which compares culture-sensitively; archived
            // groups are left out.
            groups.Sort((PlayerGroup a, PlayerGroup b) =>
            {
                return a.groupName.CompareTo(b.groupName);
            });
            foreach (PlayerGroup g in groups)
            {
                if (!g.isArchived && !g.isDefault)
                {
                    AddGroup(g);
                }
            }
            
            groupItemModel.SetActive(false);
        }


        /// <summary>
        /// Adds the group to list.
        /// </summary>
        /// <param name="group">The group.</param>
        private void AddGroup(PlayerGroup group)
        {
            // SelectionChanged starts false so only rows the user touches count as changed.
            GameObject go = Instantiate(groupItemModel);
            var entry = go.GetComponent<PlayerGroupUIEntry>();
            entry.Group = group;
            entry.SelectionChanged = false;
            if (group.isDefault)
            {
                entry.groupName.text = Language.Get("playerGroups_defaultGroupName");
            }
            else
                entry.groupName.text = group.groupName;

            entry.infoText.gameObject.SetActive(false);

            CustomCheckmarkToggle t = entry.toggle;
            if (DialogPurpose == GroupDialogType.PlayerGroupAssignment)
            {
                // Example: with three selected players of whom two are in this group, the toggle
                // is off with the mixed look, and the info text gets 2 and 3. With none in the
                // group the toggle is plainly off; with all three it is plainly on.
                int selectedPlayerCount = 0;
                for (int i = 0; i < SelectedPlayers.Count; i++)
                {
                    long pId = SelectedPlayers[i];
                    if (group.ContainsPlayerID(pId))
                    {
                        selectedPlayerCount++;
                    }
                }
                if (selectedPlayerCount == 0)
                {
                    t.isOn = false;
                    t.ShowMixedValue = false;
                }
                else if (selectedPlayerCount < SelectedPlayers.Count)
                {
                    t.isOn = false;
                    t.ShowMixedValue = true;
                    entry.infoText.text = string.Format(Language.Get("playerGroups_playerCountInfo"),
                                                  selectedPlayerCount,
                                                  SelectedPlayers.Count);
                    entry.infoText.gameObject.SetActive(true);

                }
                else
                {
                    t.isOn = true;
                    t.ShowMixedValue = false;
                }
            }
            else
            {
                // In new-player mode the toggle starts off, and the group's member count is shown
                // when it has any.
                if (group.count > 0)
                {
                    entry.infoText.text = string.Format(Language.Get("playerGroups_playerCountInfoSimple"), group.count);
                    entry.infoText.gameObject.SetActive(true);
                }

                t.isOn = false;
                t.ShowMixedValue = false;

                if (group.isDefault)
                {
                    // The default group's toggle cannot be changed here; in new-player mode it is
                    // forced on below.
                    t.interactable = false;
                }

                if (DialogPurpose == GroupDialogType.NewPlayerGroupAssignment)
                {
                    if (group.isDefault)
                    {
                        t.isOn = true;
                    }
                    else
                    {
                        // A group starts on if it is already in SelectedGroups or, when
                        // ShouldSelectCurrentGroup is set, if it is the user's current group.
                        if (SelectedGroups != null && SelectedGroups.Contains(group.groupID))
                        {
                            t.isOn = true;
                        }
                        else
                        {
                            t.isOn = false;
                        }

                        if (ShouldSelectCurrentGroup
                            && UserHandler.Instance.CurrentUser.CurrentGroup.groupID == group.groupID)
                        {
                            t.isOn = true;
                        }
                    }
                }
            }

            // The new value is ignored; GroupSelected only records that the row changed.
            t.onValueChanged.AddListener(delegate (bool selected) {
                GroupSelected(entry);
            });

            // Passing false keeps the clone's local layout values instead of preserving its world
            // position under the list.
            go.transform.SetParent(groupsListContents, false);
            entries.Add(entry);
        }

        /// <summary>
        /// Handles selection change on a group
        /// </summary>
        /// <param name="entry">The entry.</param>
        private void GroupSelected(PlayerGroupUIEntry entry)
        {
            // Any click ends the mixed state, so a once-mixed row becomes a plain on or off choice
            // applied to all selected players.
            if (entry.toggle.ShowMixedValue)
            {
                entry.toggle.ShowMixedValue = false;
            }
            isDirty = true;
            entry.SelectionChanged = true;
        }

        /// <summary>
        /// Create new group button clicked.
        /// </summary>
        public void CreateNewGroup()
        {
            // Without a Player Manager the new-group dialog is opened directly through the menu
            // manager.
            if (Manager != null)
                Manager.CreateNewPlayerGroup();
            else
                MenuManager.Instance.SwitchMenu("NewPlayerGroupDialog");
        }

        /// <summary>
        /// Ok button clicked: save all changes made
        /// </summary>
        public void AssignPlayerGroups()
        {
            if (DialogPurpose == GroupDialogType.NewPlayerGroupAssignment)
            {
                // Both this dialog's flag and the one on NewPlayerAssignGroupsButton are cleared,
                // so the current group is not preselected again on the next showing.
                ShouldSelectCurrentGroup = false;
                NewPlayerAssignGroupsButton.ShouldSelectCurrentGroup = false;

                // SelectedGroups is rebuilt from the toggles, leaving out the default group, so it
                // must not be null in this mode. The callback runs once and is then cleared.
                SelectedGroups.Clear();
                foreach (PlayerGroupUIEntry entry in entries)
                {
                    if (entry.Group.isDefault)
                        continue;
                    if (entry.toggle.isOn)
                    {
                        if (Game.IsDebugBuild)
                            Debug.Log(" - selected group " + entry.groupName.text + ", " + entry.Group.groupID);
                        SelectedGroups.Add(entry.Group.groupID);
                    }
                }
                if (OnPlayerGroupsAssigned != null)
                {
                    OnPlayerGroupsAssigned();
                    OnPlayerGroupsAssigned = null;
                }
                BackToPreviousMenu();
            }
            else
            {
                if (!isDirty)
                {
                    if (Game.IsDebugBuild)
                        Debug.Log("No changes made to groups.");
                    BackToPreviousMenu();
                    return;
                }
                //disable user input while updating groups
                canvasGroup.interactable = false;
                // The enum has only two values, so in this branch the check always holds and
                // filtering always runs.
                if (DialogPurpose == GroupDialogType.PlayerGroupAssignment)
                    FilterUnchangedEntries();

                // If no rows are left after filtering, the dialog goes back, and the canvas group
                // stays non-interactable until PopulateGroups runs on the next showing.
                if (entries.Count > 0)
                {
                    if (DialogPurpose == GroupDialogType.PlayerGroupAssignment)
                    {
                        ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true, false);
                        groupsUpdated = 0;
                        groupsWithErrors = 0;
                        foreach (PlayerGroupUIEntry entry in entries)
                        {
                            // An on toggle adds each selected player not yet in the group; an off
                            // toggle calls RemovePlayer for every selected player.
                            if (entry.toggle.isOn)
                            {
                                foreach (long pId in SelectedPlayers)
                                {
                                    if (!entry.Group.ContainsPlayerID(pId))
                                    {
                                        entry.Group.AddPlayer(UserHandler.Instance.CurrentUser.GetPlayer(pId));
                                    }
                                }
                            }
                            else
                            {
                                foreach (long pId in SelectedPlayers)
                                {
                                    entry.Group.RemovePlayer(pId);
                                }
                            }
                            //update group data on the client to the server
                            entry.Group.SaveToFile();
                            // The group file is written before and regardless of the server
                            // result. The foreach variable is a fresh variable per iteration in C#
                            // 5 and later, so each queued delegate sends its own group.
                            GameServer.Instance.QueueNetworkCall(delegate {
                                GameServer.Instance.UpdatePlayerGroup(entry.Group, UpdateGroupsCallback);
                            }, 10);
                        }
                    }
                }
                else
                {
                    BackToPreviousMenu();
                }
            }
        }

        /// <summary>
        /// Filters out all unchanged entries from being updated to server
        /// </summary>
        private void FilterUnchangedEntries()
        {
            // Walks backwards so RemoveAt does not shift entries still to be checked.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                PlayerGroupUIEntry entry = entries[i];
                if (!entry.SelectionChanged || entry.toggle.ShowMixedValue)
                {
                    if (Game.IsDebugBuild)
                        Debug.Log(" - no changes for group " + entry.Group.groupName);
                    entries.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Called when group data has been updated to and from the server
        /// </summary>
        /// <param name="result">The server result for this call.</param>
        /// <param name="group">The group this was for.</param>
        private void UpdateGroupsCallback(GraphoStatusCode result, PlayerGroup group)
        {
            // Example: three groups sent and one fails. The third reply, success or not, finishes
            // the update, and the error dialog appears after the dialog has gone back.
            groupsUpdated++;
            if (result != GraphoStatusCode.OK)
            {
                Debug.LogError("Failed to update player group " + group.groupName + "," + group.groupID + " on the server: " + result);
                groupsWithErrors++;
            }
            else
            {
                Debug.Log(" - Updated group " + group.groupName + ", " + groupsUpdated + "/" + entries.Count);
            }

            // entries.Count is the filtered count from AssignPlayerGroups, so completion waits for
            // one reply per group sent.
            if (groupsUpdated >= entries.Count)
            {
                if (OnPlayerGroupsAssigned != null)
                {
                    OnPlayerGroupsAssigned();
                    OnPlayerGroupsAssigned = null;
                }
                ProgressDialogUI.CloseProgressDialog();
                BackToPreviousMenu();
                Debug.Log("All groups updated, errors: " + groupsWithErrors);
                // reload the current group in case it was modified
                PlayerGroup pg = UserHandler.Instance.CurrentUser.LoadPlayerGroup(UserHandler.Instance.CurrentUser.CurrentGroup.groupID);
                // The current group is reloaded from storage by its ID since its members may have
                // changed, and the Player Manager, if any, is told.
                UserHandler.Instance.CurrentUser.CurrentGroup = pg;
                if (Manager != null)
                    Manager.OnPlayerGroupChanged(pg.groupID);

                if (groupsWithErrors > 0)
                {
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups"));
                }
            }
        }

        private void Update()
        {
            // Checked every frame, so the apply button is only usable while a server connection is
            // reported.
            assignGroupsButton.interactable = GameServer.ConnectionAvailable;
        }
    }
}
