/*
 * Shows the simpler end-of-level screen: stars, a passed or failed message, a coin counter, the
 * score percentage and an optional fail reason. ShowSummaryRoutine fills these in from the result
 * stats and the player's played-level data and starts the coin count, which Update advances over
 * coinCountTime. The routine then waits for the generic feedback sound and a minimum display time
 * before destroying the panel.
 */
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using System.Collections;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.levelsummary
{
    public class LevelSummary : LevelSummaryBase
    {
        [SerializeField] private TMP_Text coinsText;
        [SerializeField] private TMP_Text passedText;
        [SerializeField] private StarsAnim starsAnim;
        [SerializeField] private GameObject coinsHolder;
        [SerializeField] private GameObject starsHolder;
        [SerializeField] private TMP_Text percentageText;
        [SerializeField] private TMP_Text failReason;
        [SerializeField] private Gradient percentageGradient;
        [SerializeField] private ShaderVariantCollection shaders;

        private bool showPassedText = true;

        private int maxCoins;
        private bool animating;
        private float timer;
        private float coinCountTime;

        /// <summary>
        /// For the listed game IDs the passed text stays hidden. The two ranges rely on the
        /// declared order of the GameID values.
        /// </summary>
        private void Awake() {
            if (LaunchConfig.Instance.gameID == GameID.Default
                || LaunchConfig.Instance.gameID == GameID.DefaultWord
                || (LaunchConfig.Instance.gameID >= GameID.PowerMusic && LaunchConfig.Instance.gameID <= GameID.PowerExpansion)
                || (LaunchConfig.Instance.gameID >= GameID.FeedbackWord && LaunchConfig.Instance.gameID <= GameID.FeedbackPseudoword)) {
                // Don't show "Passed" text
                showPassedText = false;
            }
        }
        private void Start() {
            PreloadShaders();
        }

        public override IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats) {
            ProtoPlayedLevelResult playedLevel = new ProtoPlayedLevelResult((short)resultStats.answersCorrect, (short)resultStats.answersWrong, -1);
            LevelStars levelStars;
            // Without a player or level, a passed level gets a random 1 to 3 stars out of 3, since
            // Random.Range with ints excludes the maximum.
            if (PlayerHandler.CurrentPlayer != null && currentLevel != null) {
                levelStars = PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(currentLevel, resultStats.levelPassed, playedLevel);
            } else {
                // No current player or level
                levelStars = new LevelStars {
                    maxStars = 3,
                    stars = (resultStats.levelPassed) ? Random.Range(1, 4) : 0
                };
            }
            int stars = levelStars.stars;
            int maxStars = levelStars.maxStars;

            if (!GameSettings.rewardSettings.hideLevelSummaryPercent) {
                starsHolder.SetActive(true);
                StartCoroutine(starsAnim.GiveStars(stars, maxStars));
            }

            if (showPassedText) {
                // Any star counts as passed. With no stars, level_failed is used only for a failed
                // level whose intention is Red; otherwise level_playedBadly is shown.
                if (stars > 0) {
                    passedText.text = Language.Get("level_passed");
                } else {
                    if (!resultStats.levelPassed && currentLevel != null && currentLevel.analysisSettings.levelIntention == LevelIntention.Red) {
                        passedText.text = Language.Get("level_failed");
                    } else {
                        passedText.text = Language.Get("level_playedBadly");
                    }
                }
                passedText.gameObject.SetActive(true);
                passedText.GetComponent<Animation>().Play();
            } else {
                passedText.gameObject.SetActive(false);
            }

            coinsText.text = "0";
            maxCoins = resultStats.rewardCoins;
            // The count-up takes 0.05 seconds per coin, capped at 1.5. For example, 10 coins take
            // 0.5 seconds and 40 take 1.5. With no coins nothing animates and the counter stays at
            // 0.
            if (maxCoins > 0) {
                animating = true;
                coinCountTime = Mathf.Min(1.5f, maxCoins * 0.05f);
            }
            coinsHolder.SetActive(true);
            coinsHolder.GetComponentInChildren<Animation>().Play();

            // The generic feedback is given a delay equal to the coin count time plus a quarter
            // second.
            PlayGenericFeedback(resultStats, stars, maxStars, coinCountTime + 0.25f);

            if (!GameSettings.rewardSettings.hideLevelSummaryPercent) {
                float correctPercentage = 0;
                // With no answers the percentage stays 0, which avoids dividing by zero.
                if (resultStats.answersCorrect + resultStats.answersWrong > 0) {
                    correctPercentage = 100f * resultStats.answersCorrect / (resultStats.answersCorrect + resultStats.answersWrong);
                }

                percentageText.text = string.Format("{0}%", Mathf.RoundToInt(correctPercentage));
                // The colour position is 0 at or below 50% and rises to 1 at 100%. For example,
                // 75% gives 0.5, and Lerp clamps lower values to 0.
                float curve = Mathf.Lerp(0, 1, (correctPercentage - 50) * 2 / 100f); // max in range 50-100%
                percentageText.color = percentageGradient.Evaluate(curve);
                percentageText.gameObject.SetActive(true); 
            }

            // The fail reason is shown only when details are not hidden and a reason is present.
            if (!GameSettings.rewardSettings.hideLevelSummaryDetails) { 
                if (!string.IsNullOrEmpty(resultStats.failReason)) {
                    failReason.gameObject.SetActive(true);
                    failReason.text = resultStats.failReason;
                } else {
                    failReason.gameObject.SetActive(false);
                }
            } else {
                failReason.gameObject.SetActive(false);
            }

            // Time spent while the feedback sound plays is subtracted from 4 seconds, and at least
            // 1.5 seconds more always pass afterwards. For example, a 3-second sound leaves 1, so
            // 1.5 seconds are waited; a 1-second sound leaves 3.
            float waitTime = 4f;
            while (feedbackSoundIsPlaying) {
                waitTime -= Time.unscaledDeltaTime;
                yield return null;
            }
            yield return new WaitForSeconds(Mathf.Max(1.5f, waitTime));
            Destroy(gameObject);
        }

        private void Update() {
            if (animating) {
                timer += Time.deltaTime;
                // The counter rises linearly from 0 to maxCoins over coinCountTime. Then the timer
                // resets and animating stops.
                int coins = Mathf.Min((int)(timer / coinCountTime * maxCoins), maxCoins);
                coinsText.SetText("{0}", coins);
                if (timer >= coinCountTime) {
                    timer = 0;
                    animating = false;
                }
            }
        }

        /// <summary>
        /// Warms up the assigned shader variants, skipping this when none are set or they are
        /// already warmed up.
        /// </summary>
        private void PreloadShaders() {
            if (shaders != null && !shaders.isWarmedUp) {
                shaders.WarmUp();
            }
        }
    }
}
