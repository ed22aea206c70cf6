using QuateVia.adaptation;
using QuateVia.game;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.dialoguegame
{
  /// <summary>
  /// Makes one answer button respond to its number key as well as to clicks. Both ways go through
  /// Answered, which sends the button's own GameObject to the item behaviour of the running
  /// BaseTrialGame.
  /// </summary>
  public class DialogueTrialObject : UITrialObject
  {
    public RectTransform rectTrans;
    public TextMeshProUGUI answerText, answerNumberText;

    /// <summary>
    /// Index 0 holds the key for answer 1, so answerNumber - 1 selects the key for this button.
    /// </summary>
    private readonly KeyCode[] numericKeys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9 };

    // Key codes for numberpad 1-9
    private readonly KeyCode[] numpadKeys = { KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9 };

    private int answerNumber;

    private void Update()
    {
      // The number is taken from the button's position among its siblings and is refreshed only
      // when the transform reports a change. For example, the third child has index 2, shows "3"
      // and listens for Alpha3 or Keypad3.
      if (rectTrans.hasChanged)
      {
        answerNumber = rectTrans.GetSiblingIndex() + 1;
        answerNumberText.SetText("{0}", answerNumber);
      }

      // Keys are checked only while the button is interactable, so a disabled button ignores its
      // number key just like a click.
      if (selectable.IsInteractable())
      {
        KeyCode alphakey = numericKeys[answerNumber - 1];
        KeyCode numberPadKey = numpadKeys[answerNumber - 1];

        if (GInput.GetKeyDown(alphakey) || GInput.GetKeyDown(numberPadKey))
        {
          // A key press takes the same path as a mouse press on the button.
          Answered();
        }
      }
    }

    // When the button is pressed, send an event through the game stages to all three of the different behaviours
    public void Answered()
    {
      // Create new event
      BaseEvent answerItemClicked = new BaseEvent();

      // What object was clicked
      answerItemClicked.sender = gameObject;

      // Sending the clicked object to the behaviour
      GameModule.FindModule<BaseTrialGame>().itemBehaviour.ItemClicked(answerItemClicked);
    }
  }
}
