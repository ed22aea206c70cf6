/*
 * Shows level instructions as optional text and an optional list of voice clips, and plays the
 * clips again when asked. ShowInstructions sets up the text area, the speaker icon and the sound
 * engine, then keeps the menu invisible. LateUpdate reveals it two frames later and starts
 * playback on its own. When playback finishes, the play button starts pulsing again. Hiding the
 * menu stops the sound and calls finishedListener. Every frame, LateUpdate also keeps the text
 * arrow at the same height as the starling.
 */
using QuateVia.sound;
using QuateVia.ui.menus;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    /// <summary>
    /// Shows and plays the level instructions menu
    /// </summary>
    public class LevelInstructions : BaseMenu
    {
        /// <summary>
        /// Hashed once and shared, so the animator bool is set by ID instead of by string on every
        /// call.
        /// </summary>
        internal static readonly int SoundPlayingID = Animator.StringToHash("SoundPlaying");

        [SerializeField] GameObject textArea;
        [SerializeField] RectTransform textArrow;
        [SerializeField] Transform starlingTransform;
        [SerializeField] Vector3 textArrowOffset;
        [SerializeField] TextMeshProUGUI tmpObj;

        [SerializeField] GameObject replayButton;
        [SerializeField] GameObject smallSpeakerIcon;

        [SerializeField] Button playButton;


        /// <summary>
        /// Main animator of the speaker icon.
        /// </summary>
        Animator speakerAnimator;

        /// <summary>
        /// Sound engine used to play level instruction sounds.
        /// </summary>
        BaseSoundEngine soundEngine;

        /// <summary>
        /// Sound list for playing
        /// </summary>
        IList<AudioClip> instructionSounds;

        /// <summary>
        /// Listener waiting for sound playback to be completed
        /// </summary>
        SoundListener playedListener;

        CanvasGroup canvasGroup;

        /// <summary>
        /// makeVisible and shownOnFrame together delay the reveal until LateUpdate has seen two
        /// later frames.
        /// </summary>
        int shownOnFrame;
        bool makeVisible;

        PulseAnimation playButtonPulse;

        /// <summary>
        /// Initialize references
        /// </summary>
        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            playButtonPulse = playButton.GetComponent<PulseAnimation>();
        }

        /// <summary>
        /// Show the instructions, either text or sound instructions.
        /// </summary>
        /// <param name="text">the text to show, if any</param>
        /// <param name="instructions">sound instructions to play, if any</param>
        public void ShowInstructions(string text, IList<AudioClip> instructions)
        {
            // Example: a call on frame 100 leaves the menu transparent until frame 102, the first
            // frame where frameCount is greater than 101.
            makeVisible = true;
            shownOnFrame = Time.frameCount;
            canvasGroup.alpha = 0;
            starlingTransform.gameObject.SetActive(false);

            if (gameModule == null)
            {
                // The module is looked up lazily. If none is found, the global SoundEngine is used
                // for playback further down.
                gameModule = GameModule.FindModule<BaseTrialGame>();
            }

            if (text != null)
            {
                textArea.SetActive(true);
                tmpObj.text = text;
                // The LayoutElement is turned off when text is shown and turned on when only sound
                // is used.
                GetComponent<LayoutElement>().enabled = false;
            }
            else
            {
                textArea.SetActive(false);
                GetComponent<LayoutElement>().enabled = true;
            }
            if (instructions != null && instructions.Count > 0)
            {
                // Initialize sound playback.
                playedListener = new SoundListener(sound =>
                {
                    playButtonPulse.enabled = true;
                    Stop();
                });
                instructionSounds = instructions;
                if (gameModule != null)
                {
                    soundEngine = gameModule.trialSoundEngine;
                }
                else
                {
                    soundEngine = SoundEngine.Instance;
                }
                replayButton.SetActive(true);
                smallSpeakerIcon.SetActive(true);
                speakerAnimator = smallSpeakerIcon.GetComponent<Animator>();
                // The pulse stays off while the instructions play, and the listener turns it back
                // on.
                playButtonPulse.enabled = false;
            }
            else
            {
                // Disable sound playback of instructions. No instructions for this level, just show the UI and enable play button.
                soundEngine = null;
                // Clearing these fields makes Stop and Replay do nothing and keeps LateUpdate from
                // starting playback.
                speakerAnimator = null;
                instructionSounds = null;
                replayButton.SetActive(false);
                smallSpeakerIcon.SetActive(false);
                playButtonPulse.enabled = true;
            }
        }

        void Stop()
        {
            if (soundEngine != null)
            {
                soundEngine.StopAllSounds();
            }
            if (speakerAnimator != null)
            {
                speakerAnimator.SetBool(SoundPlayingID, false);
            }
        }

        public void Replay()
        {
            // Stopping first means a replay never overlaps a playback that is still running. The
            // pulse is turned off until the listener fires.
            Stop();
            playButtonPulse.enabled = false;
            // Load and start queueing sounds. The queue may include multiple voice recordings.
            if (soundEngine != null)
            {
                soundEngine.QueueSounds(instructionSounds, playedListener);
            }
            if (speakerAnimator != null)
            {
                speakerAnimator.SetBool(SoundPlayingID, true);
            }
        }

        /// <summary>
        /// Stop instructions but don't reset them fully, in case we're resuming this same level that uses the same resources.
        /// </summary>
        internal override void OnHideMenu()
        {
            // While the game is exiting, nothing is stopped and finishedListener is not called.
            if (Game.Exited) return;

            Stop();
            // finishedListener may be unset, hence the null-conditional call.
            finishedListener?.Invoke();
        }

        public DefaultDelegate finishedListener;
        BaseTrialGame gameModule;

        void LateUpdate()
        {
            if (makeVisible && Time.frameCount > shownOnFrame + 1)
            {
                canvasGroup.alpha = 1;
                makeVisible = false;
                starlingTransform.gameObject.SetActive(true);
                if (instructionSounds != null)
                {
                    Replay();
                }
            }
            // The arrow keeps its own x position, but its y follows the starling, plus
            // textArrowOffset.
            if (textArrow.gameObject.activeSelf)
            {
                Vector3 pos = textArrow.position;
                textArrow.position = new Vector3(pos.x, starlingTransform.position.y) + textArrowOffset;
            }
        }
    }
}
