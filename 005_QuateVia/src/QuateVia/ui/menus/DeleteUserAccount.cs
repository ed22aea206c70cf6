/*
 * Deletes the signed-in account after two steps: a confirmation dialog, then a password dialog
 * with masked input. The password goes to the server through a queued auth server call. The reply
 * closes the progress dialog, then either removes the local user and restarts at language
 * selection, or shows an error.
 */
using QuateVia;
using QuateVia.connection;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.ui.menus
{
  public class DeleteUserAccount : MonoBehaviour
  {
    public void AskToDelete()
    {
      MenuManager.Instance.ShowConfirmDialog(Language.Get("deleteUserAccount", "Servers"), Language.Get("deleteUserAccountInfo", "Servers"),
        (bool accepted) =>
        {
          if (accepted)
          {
            // The dialog is returned from the call, so IsPassword can be set on it right after
            // creation to mask the typed text.
            MenuManager.Instance.ShowTextFieldDialog(Language.Get("general_enter_password"), Language.Get("loginscreen_passfield", "Servers"),
              (bool canceled, string password) =>
              {
                if (!canceled)
                {
                  // Without an auth server instance, the entered password is dropped and no
                  // feedback is shown.
                  if (AuthServer.hasInstance)
                  {
                    ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"));
                    // The current user is read here and passed on, so the reply deletes the same
                    // user that was sent to the server.
                    TryToDeleteUserAccount(UserHandler.Instance.CurrentUser, password);
                  }
                }
              }).IsPassword = true;
          }
        });
    }

    private void TryToDeleteUserAccount(User user, string password)
    {
      AuthServer.Instance.QueueNetworkCall(() =>
      {
        AuthServer.Instance.DeleteUserAccount(user, password, (AuthServer.DeleteUserAccountResult result) =>
        {
          ProgressDialogUI.CloseProgressDialog();
          switch (result)
          {
            case AuthServer.DeleteUserAccountResult.succeeded:
              // The local copy of the user is removed only after the server confirms the deletion.
              UserHandler.Instance.DeleteUser(user);
              // The "EMAIL" placeholder in the localized text is replaced with the user name.
              MenuManager.Instance.ShowMessageDialog(Language.Get("deleteUserAccount", "Servers"),
                Language.Get("deleteUserAccountSuccess", "Servers").Replace("EMAIL", user.UserName),
                () =>
                {
                  //restart
                  Game.Instance.ActivateModule(SceneName.language_select, true);
                });
              break;

            // A wrong user name or a wrong password.
            case AuthServer.DeleteUserAccountResult.invalidinfo:
              MenuManager.Instance.ShowErrorDialog(Language.Get("deleteUserAccount", "Servers"), Language.Get("playerManager_passwordVerifyFailed"), null);
              break;

            default:
              // The result's enum name is appended to the failure text.
              MenuManager.Instance.ShowErrorDialog(Language.Get("deleteUserAccount", "Servers"), Language.Get("deleteUserAccountFailure", "Servers") + result, null);
              break;
          }
        });
      });
    }
  }
}
