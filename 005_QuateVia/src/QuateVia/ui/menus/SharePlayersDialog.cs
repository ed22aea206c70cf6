/*
 * Lets the user share the selected players or player groups with another account, either by e-mail
 * or, when the e-mail field is left empty, by a code the server returns. Showing the menu resets
 * it to the input state. SharePlayers locks the UI and queues the matching server call, and
 * ShareCallback then swaps the inputs for a result caption, the code or a failure message, and the
 * Done button. Done raises onShareFinishedEvent with the success flag, and that event's listeners
 * are removed every time the menu hides.
 */
namespace QuateVia.ui.menus
{
	using QuateVia.connection;
	using QuateVia.login;
	using QuateVia.user;
	using System.Text.RegularExpressions;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;
	using System;
	using System.Collections.Generic;

	public class SharePlayersDialog : BaseMenu
	{
		/// <summary>
		/// Serializable so the event can be wired in the Inspector; its bool is true when the last
		/// share succeeded.
		/// </summary>
		[Serializable]
		public class ShareFinishedEvent : UnityEngine.Events.UnityEvent<bool>
		{}

		public enum ShareDialogType
		{
			SharePlayers,
			SharePlayerGroups,
		}

		/// <summary>
		/// This menu has 2x behaviors - share player or share player groups.
		/// i.e. leaves the current player with you, or shares the current user's entire list with the shared user.
		/// </summary>
		public ShareDialogType DialogPurpose { get; set; }

		/// <summary>
		/// IDs of the players or groups to share; they must be set before the menu is shown and are
		/// cleared when leaving menus.
		/// </summary>
		public List<long> SelectedIDs { get; set; }

		public ShareFinishedEvent onShareFinishedEvent = new ShareFinishedEvent();

		[SerializeField]
		private TMP_Text captionText;

		[Space]
		[SerializeField]
		private GameObject emailArea;
		[SerializeField]
		private TMP_InputField emailField;
		[SerializeField]
		private TMPInputFieldValidator targetEmailValidator;

		[Space]
		[SerializeField]
		private GameObject userNameArea;
		[SerializeField]
		private TMP_InputField userNameField;
		[SerializeField]
		private TMPInputFieldValidator sharerNameValidator;

		[Space]
		[SerializeField]
		private GameObject codeArea;
		[SerializeField]
		private TMP_InputField codeField;

		[Header("Buttons")]
		[SerializeField]
		private Button shareButton;
		[SerializeField]
		private Image shareButtonIcon;
		[SerializeField]
		private TMP_Text shareButtonText;
		[SerializeField]
		private Sprite playersSprite;
		[SerializeField]
		private Sprite groupsSprite;
		[SerializeField]
		private GameObject doneButton;

		private CanvasGroup canvasGroup;

		/// <summary>
		/// Set by ShareCallback and reset at the start of each share; SharingDone reports its
		/// negation.
		/// </summary>
		private bool shareError;
		/// <summary>
		/// Copy of the e-mail text taken when sharing starts; ShareCallback uses it to choose
		/// between the e-mail outcome and the code outcome.
		/// </summary>
		private string emailText;

		private void Awake()
		{
			// The canvas group lets the whole dialog be locked during a share with a single flag.
			canvasGroup = gameObject.AddOrGetComponent<CanvasGroup>();
			targetEmailValidator.textValidator = ValidateTargetEmail;
			sharerNameValidator.textValidator = ValidateSharerName;

			doneButton.GetComponent<Button>().onClick.AddListener(SharingDone);
		}

		/// <summary>
		/// Accepts any valid e-mail. Otherwise the name needs 3 to 64 characters and none of &lt;
		/// &gt; * \ / [ ] @, so "Jo" fails on length and "Ann" passes.
		/// </summary>
		private bool ValidateSharerName(string sharerName)
		{
			// Allow it to be an email - this is the easiest way allow the sharer to get some direct feedback about the other user e.g. "Player not found" if the email entered is wrong.
			if (EmailValidator.ValidateEmail(sharerName))
				return true;

			if (sharerName.Length <= 2 || sharerName.Length > 64)
				return false;
			if (!Regex.Match(sharerName, "^[^<>*\\\\/\\[\\]@]*$").Success)
				return false;

			return true;
		}

		/// <summary>
		/// Rejects the current user's own name, ignoring case. An empty field is valid and means a
		/// code share; anything else must be a valid e-mail.
		/// </summary>
		private bool ValidateTargetEmail(string email)
		{
            // make sure you don't send it to yourself!!!
            if (email.EqualsIgnoreCase(UserHandler.Instance.CurrentUser.UserName)) {
                return false;
            }
			return string.IsNullOrEmpty(email) || EmailValidator.ValidateEmail(email);
		}

		public void UpdateShareButtonStatus()
		{
			// Share stays enabled only while both fields pass their validators.
			shareButton.interactable = targetEmailValidator.isValid && sharerNameValidator.isValid;
		}

		internal override void OnLeavingMenus()
		{
			base.OnLeavingMenus();

			SelectedIDs = null;
			emailText = null;
		}

		internal override void OnHideMenu()
		{
			base.OnHideMenu();

			// Every listener is dropped on hide, so whoever opens the dialog must add its handler
			// again each time.
			onShareFinishedEvent.RemoveAllListeners();
		}

		string GetUnit()
        {
			if(DialogPurpose == ShareDialogType.SharePlayerGroups)
            {
				return Language.Get("playerGroups_unitPlayerGroups");
            }
			return Language.Get("playerGroups_unitPlayers");
		}

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            canvasGroup.interactable = true;

            emailArea.SetActive(true);
            userNameArea.SetActive(true);
            codeArea.SetActive(false);
            shareButton.gameObject.SetActive(true);
            doneButton.SetActive(false);         

            emailField.text = string.Empty;
            userNameField.text = UserHandler.Instance.CurrentUser.UserName;

			// Without IDs the share button is hidden, so the dialog cannot share anything.
			if (SelectedIDs == null || SelectedIDs.Count <= 0)
			{
				Debug.LogError("No player / group IDs selected to be shared!");
				shareButton.gameObject.SetActive(false);
			}


			// Assigning text for the decoration
			captionText.text = string.Format(Language.Get("playerGroups_shareCaption"), GetUnit());

			if (DialogPurpose == ShareDialogType.SharePlayers)
			{
				shareButtonIcon.sprite = playersSprite;
				shareButtonText.text = Language.Get("playerGroups_sharePlayers");
			}
			else
			{
				shareButtonIcon.sprite = groupsSprite;
				shareButtonText.text = Language.Get("playerGroups_sharePlayerGroups");
			}
        }

		public void SharePlayers()
		{
			// Input stays locked until ShareCallback re-enables it.
			canvasGroup.interactable = false;

            print("email: " + emailField.text);
            print("user name: " + userNameField.text);
			emailText = emailField.text;

            ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressSharing"), true);

			shareError = false;

            if (DialogPurpose == ShareDialogType.SharePlayerGroups)
            {
				// One OWNER permission per selected group, in the same order as SelectedIDs.
				List<GroupRightsType> permissions = new List<GroupRightsType>(SelectedIDs.Count);

				// maybe we need to scale down what permissions we hand out but in our scenario we only share to school
				for (int i = 0; i < SelectedIDs.Count; i++) {
					permissions.Add (GroupRightsType.OWNER);
				}

                GameServer.Instance.QueueNetworkCall(()=> {
                    GameServer.Instance.SharePlayerGroup(UserHandler.Instance.CurrentUser, userNameField.text, SelectedIDs, permissions, emailField.text, ShareCallback);
                }, 10);
            }
            else
            {
                GameServer.Instance.QueueNetworkCall(()=> {
                    GameServer.Instance.SharePlayers(UserHandler.Instance.CurrentUser, userNameField.text, SelectedIDs, emailField.text, ShareCallback);
                }, 10);
            }
        }

		private void ShareCallback(GraphoStatusCode result, string authCode)
		{
			string shared = DialogPurpose == ShareDialogType.SharePlayers ? "players" : "player groups";

			if (result != GraphoStatusCode.OK)
			{
				Debug.LogError("Failed to share " + shared + ": " + result);
				shareError = true;
			} else {
				Debug.Log(" - Shared " + shared);
			}

            ProgressDialogUI.CloseProgressDialog();

			// An empty e-mail field at share time means the server was asked for a code instead.
			bool forEmail = !string.IsNullOrEmpty(emailText);

			canvasGroup.interactable = true;
            emailArea.SetActive(false);
            userNameArea.SetActive(false);
			// The code area is shown only for a code share that returned a non-empty code, and the
			// failure branches below hide it again. E.g. an empty e-mail, OK and code "AB12" shows
			// the code caption and fills codeField.
			codeArea.SetActive(!forEmail && authCode != null && authCode.Length > 0);
            doneButton.SetActive(true);
            shareButton.gameObject.SetActive(false);


			if(forEmail && !shareError)
            {
				captionText.text = string.Format(Language.Get("playerGroups_captionSharedEmail"), GetUnit(), emailText);
			}
			else if (forEmail && shareError)
            {
				codeArea.SetActive(false);
				captionText.text = Language.Get("playerGroups_captionShareFailed");
			}
            else if (!forEmail && !shareError)
            {
				captionText.text = string.Format(Language.Get("playerGroups_captionSharedCode"), GetUnit());
				codeField.text = authCode;
			} else {
				codeArea.SetActive(false);
				captionText.text = Language.Get("playerGroups_captionShareFailed");
			}

		}

		public void CloseDialog(bool cancelled)
		{
			// cancelled is not used; both outcomes simply return to the previous menu.
			BackToPreviousMenu();
		}

		private void SharingDone()
		{
            if (onShareFinishedEvent != null) {
                onShareFinishedEvent.Invoke(!shareError);
            }
		}
	}
}
