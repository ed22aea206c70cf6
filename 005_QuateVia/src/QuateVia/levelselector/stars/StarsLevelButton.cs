using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars {
	/// <summary>
	/// Level button for the stars selector. It starts its level through the selector and shows one
	/// or three stars. stars needs at least three entries, and each entry's first child is its glow
	/// object.
	/// </summary>
	public class StarsLevelButton : MonoBehaviour {
		public GameLevel level { get; set; }
		public Image levelIcon;
		public GameObject starsPanel;

		public Image[] stars;
		public GameObject lockIcon;
		public TextMeshProUGUI levelNumber;
		public TextMeshProUGUI timesPlayedText;
		public Button button;
		public GameObject tutorialArrow;

		public Color starBrightColor = Color.white;
		public Color starDimColor = Color.gray;
		public Analysis.LevelStars levelStars;

		public void StartLevel() {
			SoundEngine.Instance.PlayClickEffect();
			GameModule.FindModule<BaseLevelSelector>().StartLevel(level);
		}

		public void SetStarsVisible(Analysis.LevelStars levelStars) {
			// A single-star level shows only the middle star.
			if (levelStars.maxStars == 1) {
				stars[0].gameObject.SetActive(false);
				stars[1].gameObject.SetActive(true);
				stars[2].gameObject.SetActive(false);
			}
			else {
				stars[0].gameObject.SetActive(true);
				stars[1].gameObject.SetActive(true);
				stars[2].gameObject.SetActive(true);
			}
		}

		public void ShowStars(Analysis.LevelStars levelStars) {
			SetStarsVisible(levelStars);
			// Each star is bright when the earned count reaches its position. For example, 2 of 3
			// earned makes stars 0 and 1 bright and star 2 dim.
			if (levelStars.maxStars == 1) {
				stars[1].color = levelStars.stars >= 1 ? starBrightColor : starDimColor;
			}
			else {
				stars[0].color = levelStars.stars >= 1 ? starBrightColor : starDimColor;
				stars[1].color = levelStars.stars >= 2 ? starBrightColor : starDimColor;
				stars[2].color = levelStars.stars >= 3 ? starBrightColor : starDimColor;
			}

			// Glows are shown only at full stars and only if a PulseAnimationSynched exists in a
			// parent. Otherwise all three glow children are hidden.
			if (levelStars.HasAllStars) {
				PulseAnimationSynched pulse = GetComponentInParent<PulseAnimationSynched>();
				if (pulse != null) {
					if (levelStars.maxStars == 1) {
						ShowStarGlow(stars[1].transform, pulse);
					}
					else {
						ShowStarGlow(stars[0].transform, pulse);
						ShowStarGlow(stars[1].transform, pulse);
						ShowStarGlow(stars[2].transform, pulse);
					}
				}
			}
			else {
				stars[0].transform.GetChild(0).gameObject.SetActive(false);
				stars[1].transform.GetChild(0).gameObject.SetActive(false);
				stars[2].transform.GetChild(0).gameObject.SetActive(false);
			}
		}

		public void ShowStarGlow(Transform starTransform, PulseAnimationSynched pulse) {
			// Shows the star's glow child and registers it with the shared pulse so that all glows
			// animate together.
			Transform child = starTransform.GetChild(0);
			child.gameObject.SetActive(true);
			pulse.AddTarget(child);
		}
	}
}
