/*
 * Runs a recording activity in which the player speaks into the microphone and each take is
 * written to an .ogg file under the app's persistent data folder. The file is named from the
 * player's research code, the level, the trial count and the time. StartPressed, StopPressed and
 * DonePressed are the button handlers, and the first two drive a shared MicrophoneHandler. Update
 * polls the handler every frame to show elapsed time and a volume meter. FixedUpdate keeps feeding
 * captured audio to the compressor and keeps Done disabled until compression reports full
 * progress, after which DonePressed ends the trial as successful.
 */
using System;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;

namespace QuateVia.ingame
{
    public class MicrophoneRecorderGame : BaseTrialGame
    {
        public TextMeshProUGUI instructionsText;
        public TextMeshProUGUI compressionText;
        public TextMeshProUGUI lengthText;
        public CanvasGroup microphoneButtons;
        public Dropdown microphoneDevices;
        public GameObject microphoneWarning;
        public GameObject startButton;
        public GameObject stopButton;
        public Button doneButton;
        public Image volumeImage;

        /// <summary>
        /// Set once a StartPressed call has actually begun recording; Done stays disabled until it
        /// is true, so a trial can't end without a take.
        /// </summary>
        private bool recordedSomething;
        /// <summary>
        /// Seconds spent recording since Start, summed over every take and shown rounded down to
        /// whole seconds.
        /// </summary>
        private float recordedTime = 0;
        /// <summary>
        /// Current smoothed scale of the volume meter, kept between minVolumeSize and 1.
        /// </summary>
        private float volumeSize;
        /// <summary>
        /// Stays false, with the meter grey, until the input once goes above 0.05; after that the
        /// meter is coloured by level.
        /// </summary>
        private bool recordingVolumeOK;
        private static readonly float minVolumeSize = 0.5f;
        /// <summary>
        /// Counts the trials generated since Start, so each trial's files carry a distinct number;
        /// the first trial is 1.
        /// </summary>
        private int micTrialNumber = 0;

        public override bool CanAutoPause { get { return false; } }

        /// <summary>
        /// Builds a level in code, with the default sound folder and two instruction text lines,
        /// instead of loading one.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            var level = new GameLevel("MicrophoneRecorderGame")
            {
                settings =
                {
                    trialSettings =
                    {
                        soundFolder = GameSettings.defaultSoundFolder
                    }
                }
            };

            level.contentRawData.Add("text=\"Tässä on ohjeita joita pitää noudattaa hirmu tarkasti. Lukekaapa nyt.\"");
            level.contentRawData.Add("text=\"ohje2\"");

            return level;
        }

        protected override void Start()
        {
            base.Start();

            micTrialNumber = 0;

            volumeSize = minVolumeSize;
            recordingVolumeOK = false;
            // Record buttons stay locked until GenerateTrial sets up a trial, and Done waits for a
            // finished recording.
            microphoneButtons.interactable = false;
            stopButton.SetActive(false);
            doneButton.interactable = false;
            recordedSomething = false;
            recordedTime = 0f;

            // Any ongoing recording is stopped when the level ends.
            LevelEndedEvent += () => { StopPressed(); };

            if (backgroundScenes == BackgroundScenes.Template)
            {
                // Done outside trial start to make a better looking scene transition
                UseTemplateBackground();
                // Only the template background path starts the level instructions and the trial
                // from here.
                PlayLevelInstructionsAndStartTrial(0.2f);
            }
        }

        private IEnumerator CheckMicrophoneExists()
        {
            yield break;
        }

        public void DeviceChanged(int value)
        {
        }

        protected internal override System.Collections.Generic.List<TrialItem> GenerateTrial()
        {
            var items = activeTrial.Items;
            // If a trial holds several instruction items, the last one's text is the one shown.
            foreach (var item in items)
            {
                if (item.itemType == ItemType.INSTRUCTION)
                {
                    instructionsText.text = item.RichText;
                }
            }

            micTrialNumber++;

            SetTrialInstruction();
            PlayTrialInstruction();

            lengthText.gameObject.SetActive(false);

            // The record buttons are unlocked only once the trial's instruction is in place.
            microphoneButtons.interactable = true;

            return items;
        }

        private void ItemClicked(UITrialObject trialObject)
        {
            var mouseEvent = new BaseEvent();
            mouseEvent.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(mouseEvent);
        }

        public void StartPressed()
        {
            string timestamp = System.DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss");
            // For research code AB1, level "Level 2" and the third trial this gives "AB1_Level
            // 2_3_<timestamp>.ogg" before cleanup.
            string filename = PlayerHandler.CurrentPlayer.ResearchCode + "_" + currentLevel.LevelName + "_" + micTrialNumber + "_" + timestamp  + ".ogg";
            
            // Splitting on every invalid file-name character and joining the pieces deletes those
            // characters; which characters count as invalid depends on the platform.
            filename = string.Concat(filename.Split(Path.GetInvalidFileNameChars()));
            // "AB1_Level 2_3_..." becomes "AB1_Level-2_3_...".
            filename = filename.Replace(' ', '-');

            FileInfo wavPath = new FileInfo(Path.Combine(Application.persistentDataPath + "/record", filename));
            Debug.Log("Recording to " + wavPath.FullName);
            // The file is added to the level log before recording is attempted.
            GameLogger.instance.AddExtraFileToLevelLog(wavPath);
            // The buttons swap only when the handler reports that recording started; otherwise
            // Start stays visible.
            if (MicrophoneHandler.StartRecording(wavPath))
            {
                recordedSomething = true;
                startButton.SetActive(false);
                stopButton.SetActive(true);
            }
        }

        public void StopPressed()
        {
            startButton.SetActive(true);
            stopButton.SetActive(false);
            MicrophoneHandler.Stop();
        }

        public void DonePressed()
        {
            StopPressed();
            microphoneButtons.interactable = false;
            UpdateTrialResult(true);
            trialBehaviour.EndTrial();
        }

        public void FixedUpdate()
        {
            // Each physics step hands captured samples to the compressor, so encoding keeps pace
            // with recording.
            MicrophoneHandler.FeedDataFromMicrophoneToCompressor(false);

            var progress = MicrophoneHandler.GetProgress();
            if (progress < 1.0f)
            {
                doneButton.interactable = false;
                // The progress text is shown only while the Start button is visible, that is,
                // while not recording.
                compressionText.gameObject.SetActive(startButton.activeSelf);
                // The escaped percent sign in the format is literal and does not scale the value,
                // so the fraction is multiplied by hand: 0.4567 shows as 45.67%.
                compressionText.text = "Pakataan... " + (progress * 100).ToString("0.00\\%");
            }
            else
            {
                // Done becomes available only when compression has caught up and something was
                // recorded.
                doneButton.interactable = recordedSomething;
                compressionText.gameObject.SetActive(false);
            }
        }

        protected override void Update()
        {
            base.Update();

            if (MicrophoneHandler.IsRecording())
            {
                recordedTime += Time.deltaTime;
                lengthText.gameObject.SetActive(true);
                lengthText.text = ((int) recordedTime).ToString() + "s";
                volumeImage.gameObject.SetActive(true);
                // The meter aims at 0.5 plus half the peak volume, capped at 1, so a peak of 0.4
                // gives a target of 0.7; a Lerp factor of Time.deltaTime * 10 closes about a sixth
                // of the gap per frame at 60 fps, smoothing out jumps.
                volumeSize = Mathf.Lerp(volumeSize, Mathf.Min(1, MicrophoneHandler.maxVolume * 0.5f + minVolumeSize), Time.deltaTime * 10);
                volumeImage.gameObject.transform.localScale = new Vector3(volumeSize, volumeSize, volumeSize);

                if (recordingVolumeOK)
                {
                    // Peaks above 0.9 turn the meter red; below that its colour runs from green at
                    // silence towards yellow near full scale.
                    if (MicrophoneHandler.maxVolume > 0.9f)
                    {
                        volumeImage.color = Color.red;
                    }
                    else
                    {
                        volumeImage.color = Color.Lerp(Color.green, Color.yellow, MicrophoneHandler.maxVolume);
                    }
                }
                else
                {
                    volumeImage.color = Color.grey;
                    if (MicrophoneHandler.maxVolume > 0.05f)
                    {
                        recordingVolumeOK = true;
                    }
                }

            }
            else
            {
                // The meter is hidden whenever no recording is running.
                volumeImage.gameObject.SetActive(false);
            }
            
        }

    }
}
