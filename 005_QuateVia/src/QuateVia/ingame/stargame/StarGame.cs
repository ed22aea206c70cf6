/*
 * Runs the star trial game on top of BaseTrialGame. Awake loads the player's saved pattern id and
 * progress into the scene's StarPattern, and EndLevel writes them back. Each trial end calls
 * ShootNextStar; on a qualifying answer it sets levelAnimPlaying, sends the avatar to the
 * telescope and shoots a star. The pattern's animation-finished event clears levelAnimPlaying, and
 * the ending routine waits for both that flag and the pattern before the avatar turns and dances.
 * Awake also schedules a single satellite pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using QuateVia;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.stargame;
using QuateVia.levels;

using QuateVia.player;

using Prime31.GoKitLite;

namespace QuateVia.ingame.stargame
{
    public class StarGame : BaseTrialGame
    {
        [Header("StarGame")]
        /// <summary>
        /// The sputnik.
        /// </summary>
        public Sputnik sputnik;

        /// <summary>
        /// The avatar eyes.
        /// </summary>
        public EyeFollower avatarEyes;

        /// <summary>
        /// The avatar instance.
        /// </summary>
        public StarGameAvatar avatar;

        /// <summary>
        /// The star pattern of this game
        /// </summary>
        private StarPattern starPattern;

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level;

            // StarGameWords takes its level from GameLevels; any other id builds a 10-trial
            // StarGame level with the default sound folder.
            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.StarGameWords:
                    level = GameLevels.Instance.GetLevel("Words:StarGame", true);
                    break;
                case GameID.StarGame:
                default:
                    level = new GameLevel("StarGame");
                    level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
                    level.settings.adaptationSettings.trialCount = 10;
                    break;
            }

            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Awake()
        {
            base.Awake();

            // set up the star pattern sequance for this game
            var starPatternObject = GameObject.Find("StarPattern");
            // A scene object named StarPattern is required; if Find returns null, this line
            // throws.
            starPattern = starPatternObject.GetComponent<StarPattern>();
            starPattern.AnimationFinishedObservers += HandleAnimationFinished;
            // A new player gets an empty pattern id and a progress of 0.
            starPattern.PatternId = PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.starGamePatterId, "");
            starPattern.Progress = PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.starGameProgress, 0);
                        
            // make sputnik fly over after a while
            var delay = RandRange.RandFloat(5.0f, 15.0f);
            sputnik.gameObject.SetActive(true);
            // Invoke calls StartFlyingOnce by name 5 to 15 seconds later, giving one pass, not a
            // loop.
            sputnik.Invoke("StartFlyingOnce", delay);
        }

        protected override void Start()
        {
            base.Start();
            // The handler is attached in Start, after base.Start, so every trial end reaches
            // ShootNextStar.
            trialBehaviour.trialEvents.TrialEndingEvent += ShootNextStar;
            PlayLevelInstructionsAndStartTrial(1f);
        }

        private void HandleAnimationFinished()
        {
            levelAnimPlaying = false;
        }

        protected internal override void EndLevel(float waitTime = 0)
        {
            // Saving before base.EndLevel keeps the star picture's progress between sessions.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.starGameProgress, starPattern.Progress, DataChangeImportance.Normal);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.starGamePatterId, starPattern.PatternId, DataChangeImportance.Normal);
            base.EndLevel(waitTime);
        }

        /// <summary>
        /// Plays the ending animation.
        /// </summary>
        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            var wait = new WaitForSeconds(0.1f);
            // Polls every 0.1 seconds, so the dance never starts while a star is still flying or
            // the level animation is still running.
            while (starPattern.IsAnimating || levelAnimPlaying)
            {
                yield return wait;
            }
            
            var rotation = new Vector3(371f, 204f, 3.76f);
            GoKitLite.instance
                 .localRotationTo(avatar.transform, 1f, rotation, false)
                 .setEaseFunction(GoKitLiteEasing.Quartic.EaseInOut);

            avatar.avatarAnimator.SetLayerWeight(1, 0.5f);
            PlayVictorySequence(true, avatar.avatarAnimator, "Dance", true);

            // The routine itself ends 3 seconds after the dance starts.
            yield return new WaitForSeconds(3f);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var items = activeTrial.Items;
            SetTrialInstruction();
            // The as cast needs a PositioningItemFactory; any other factory gives null and the
            // call throws. Each generated item is then lifted by 0.1 units.
            var objects = (trialItemFactory as PositioningItemFactory).GenerateLineTrial(activeTrial, 0, itemBehaviour.ItemClicked, false);

            foreach (var trialObject in objects)
            {
                trialObject.transform.Translate(0, 0.1f, 0f);
            }

            PlayTrialInstruction(0f, null, false);
            return items;
        }
        
        /// <summary>
        /// Shoots the next star. Invoked when a trial ends; shoots on a successful answer.
        /// </summary>
        internal void ShootNextStar()
        {
            // A star is shot after a first-try correct answer, or after every trial when the
            // feedback has no correct-trial feedback.
            if (trialResult == TrialResult.CorrectOnFirst ||
                 !trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                levelAnimPlaying = true;
                avatar.LookThroughTelescope();
                starPattern.ShootNextStar();
            }     
        }


        protected override void Update()
        {
            base.Update();
        }

        private IEnumerator CheatStarPattern()
        {
            // Shoots a star every 0.5 seconds until the pattern is complete.
            while (starPattern.IsComplete == false)
            {
                yield return new WaitForSeconds(0.5f);
                starPattern.ShootNextStar();
            }
        }

    }

}
