/*
 * Collects the old password and two copies of a new one, and queues a change-password call on the
 * auth server. The validators are wired in Awake, Update polls them every frame, and OnEnable
 * clears every field each time the menu opens. The server's reply arrives in ServerAnswered, which
 * closes the progress dialog that SubmitToServer opened. On success it shows a message whose close
 * returns to the previous menu; any other result shows an error dialog chosen by that result.
 */
using System;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;

namespace QuateVia.ui.menus
{
  public class ChangePassword : BaseMenu
  {
    public InputField oldPass;
    public InputField newPass;
    public InputField newPass2;
    public Button submitButton;
    public Toggle logOutDevices;
    
    private InputFieldValidator password1Validator;
    private InputFieldValidator password2Validator;
    
    void Awake()
    {
      password1Validator = newPass.GetComponent<InputFieldValidator>();
      // The new password is checked against the current user's name through
      // ValidateNewUserPassword, so a current user must exist whenever this field is validated.
      password1Validator.textValidator = ValidateNewUserPassword;
      
      password2Validator = newPass2.GetComponent<InputFieldValidator>();
      // The repeat field counts as valid only when the first new password is itself valid and both
      // texts are equal; for example, "abc" against "abd" fails even if "abc" passes the rules.
      password2Validator.textValidator = (string text) => {
        return password1Validator.isValid && newPass2.text == newPass.text;
      };
    }

    void OnEnable()
    {
      oldPass.text = "";
      newPass.text = "";
      newPass2.text = "";
      logOutDevices.isOn = false;
    }

    void Update()
    {
      // Polled every frame, so the button tracks a lost connection as well as typing in the
      // fields.
      submitButton.interactable = password1Validator.isValid && password2Validator.isValid && AuthServer.ConnectionAvailable;
    }
    
    public void SubmitToServer()
    {
      Debug.Log("Change password on server");
      Debug.Log(Thread.CurrentThread.Name + " start " + DateTime.Now.UnixTimeStampMilliSeconds());
      // The dialog stays up until ServerAnswered closes it, whatever the result.
      ProgressDialogUI.ShowProgressDialog(null);
      AuthServer.Instance.QueueNetworkCall(() =>
      {
        // The field values are read when the queued call runs, not when the button is pressed.
        AuthServer.Instance.ChangePassword(UserHandler.Instance.CurrentUser, oldPass.text, newPass.text, logOutDevices.isOn, ServerAnswered);
      });
      Debug.Log(Thread.CurrentThread.Name + " end " + DateTime.Now.UnixTimeStampMilliSeconds());
    }

    public void ServerAnswered(AuthServer.ChangePasswordResult result)
    {
      Debug.Log(Thread.CurrentThread.Name + " server returned " + DateTime.Now.UnixTimeStampMilliSeconds());
      ProgressDialogUI.CloseProgressDialog();
      if (result == AuthServer.ChangePasswordResult.succeeded)
      {
        MenuManager.Instance.ShowMessageDialog(null, Language.Get("changePasswordSucceeded", "Servers"), () =>
        {
          BackToPreviousMenu();
        });
      }
      else if (result == AuthServer.ChangePasswordResult.connectiondown)
      {
        MenuManager.Instance.ShowErrorDialog(null, Language.Get("generalConnectionFailure", "Servers"), null);
      }
      else if (result == AuthServer.ChangePasswordResult.oldPasswordFailure)
      {
        MenuManager.Instance.ShowErrorDialog(null, Language.Get("changePasswordPasswordFailed", "Servers"), null);
      }
      else if (result == AuthServer.ChangePasswordResult.passwordNotComplexEnough)
      {
        MenuManager.Instance.ShowErrorDialog(null, Language.Get("newuser_password_tooltip", "Servers"), null);
      }
      else
      {
        MenuManager.Instance.ShowErrorDialog(null, Language.Get("changePasswordFailed", "Servers"), null);
      }
      Debug.Log("Server answered " + result);
    }
    
    private bool ValidateNewUserPassword(string password)
    {
      return PasswordValidator.ValidatePassword(password, UserHandler.Instance.CurrentUser.UserName);
    }

  }
}
