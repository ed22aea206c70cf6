/*
 * Animates an instructor head whose jaw opens in proportion to the current sound amplitude. The
 * player can skip the sound being played by pressing the head or the Space key. Awake wires the
 * amplitude and button events and stores the jaw's rest rotation. Start hides the head unless the
 * instructor is Pelican, then finds the trial game whose sound engine should receive skips.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.game;
using QuateVia.ingame;

namespace QuateVia.sound
{
    [RequireComponent(typeof(AmplitudeMonitor))]
    [RequireComponent(typeof(Button), typeof(Collider2D))]
    public class PelicanHead : MonoBehaviour
    {
        public float amplitudePeakClamp = 100;
        public float peakScale = 2.0f;
        public float maxJawRotation = 15;
        private Quaternion initialRotation;
        private AmplitudeMonitor monitor;
        private Button button;
        public RectTransform jaw;
        private BaseTrialGame baseTrialGame;

        void Start()
        {
            if (GameSettings.uiSettings.instructorType != InstructorType.Pelican)
            {
                gameObject.SetActive(false);
            }

            baseTrialGame = GameModule.FindModule<BaseTrialGame>();
        }

        void Awake()
        {
            button = GetComponent<Button>();
            monitor = GetComponent<AmplitudeMonitor>();
            monitor.AmplitudeChangedListener += HandleAmplitudeChanged;

            // Awake runs before Start, so jaw must be assigned before the object wakes. Every
            // later rotation is built from this rest pose, so angles never add up over time.
            initialRotation = jaw.localRotation;
            gameObject.AddEventListener<UGUIButtonPressedEvent>(HandleButtonClicked);
        }

        void HandleAmplitudeChanged(float previous, float current)
        {
            if (enabled)
            {
                // Example: with a clamp of 100 and an amplitude of 50, percentage is 0.5 and the
                // jaw turns 7.5 degrees on z. Amplitudes above 100 stop at the full 15 degrees.
                var percentage = Mathf.Clamp(current / amplitudePeakClamp, 0.0f, 1.0f);
                var euler = initialRotation.eulerAngles;
                jaw.localRotation = Quaternion.Euler(euler.x, euler.y, euler.z + maxJawRotation * percentage);
            }
        }

        void HandleButtonClicked(UGUIButtonPressedEvent e)
        {
            SkipCurrentSound();
        }

        public void SkipCurrentSound()
        {
            // Inside a trial game, the trial's own sound engine is skipped; otherwise the global
            // SoundEngine is.
            if (baseTrialGame != null)
            {
                baseTrialGame.trialSoundEngine.SkipCurrent();
            }
            else
            {
                SoundEngine.Instance.SkipCurrent();
            }
        }

        void Update()
        {
            // Space only skips while the button is interactable, the same times a press on the
            // head could.
            if (button != null && button.IsInteractable())
            {
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    SkipCurrentSound();
                }
            }
        }

    }
}
