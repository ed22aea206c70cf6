/*
 * Fills in one path button on the path screen: a locked path hides its details, an open one shows
 * its description, progress, star totals, a perfect-score glow and a passed mark. SetStream
 * reports through its out parameter whether the path is passed, which
 * StarsLevelSelector.InitStreamView uses to decide where locking starts. Clicking the button plays
 * a sound and asks the active StarsLevelSelector to show the path's levels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;

namespace QuateVia.levelselector.stars
{ 
    public class StarsStreamButton : MonoBehaviour
    {
        public TextMeshProUGUI streamName;
        public TextMeshProUGUI streamDescription;

        public GameObject starsPanel;
        public TextMeshProUGUI starCount;
        public Slider progressBar;

        public GameObject lockImage;
        public Button button;
        public Image image;
        public StreamStatsButton streamStatsButton;

        public GameObject perfectGlow;
        public GameObject passedMark;

        [Header("Stars")]
        public Image star;
        public Color allStarsColor;
        public Color greydStarColor;
        public GameObject starGlow;

        /// <summary>
        /// Kept from SetStream so SelectStream knows which path to open.
        /// </summary>
        GameLevelStream stream;

        /// <summary>
        /// A locked button always reports the path as not passed.
        /// </summary>
        public void SetStream(GameLevelStream stream, bool locked, PulseAnimationSynched pulse, out bool streamPassed)
        {
            this.stream = stream;
            streamName.text = stream.streamName;
            if (locked)
            {
                lockImage.gameObject.SetActive(true);
                button.interactable = false;

                streamDescription.gameObject.SetActive(false);
                progressBar.gameObject.SetActive(false);
                starsPanel.gameObject.SetActive(false);

                streamPassed = false;
                streamStatsButton.gameObject.SetActive(false);
                perfectGlow.SetActive(false);
                passedMark.SetActive(false);
            }
            else
            {
                lockImage.gameObject.SetActive(false);
                button.interactable = true;

                // A null description hides the text; an empty one is still shown.
                if(stream.description != null)
                {
                    streamDescription.text = stream.description;
                    streamDescription.gameObject.SetActive(true);
                }
                else
                {
                    streamDescription.gameObject.SetActive(false);
                }

                PlayedLevels results = PlayerHandler.CurrentPlayer.playedLevels;

                int nextLevel = results.NextLevelIndex(stream);
                
                // Passed first means the next level index equals the level count; progress is that
                // index over the count, e.g. 3 of 8 gives 0.375.
                streamPassed = (nextLevel == stream.streamLevels.Count);
                float progress = nextLevel / (float)(stream.streamLevels.Count);
                progressBar.value = progress;
                progressBar.gameObject.SetActive(true);
                // The star requirement a level must reach for the path to stay passed.
                int stars = GameSettings.levelSelection.streamAdvanceRequirement;
                starsPanel.gameObject.SetActive(true);

                int starCount = 0;
                int maxStarCount = 0;
                // Every level counts toward the totals here, inactive ones included.
                for (int sl = 0; sl < stream.streamLevels.Count; ++sl)
                {
                    GameLevel level = stream.streamLevels[sl];
                    LevelStars levelStars = results.GetLevelStars(level);
                    starCount += levelStars.stars;
                    maxStarCount += levelStars.maxStars;
                    // Same rule as the next-path check in StarsLevelSelector: a non-assessment
                    // level with more than one possible star and fewer than the requirement takes
                    // the passed mark away.
                    if (streamPassed && level.analysisSettings.levelIntention != LevelIntention.ASSESSMENT_LEVEL)
                    {
                        if(levelStars.maxStars > 1 && levelStars.stars < stars)
                        {
                            streamPassed = false;
                        }
                    }
                }

                // The glow needs all stars and a pulse; its star glow joins the shared pulse,
                // which InitStreamView clears before each rebuild.
                if(starCount >= maxStarCount && pulse != null)
                {
                    perfectGlow.SetActive(true);
                    starGlow.SetActive(true);
                    pulse.AddTarget(starGlow.transform);
                }
                else
                {
                    perfectGlow.SetActive(false);
                    starGlow.SetActive(false);
                }

                passedMark.SetActive(streamPassed);

                // While stars are missing, the icon is greyed and the earned count is wrapped in a
                // TextMeshPro colour tag.
                if(starCount < maxStarCount)
                {
                    star.color = greydStarColor;
                    this.starCount.text = string.Format("<color=#A8A8A8>{0}</color> / {1}", starCount, maxStarCount);
                }
                else
                {
                    star.color = allStarsColor;
                    this.starCount.text = string.Format("{0} / {1}", starCount, maxStarCount);
                }
                
                streamStatsButton.gameObject.SetActive(true);
                streamStatsButton.stream = stream;

            }
        }

        /// <summary>
        /// Opens the path's levels on the selector module found by GameModule.FindModule, passing
        /// stream.DeepCopy() rather than the stored path.
        /// </summary>
        public void SelectStream()
        {
            SoundEngine.Instance.PlayClickEffect();
            GameModule.FindModule<StarsLevelSelector>().ShowStreamLevels(stream.DeepCopy());
        }
    }
}
