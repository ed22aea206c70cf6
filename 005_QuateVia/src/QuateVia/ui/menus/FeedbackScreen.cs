/*
 * Collects written feedback, an email and an optional saved screenshot, and sends them with a
 * recent error log and the current level name. Showing the menu resets the form and loads the
 * screenshot. The input listener enables submit only for non-blank text. SendFeedback starts a
 * coroutine that locks the form and menu input during the request. It then either reports failure
 * and unlocks the form for a retry, or reports success with a dialog that closes the form.
 */
using System.Collections;
using Assets.shared.Script.BelvoTia.Connection;
using QuateVia.ingame;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class FeedbackScreen : BaseMenu
    {
        public Button submitButton;
        public TMP_InputField feedbackInput;
        public TMP_InputField emailInput;
        public Button backButton;
        public GameObject waitAnimation;
        public GameObject screenshotFrame;
        public RawImage screenshot;
        public Toggle screenshotToggle;

        private bool haveScreenshot;

        private bool userWantsToSendScreenshot = true;
        
        public bool UserWantsToSendScreenshot
        {
            get
            {
                return userWantsToSendScreenshot;
            }
            set
            {
                userWantsToSendScreenshot = value;
                if (screenshot != null)
                {
                    // Off greys the preview to half brightness and half alpha. Only the look
                    // changes; the send decision reads this property.
                    screenshot.color = value ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f);
                }
            }
        }

        private void OnEnable()
        {
            // The listener is added on enable and removed on disable, so it is never registered
            // twice.
            feedbackInput.onValueChanged.AddListener(ValidateInput);
            waitAnimation.SetActive(false);
        }

        private void OnDisable()
        {
            feedbackInput.onValueChanged.RemoveListener(ValidateInput);
        }

        internal override void OnShowMenu()
        {
            feedbackInput.text = string.Empty;
            // Local users type an email. Other users send their user name as the email, and the
            // field is hidden.
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                emailInput.text = string.Empty;
                emailInput.gameObject.SetActive(true);
            }
            else
            {
                emailInput.text = UserHandler.Instance.CurrentUser.UserName;
                emailInput.gameObject.SetActive(false);
            }

            submitButton.interactable = false;
            feedbackInput.interactable = true;
            emailInput.interactable = true;
            screenshotToggle.interactable = true;

            haveScreenshot = false;
            var tex = QuateVia.camera.ScreenShotTaker.LoadScreenshot();
            // The preview and toggle show only when a saved screenshot loads, and the toggle then
            // starts on.
            if (tex)
            {
                screenshot.texture = tex;
                haveScreenshot = true;
            }
            screenshotFrame.SetActive(haveScreenshot);
            screenshotToggle.gameObject.SetActive(haveScreenshot);

            screenshotToggle.isOn = haveScreenshot;
        }

        private void ValidateInput(string text)
        {
            // Whitespace-only text keeps submit disabled.
            submitButton.interactable = !string.IsNullOrEmpty(text.Trim());
        }

        private void CloseForm()
        {
            MenuManager.Instance.BackToPreviousMenu();
        }

        public void SendFeedback()
        {
            if (!string.IsNullOrEmpty(feedbackInput.text))
            {
                StartCoroutine(SubmitFeedback(feedbackInput.text, emailInput.text));
            }
        }

        private IEnumerator SubmitFeedback(string feedback, string email)
        {
            submitButton.interactable = false;
            feedbackInput.interactable = false;
            emailInput.interactable = false;
            screenshotToggle.interactable = false;
            backButton.interactable = false;
            MenuManager.Instance.ProcessInput = false;
            waitAnimation.SetActive(true);

            var allowFeedback = true;

            string currentModule = null;
            if (GameHandler.Instance != null && GameHandler.Instance.CurrentLevel != null)
            {
                currentModule = GameHandler.Instance.CurrentLevel.FullName;
            }

            // The screenshot is sent only if one was loaded and the user still wants it.
            var sendOp = FeedbackSender.SendFeedback(feedback, email, haveScreenshot && UserWantsToSendScreenshot, Game.Instance.GetErrorLog(500), currentModule);
            
            yield return sendOp;
            
            var www = sendOp.webRequest;

            // An HTTP or network error leaves the form enabled afterwards, so the user can retry.
            if (www.isHttpError || www.isNetworkError)
            {
                Debug.LogError("Failed to send feedback: " + www.error);
                MenuManager.Instance.ShowErrorDialog(Language.Get("feedBackScreen_submitFailedTitle"), Language.Get("feedBackScreen_submitFailedText") + "(error: " + www.error + ")");
            }
            else
            {
                Debug.Log("Feedback sent!");
                MenuManager.Instance.ShowMessageDialog(Language.Get("feedBackScreen_submitSuccessTitle"), Language.Get("feedBackScreen_submitSuccessText"),
                    CloseForm);
                // After success the fields stay locked so the same feedback cannot be sent twice,
                // and the dialog's callback closes the form.
                allowFeedback = false;
            }

            waitAnimation.SetActive(false);
            submitButton.interactable = allowFeedback;
            feedbackInput.interactable = allowFeedback;
            emailInput.interactable = allowFeedback;
            screenshotToggle.interactable = allowFeedback;
            // The back button and menu input come back in both outcomes.
            backButton.interactable = true;
            MenuManager.Instance.ProcessInput = true;
        }
    }
}
