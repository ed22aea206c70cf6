/*
 * Plays the star reveal on a level button. All stars are dimmed first. Then, every 0.5 s, the next
 * earned star turns bright, and a particle burst and a bling sound play at its centre. When the
 * level has all its stars, each star also gets its pulse glow. The animation object destroys
 * itself one second after the last star.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;
using Screen = UnityEngine.Device.Screen;

namespace QuateVia.levelselector.stars {
	public class LevelStarsAnimation : MonoBehaviour {
		public AudioSource starBling;
		public ParticleSystem particles;

		public void ShowStarsAnimation(StarsLevelButton levelButton, Analysis.LevelStars levelStars) {
			StartCoroutine(StarsRevealRoutine(levelButton, levelStars));
		}

		private IEnumerator StarsRevealRoutine(StarsLevelButton levelButton, Analysis.LevelStars levelStars) {
			foreach (Image star in levelButton.stars) {
				star.color = levelButton.starDimColor;
			}

			levelButton.SetStarsVisible(levelStars);
			WaitForSeconds wait = new WaitForSeconds(0.5f);
			for (int i = 0; i < levelStars.stars; i++) {
				yield return wait;
				Image star;
				// Levels with a single star show it in the middle slot, matching SetStarsVisible.
				if (levelStars.maxStars == 1) {
					star = levelButton.stars[1];
				}
				else {
					star = levelButton.stars[i];
				}
				star.color = levelButton.starBrightColor;

				if (levelStars.HasAllStars) {
					PulseAnimationSynched pulse = levelButton.GetComponentInParent<PulseAnimationSynched>();
					if (pulse != null) {
						levelButton.ShowStarGlow(star.transform, pulse);
					}
				}

				var corners = new Vector3[4];
				((RectTransform) star.transform).GetWorldCorners(corners);
				// GetWorldCorners fills corners as bottom-left, top-left, top-right, bottom-right,
				// so the average of 0 and 2 is the star's centre.
				var worldPosition = (corners[0] + corners[2]) / 2;
				particles.transform.position = worldPosition;
				particles.Play();
				starBling.Stop();
				// Stopping first restarts the sound for each star. The pitch rises by 0.1 per
				// star: 1.0, 1.1, 1.2.
				starBling.pitch = 1 + i / 10f;
				starBling.Play();
			}
			yield return new WaitForSeconds(1);
			Destroy(gameObject);
		}
	}
}
