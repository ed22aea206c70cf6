/*
 * Fills a dropdown with the user's player groups and switches the current group when one is
 * picked. PopulateList runs on every enable. It hides the whole object when the user has rights to
 * two groups or fewer; otherwise it lists the groups sorted by name and maps each dropdown index
 * to a group ID in groupIDs. GroupChanged reads that map, loads the chosen group, saves it as
 * current and raises onPlayerGroupChanged. Update keeps the dropdown locked while any server is
 * busy.
 */
using JetBrains.Annotations;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using QuateVia.user;
using QuateVia.player;
using UnityEngine.Events;
using System.Linq;
using QuateVia.connection;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Carries the ID of the newly selected group.
    /// </summary>
    [Serializable]
    public class PlayerGroupChangedEvent : UnityEvent<long> { }

    /// <summary>
    /// Carries whether the group dropdown is shown.
    /// </summary>
    [Serializable]
    public class PlayerGroupsAvailableEvent : UnityEvent<bool> { }

    public class PlayerGroupList : MonoBehaviour
    {
        public TMP_Dropdown groupsDropdown;

        [Tooltip("Hide empty groups (including groups with all players archived)?")]
        [SerializeField]
        private bool hideEmptyGroups;

        [Space]
        [SerializeField]
        private PlayerGroupChangedEvent onPlayerGroupChanged;
        [SerializeField]
        private PlayerGroupsAvailableEvent onPlayerGroupsAvailable;

        /// <summary>
        /// Maps a dropdown index to a group ID. Index 0 is the default-name option and holds -1.
        /// </summary>
        long[] groupIDs;
        void OnEnable()
        {
            PopulateList();
        }

        public static void PopulateListStatic()
        {
            // FindObjectOfType finds only active objects, so a list that hid itself is not
            // refreshed here.
            var list = FindObjectOfType<PlayerGroupList>();
            if (list != null)
                list.PopulateList();
        }

        public void PopulateList()
        {
            // Two or fewer group rights count as no real choice, so the dropdown is hidden.
            if(UserHandler.Instance.CurrentUser.playerGroupRights.Count <= 2)
            {
                Debug.Log("User doesn't have multiple groups, hiding group selection. Current group: " + UserHandler.Instance.CurrentUser.CurrentGroup.groupName);
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                groupsDropdown.options.Clear();

                string defaultName = Language.Get("playerGroups_defaultGroupName");
                groupsDropdown.options.Add(new TMP_Dropdown.OptionData(defaultName));

                int curAddIndex = 0;

                var list = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
                // Sorted by name with string.CompareTo, which compares culture-sensitively.
                list.Sort((PlayerGroup a, PlayerGroup b) => { return a.groupName.CompareTo(b.groupName); });

                groupIDs = new long[list.Count];
                groupIDs[0] = -1;

                PlayerGroup archivedGroup = null;
                // Only the first archived group found is used by the player filter below.
                if (hideEmptyGroups)
                {
                    foreach (var group in list)
                    {
                        if (group.isArchived)
                        {
                            archivedGroup = group;
                            break;
                        }
                    }
                }

                int dropdownIndex = 1;
                foreach (var group in list)
                {
                    string name = group.groupName;

                    // Default and archived groups never get their own option; the default is
                    // covered by option 0.
                    if (!group.isDefault && !group.isArchived)
                    {
                        if (hideEmptyGroups)
                        {
                            // Group doesn't have any players at all,
                            // or all the players are archived: don't add group to list.
                            if (group.count == 0)
                                continue;

                            // Counts how many of the group's players the archived group also
                            // holds; if that reaches the group count, the group is skipped. For
                            // example, 3 players that are all in the archived group give 3 >= 3,
                            // so no option is added.
                            if (archivedGroup != null)
                            {
                                int undeletedPlayerCount = 0;
                                foreach(var enumeratedPlayer in group.iterablePlayers)
                                {
                                    if (archivedGroup.ContainsPlayerID(enumeratedPlayer.playerID))
                                        undeletedPlayerCount += 1;
                                }
                                if (undeletedPlayerCount >= group.count)
                                    continue;
                            }
                        }

                        // If the current group is skipped or not found, curAddIndex stays 0 and
                        // the default option is selected.
                        if (group.groupID == UserHandler.Instance.CurrentUser.CurrentGroup.groupID)
                        {
                            Debug.Log("Current group: " + name);
                            curAddIndex = dropdownIndex;
                        }
                        groupsDropdown.options.Add(new TMP_Dropdown.OptionData(name));
                        groupIDs[dropdownIndex] = group.groupID;
                        dropdownIndex++;
                    }
                }

                groupsDropdown.captionText.text = groupsDropdown.options[curAddIndex].text;
                groupsDropdown.value = curAddIndex;
            }

            if (onPlayerGroupsAvailable != null)
            {
                // Reports true when the dropdown is shown and false when it was hidden above.
                onPlayerGroupsAvailable.Invoke(gameObject.activeSelf);
            }
        }

        private void Update()
        {
            // Locks the dropdown while any auth, game or log server call is in progress, so the
            // group cannot change in the middle of a request.
            groupsDropdown.interactable = !AuthServer.InstanceProcessing && !GameServer.InstanceProcessing && !LogServer.InstanceProcessing;
        }

        public void GroupChanged(int newVal)
        {
            var groupID = groupIDs[newVal];
            // Picking the group that is already current does nothing, so it is not reloaded or
            // saved again.
            if (groupID != UserHandler.Instance.CurrentUser.CurrentGroup.groupID)
            {
                ReloadPlayerGroup(groupID);
            }
        }

        private void ReloadPlayerGroup(long groupID)
        {
            Debug.Log("Loading group " + groupID);
            var group = UserHandler.Instance.CurrentUser.LoadPlayerGroup(groupID);

            // A group the user has no rights to throws instead of changing anything.
            if(group == null)
            {
                throw new ArgumentException("User does not have rights to group " + groupID);
            }
            else
            {
                UserHandler.Instance.CurrentUser.CurrentGroup = group;
                // The choice is saved before listeners are told, so they see it already stored.
                UserHandler.Instance.SaveToFile();
                Debug.Log("Current group: " + UserHandler.Instance.CurrentUser.CurrentGroup.groupName);
                
                if (onPlayerGroupChanged != null)
                {
                    onPlayerGroupChanged.Invoke(groupID);
                }
            }
        }
    }
}
