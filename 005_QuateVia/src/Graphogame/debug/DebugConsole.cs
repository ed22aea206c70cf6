/*
 * Runs a text command console. Submitting the input field echoes the line into a scrolling log,
 * passes it to ConsoleCommands and appends any reply, while LateUpdate clears the field after a
 * submit and handles Tab completion. A static instance lets other code find and close the open
 * console.
 */
using System;
using System.Text;
using QuateVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Graphogame.debug
{
	public class DebugConsole : MonoBehaviour
	{
		public static DebugConsole instance;

		private const string userTypeStart = "<color=\"green\">";
		private const string userTypeEnd = "</color>";
		private const string typeMarker = "> ";
		private const string unknownError = "<color=\"red\">Unknown command</color>";

		public ScrollRect scrollRect;
		public InputField inputField;
		public Text text;

		private int reset;
		private ConsoleCommands consoleCommands;

		StringBuilder sb = new StringBuilder();
		/// <summary>
		/// Cap on the log buffer; the excess is trimmed from the front in whole lines.
		/// </summary>
		private int maxLength = 5000;

		void Awake()
		{
			instance = this;

			// The close command destroys this component's parent object, taking the whole console
			// with it.
			consoleCommands = new ConsoleCommands(
				() => Destroy(gameObject.transform.parent.gameObject)
			);

			sb.AppendLine(text.text);
		}

		void OnEnable()
		{
			if(!Game.IsMobile)
				StartCoroutine(ActivateInput());
		}

		/// <summary>
		/// Waits two frames before focusing the field; skipped on mobile.
		/// </summary>
		System.Collections.IEnumerator ActivateInput()
		{
			yield return null;
			yield return null;
			inputField.ActivateInputField();
		}

		void OnDestroy()
		{
			instance = null;
		}

		public void Submit()
		{
			if(EventSystem.current.alreadySelecting)
				return;

			// Runs only when the Submit button went down this frame, so leaving the field without
			// pressing it does not execute the line.
			if(UnityEngine.Input.GetButtonDown("Submit")) {
				HandleInput();
				reset = 2;
			}
		}

		void HandleInput()
		{
			Input.ResetInputAxes();

			if(string.IsNullOrEmpty(inputField.text.Trim()))
				return;

			this.sb.Append("\n");
			this.sb.Append(userTypeStart);
			this.sb.Append(typeMarker);

			var input = inputField.text;

			this.sb.Append(input);
			this.sb.Append(userTypeEnd);

			var result = consoleCommands.ParseCommand(input);

			if(!string.IsNullOrEmpty(result)) {
				this.sb.Append("\n");
				this.sb.Append(result);
			}

			// E.g. length 5200 gives amount 200; everything up to and including the first newline
			// at or after index 200 is removed, so the log starts on a whole line.
			if(this.sb.Length > this.maxLength) {
				int amount = this.sb.Length - this.maxLength;
				// remove until a newline
				int index = sb.ToString().IndexOf('\n', amount);
				this.sb.Remove(0, index + 1);
			}

			text.text = this.sb.ToString();
		}

		void LateUpdate()
		{
			// Counts down from 2: the submit frame's LateUpdate leaves 1, and the next frame's
			// reaches 0 and resets the field.
			if(reset > 0 && --reset == 0) {
				inputField.text = "";
				inputField.ActivateInputField();
				inputField.Select();
				scrollRect.verticalNormalizedPosition = 0;

				inputField.text = "";
				inputField.textComponent.text = "";
				return;
			}

			if(Input.GetKeyDown(KeyCode.Tab)) {
				Input.ResetInputAxes();
				// A null completion leaves the typed text untouched.
				var autoComplete = consoleCommands.AutoCompleteCommand(inputField.text);

				if(autoComplete != null) {
					inputField.text = autoComplete;
					inputField.MoveTextEnd(false);
				}
			}
		}
	}
}
