/*
 * Tints a clicked answer's background green or red. This happens only when the level's feedback
 * settings allow feedback for that outcome. The base behaviour then handles the click as usual.
 */
using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.dialoguegame
{
  /// <summary>
  /// This class gives functionality for the dialog trials.
  /// </summary>
  public class DialogueItemBehaviour : BaseItemBehaviour
  {
    [Header("DialogueItemBehaviour")]
    [SerializeField] private Color correctColor = Color.green;
    [SerializeField] private Color wrongColor = Color.red;

    #region User input & Item clicked 

    // Activated when the user clicks on the correct answer
    protected internal override void CorrectItemClicked(GameObject gameItem)
    {
      // Without the correct-feedback flag the background keeps its original colour, so the player
      // gets no colour cue.
      if (baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback)
        gameItem.GetComponent<UITrialObject>().itemBackground.color = correctColor;
      
      base.CorrectItemClicked(gameItem);
    }

    // Activated when the user clicks on the wrong answer
    protected internal override void WrongItemClicked(GameObject gameItem)
    {
      if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
        gameItem.GetComponent<UITrialObject>().itemBackground.color = wrongColor;

      base.WrongItemClicked(gameItem);
    }

    #endregion
  }
}
