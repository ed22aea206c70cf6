/*
 * Ends a stalled trial by timeout or by a skip button. Init sets the timeout and the button delay
 * in seconds; a value of zero or less turns that feature off, and Init must run before Start,
 * which reads the button delay. Start disables the component, prepares a hidden button and
 * subscribes to the trial's active and ending events, so Update only runs between TrialStarted and
 * TrialEnded. Time accumulates only while the trial has no result. After the button delay the
 * button appears with a spoken instruction, and after the timeout, or on a click, SkipTrial marks
 * the trial skipped, disables its items and ends it.
 */
using QuateVia.ingame;
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BaseTrialBehaviour))]
public class TrialSkipBehaviour : MonoBehaviour
{
    public const string SKIP_BUTTON_RES_NAME = "SkipButton uGUI";
    private float trialTimeOut;
    private float skipButtonTime;
    
    private float trialTimer;
    private GameObject skipButton;
    private BaseTrialBehaviour trialBehaviour;
    
    protected BaseTrialGame baseModule;
    
    public void Init(float trialTimeOut, float skipButtonTime)
    {
        this.trialTimeOut = trialTimeOut;
        this.skipButtonTime = skipButtonTime;
    }

    private void Start()
    {
        enabled = false;
        // The game module is expected on this same GameObject, next to the required
        // BaseTrialBehaviour.
        baseModule = GetComponent<BaseTrialGame>();
        trialBehaviour = GetComponent<BaseTrialBehaviour>();
        if (skipButtonTime > 0) {
            skipButton = Instantiate(Resources.Load<GameObject>(SKIP_BUTTON_RES_NAME));
            skipButton.GetComponent<Button>().onClick.AddListener(
                delegate () { 
                    // The button hides itself before skipping, so it cannot be pressed twice for
                    // one trial.
                    skipButton.SetActive(false);
                    SkipTrial(); 
                });
            skipButton.SetActive(false);
        }
        trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
        trialBehaviour.trialEvents.TrialEndingEvent += TrialEnded;
    }

    public void TrialStarted()
    {
        ResetBehaviour();
        enabled = true;
    }

    public void TrialEnded()
    {
        enabled = false;
        if (skipButton != null)
        {
            skipButton.SetActive(false);
        }
    }

    public virtual void SkipTrial()
    {
        // Only a live, active trial is skipped; calls after the trial has ended return here.
        if (baseModule.activeTrial == null || 
            baseModule.trialBehaviour.trialState != BaseTrialBehaviour.TrialState.Active)
        {
            return;
        }
        Debug.Log ("Skipping trial...");

        baseModule.trialBehaviour.SetTrialItemsClickable(false);

        if (baseModule.trialBehaviour.feedback.repeatSoundAfterWrong)
        {
            baseModule.PlayTrialInstruction();
        }

		// Once a result is set, Update stops counting, so the timeout cannot trigger a second
		// skip.
		baseModule.trialResult = TrialResult.Skipped;

        // Disable trial items
        for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
        {
            var trialObject = baseModule.trialItemFactory.activeTrialObjects[i];
            var trialItem = trialObject.gameObject;

            if (trialItem.activeSelf)
            {
                // Non-target items are always disabled. Targets are disabled when there is no
                // wrong-answer feedback; otherwise they are reset after one second unless the
                // feedback is ForceCorrect, in which case they are left as they are. Inactive
                // items are skipped.
                if (trialObject.Item.isTarget)
                {
                    if (!baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
                    {
                        baseModule.itemBehaviour.DisableTrialItem(trialObject);
                    }
                    else if (baseModule.trialBehaviour.feedback.wrong !=
                             TrialWrongFeedback.ForceCorrect)
                    {
                        baseModule.ResetTrialItemAfterDelay(trialItem, 1.0f);
                    }
                }
                else
                {
                    baseModule.itemBehaviour.DisableTrialItem(trialObject);
                }
            }
        }

        //Go to next stage
        trialBehaviour.EndTrial();
    }
    
    private void ResetBehaviour()
    {
        trialTimer = 0;
        if (skipButton != null)
        {
            skipButton.SetActive(false);
        }
    }

    private void Update()
    {
        if (baseModule.activeTrial != null && baseModule.trialResult == TrialResult.NoResult)
        {
            trialTimer += Time.deltaTime;

            // With trialTimeOut 20 the trial is skipped on the first frame after 20 seconds.
            if (trialTimeOut > 0 && trialTimer > trialTimeOut)
            {
                SkipTrial();
            }
            
            // Checking activeSelf shows the button and queues its instruction only once; with
            // skipButtonTime 8 and trialTimeOut 20, the button appears after 8 seconds and the
            // trial is skipped at 20.
            if (skipButtonTime > 0 && skipButton != null && trialTimer > skipButtonTime && !skipButton.activeSelf)
            {
                skipButton.SetActive(true);
                var clip = QuateVia.game.SoundInstructor.CreateInstructionClip(
                                                                 QuateVia.game.InstructionSound.skipWithArrow);

                // The instruction clip can be missing, in which case the button appears without
                // sound.
                if (clip != null)
                {
                    baseModule.trialSoundEngine.QueueSound(clip);
                }
            }
        }
    }

}
