/*
 * Password-reset form. Its button is enabled only while the email passes EmailValidator and the
 * auth server is idle, and a press queues a request to mail a new password. The answer closes the
 * progress dialog and shows either a success message, whose callback returns to the login panel,
 * or an error.
 */
using QuateVia.connection;
using QuateVia.avatar;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ui.menus;

namespace QuateVia.login
{
    public class ForgotPassword : MonoBehaviour
    {
        [Header("Forgotten password")]
        public InputField forgotPassInput;
        public Button forgotPassButton;

        private InputFieldValidator forgotPassValidator;

        void Awake()
        {
            forgotPassValidator = forgotPassInput.GetComponent<InputFieldValidator>();
            // Update reads this validator's result every frame to gate the button.
            forgotPassValidator.textValidator = EmailValidator.ValidateEmail;
        }

        public void RetrievePasswordFromServer()
        {
            Debug.Log("Retrieve pass");

            ProgressDialogUI.ShowProgressDialog(null, true);
            
            // Queued on the auth server; the email is read from the field when the queued call
            // runs.
            AuthServer.Instance.QueueNetworkCall(() =>
            {
                AuthServer.Instance.RequestNewPasswordToEmail(forgotPassInput.text, ServerAnswered);
            }, 10);
        }

        public void Update()
        {
            // AuthServer.InstanceProcessing keeps the button disabled while a request is in
            // flight, so a second reset cannot be queued.
            forgotPassButton.interactable = forgotPassValidator.isValid && !AuthServer.InstanceProcessing;
        }

        public void ServerAnswered(AuthServer.RequestPasswordResult result)
        {
            ProgressDialogUI.CloseProgressDialog();
            if (result == AuthServer.RequestPasswordResult.succeeded)
            {
                MenuManager.Instance.ShowMessageDialog(null, Language.Get("loginscreen_retrievePassSucceeded", "Servers"),
                    delegate 
                    {
                        // The panel switch is deferred to the next frame, after the dialog's
                        // callback has returned.
                        EventScheduler.Instance.ScheduleNextFrame(() =>
                        {
                            GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.LoginUser);
                        });
                    });
            }
            else
            {
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("loginscreen_retrievePassFailed", "Servers"));
            }

            Debug.Log("Server answered " + result);
        }
    }
}
