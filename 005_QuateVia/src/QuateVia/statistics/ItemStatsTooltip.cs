/*
 * Fills the shared trial tooltip for a single trial. It shows a "T" plus try-number label and the
 * target text, then colours and reparents a pointer image. The pointer sits under the target when
 * the answer was correct, and under the wrong-answer text when it was not.
 */
using QuateVia.Protobuf.Logging;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace QuateVia.statistics
{
	public class ItemStatsTooltip : MonoBehaviour
	{
		/// <summary>
		/// The color of a correct selection
		/// </summary>
		public Color correctSelectionColor = Color.green;
		/// <summary>
		/// The color of a wrong selection
		/// </summary>
		public Color wrongSelectionColor = Color.red;
		/// <summary>
		/// The color of the target item
		/// </summary>
		public Color targetColor = Color.yellow;
		/// <summary>
		/// The item being asked
		/// </summary>
		public TextMeshProUGUI targetItem;
		/// <summary>
		/// The wrong answer this player gave
		/// </summary>
		public TextMeshProUGUI wrongAnswer;
		/// <summary>
		/// The number of the try.
		/// </summary>
		public TextMeshProUGUI tryNum;
		/// <summary>
		/// The selection pointer.
		/// </summary>
		public Image selectionPointer;
		/// <summary>
		/// Sets the data of the trial.
		/// </summary>
		/// <param name="trial">The mini log trial.</param>
		/// <param name="tryNumber">The number of the try</param>
		public void SetTrial(ProtoMiniLogTrial trial, int tryNumber)
		{
			tryNum.text = "T" + tryNumber;
			
			targetItem.gameObject.SetActive(true);
			targetItem.text = trial.target;
			if(trial.answerWasCorrect)
			{
				// A correct answer hides the wrong-answer text and marks the target itself in the
				// correct colour.
				wrongAnswer.gameObject.SetActive(false);
				selectionPointer.gameObject.SetActive(true);
				targetItem.color = correctSelectionColor;
				selectionPointer.color = correctSelectionColor;
				// With worldPositionStays false, the pointer keeps its local offset relative to
				// whichever label it is moved under.
				selectionPointer.transform.SetParent(targetItem.transform, false);
			}
			else
			{
				// On a wrong answer the target keeps the neutral target colour, and the given
				// answer gets the wrong colour.
				targetItem.color = targetColor;
				wrongAnswer.gameObject.SetActive(true);
				selectionPointer.gameObject.SetActive(true);
				// A null or empty answer is shown as N/A.
				wrongAnswer.text = string.IsNullOrEmpty(trial.answer) ? "N/A" : trial.answer;
				wrongAnswer.color = wrongSelectionColor;
				selectionPointer.color = wrongSelectionColor;
				selectionPointer.transform.SetParent(wrongAnswer.transform, false);
			}
		}
	}
}
