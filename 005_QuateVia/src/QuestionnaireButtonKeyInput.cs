/*
 * Lets the listed keys press this button as a click would, but only in the questionnaire game
 * variants; in any other game Awake turns the component off so Update never runs. When an
 * EventDispatcher is present, a key press counts only while it reports the button clickable.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

public class QuestionnaireButtonKeyInput : MonoBehaviour
{
    private EventDispatcher eventDispatcher;
    private Button button;
    public KeyCode[] keys;

    private void Awake()
    {
        GameID gameID = LaunchConfig.Instance.gameID;
        if (gameID == GameID.Questionnaire || gameID == GameID.QuestionnaireResearch || gameID == GameID.QuestionnaireClassroom)
        {
            enabled = true;
            return;
        }
        enabled = false;
    }

    private void Start()
    {
        button = GetComponent<Button>();
        eventDispatcher = GetComponent<EventDispatcher>();
    }

    private void Update()
    {
        for (int i = 0; i < keys.Length; i++)
        {
            if (Input.GetKeyDown(keys[i]))
            {
                if (eventDispatcher == null || eventDispatcher.IsClickable())
                {
                    button.onClick.Invoke();
                }
            }
        }
    }
}
