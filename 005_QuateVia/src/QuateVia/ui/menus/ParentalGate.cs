/*
 * Asks a short number-sequence question before adult actions and reports pass or fail to one
 * callback. ShowParentalGate skips the question inside the Player Manager or when settings turn it
 * off; otherwise it opens the menu and stores the callback. OnShowMenu builds a fresh question
 * each time, and ApplyText closes the menu before calling the callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Displays Adult PIN input for the parents (for exit etc) and other similar functions in the Player Manager. Managed by the <see cref="MenuManager"/>.
    /// Instantiate one by <see cref="MenuManager.SwitchMenu(string, System.Action{GameObject}, bool, bool)"/> with the menu name, which must match
    /// the name of the prefab model used. The parent transform should be the <see cref="MenuManager.menuContainer"/>.
    /// </summary>
    public class ParentalGate : BaseMenu
    {
        /// <summary>
        /// The TMP input field for answering the parental gate
        /// </summary>
        public TMP_InputField inputField;

        /// <summary>
        /// The TMP text field for randomized parental gate question
        /// </summary>
        public TextMeshProUGUI question;

        /// <summary>
        /// The expected reply for the current question, replaced every time the menu is shown.
        /// </summary>
        private int answer;

        /// <summary>
        /// Set by ShowParentalGate after SwitchMenu returns; ApplyText calls it without a null
        /// check, so the menu must be opened through that method.
        /// </summary>
        private BoolDelegate listener;

        private void Awake()
        {
            inputField.onSubmit.AddListener(delegate(string text)
            {
                // Empty or cancelled submits are ignored, so pressing Enter on an empty field does
                // not count as a wrong answer.
                if (text.Length > 0 && !inputField.wasCanceled)
                    ApplyText();
            });
        }

        internal override void OnShowMenu()
        {
            // The question counts up by two, so the answer is the next number: rand 10 shows
            // "10-12-14-" and expects 16. Unity's integer Range excludes its maximum, so rand runs
            // from 1 to 89.
            int rand = Random.Range(1, 90);
            answer = rand + 6;
            question.text = rand + "-" + (rand + 2) + "-" + (rand + 4) + "-";
            inputField.text = "";

            if (!Game.IsMobile)
                inputField.ActivateInputField();
        }

        /// <summary>
        /// Cancel button activates this, calls <see cref="MenuManager.CloseMenu(string)"/>.
        /// </summary>
        public void CancelDialog()
        {
            CloseMenu();
        }

        /// <summary>
        /// Apply button or Enter on input field - checks the result. Calls <see cref="MenuManager.CloseMenu(string)"/>.
        /// </summary>
        public void ApplyText()
        {
            int res = -1;
            // Text that does not parse makes TryParse set res to zero, which never matches because
            // answer is at least 7.
            int.TryParse(inputField.text, out res);
            CloseMenu();

            if (res == answer)
            {
                Debug.Log("Correct");
                listener(true);
            }
            else
            {
                Debug.Log("Wrong");
                listener(false);
            }
        }

        #region Static methods
        /// <summary>
        /// Shows the parental gate if enabled in Game Settings.
        /// </summary>
        /// <param name="ParentalGateResult">The listener.</param>
        public static void ShowParentalGate(BoolDelegate ParentalGateResult)
        {
            if (GameModule.FindModule<PlayerManager>() != null) // we're in the Player Manager (or its release simulator)
                ParentalGateResult.Invoke(true);
            else if (game.GameSettings.uiSettings.askForParentalGate)
                MenuManager.Instance.SwitchMenu("ParentalGate").GetComponent<ParentalGate>().listener = ParentalGateResult;
            else // fall through
                ParentalGateResult(true);
        }
        #endregion

    }
}
