/*
 * The new-player form's "groups" button: opens the player group dialog in new-player mode on the
 * form's list of groups for the new player. The first time after the form opens, the dialog also
 * preselects the user's current group; assigning the groups clears that.
 */
using QuateVia.ui.menus;
using UnityEngine;

namespace QuateVia.playercreation
{
    public class NewPlayerAssignGroupsButton : MonoBehaviour
    {
        public static bool ShouldSelectCurrentGroup { get; set; }

        public void OpenGroupAssignDialog()
        {
            MenuManager.Instance.SwitchMenu(MenuManager.PLAYER_GROUP_ASSIGN_DIALOG, dialogObj =>
            {
                var dialog = dialogObj.GetComponent<PlayerGroupAssignDialog>();
                dialog.DialogPurpose = PlayerGroupAssignDialog.GroupDialogType.NewPlayerGroupAssignment;
                dialog.SelectedGroups = BasePlayerCreationForm.SelectedGroupsForNewPlayer;
                dialog.ShowDefaultGroup = true;
                dialog.ShouldSelectCurrentGroup = ShouldSelectCurrentGroup;
            });
        }
    }
}
