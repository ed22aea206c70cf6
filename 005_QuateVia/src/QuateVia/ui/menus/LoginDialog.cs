/*
 * Shows who is signed in and offers a way to log out. Logging out selects the user at index 0 (the
 * local user), saves it as the auto-login choice, refreshes the label and fires userChangedEvent.
 * Close fires closeEvent before returning to the previous menu.
 */
using QuateVia.login;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.ui.menus
{
  public class LoginDialog : BaseMenu
  {
    public UserLogin userLogin;
    public TMP_Text userNameField;

    public GameObject logoutButton;

    public UnityEvent closeEvent = new UnityEvent();
    public UnityEvent userChangedEvent = new UnityEvent();

    void OnEnable()
    {
      UpdateUser();
    }

    /// <summary>
    /// Logout current user and auto login as local.
    /// </summary>
    public void Logout()
    {
      // The old auto-login is removed before the selection changes, so SaveAutoLogin then stores
      // the newly selected local user.
      UserHandler.Instance.RemoveAutoLogin(true);
      //pick local user
      UserHandler.Instance.SelectUser(0);
      UserHandler.Instance.SaveAutoLogin(UserHandler.Instance.CurrentUser);
      UserChanged();
    }

    private void UpdateUser()
    {
      // The local user gets no logout button and shows a localized label instead of a user name.
      if (UserHandler.Instance.CurrentUser.isLocal)
      {
        logoutButton.SetActive(false);
        userNameField.text = Language.Get("playerSelector_localUser", "GraphoUnity");
      }
      else
      {
        logoutButton.SetActive(true);
        userNameField.text = UserHandler.Instance.CurrentUser.UserName;
      }
    }

    public void UserChanged()
    {
      UpdateUser();
      userChangedEvent.Invoke();
    }

    public void Close()
    {
      closeEvent.Invoke();
      this.BackToPreviousMenu();
    }
  }
}
