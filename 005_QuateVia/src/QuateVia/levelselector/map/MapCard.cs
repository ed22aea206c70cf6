/*
 * Shows one card's picture, title and description, and plays it. PlayCard must be started as a
 * coroutine. It resets the card, waits for the attached legacy animation, uses the card, waits for
 * any after-use delay from the card's behaviour, then rewinds the animation and hides the card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.levelselector.map {
	public class MapCard : MonoBehaviour {

		private CanvasGroup canvasGroup;
		private Card card;
		public Card Card {
			get { return this.card; }
			set {
				// A null card clears the picture and texts.
				this.cardPicture.sprite = (value != null) ? value.GetPictureOrOverride() : null;
				this.cardTitle.text = (value != null) ? value.TranslatedTitle : string.Empty;
				this.cardDescription.text = (value != null) ? value.TranslatedDescription : string.Empty;
				this.card = value;
			}
		}

		public float alpha = 1f;

		[SerializeField] private Image cardPicture;
		[SerializeField] private TextMeshProUGUI cardTitle;
		[SerializeField] private TextMeshProUGUI cardDescription;

        private void Awake() {
			this.canvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Copies the public alpha field to the canvas group every frame, so whatever writes the
        /// field, such as the animation, controls how visible the card is.
        /// </summary>
        private void Update() {
			this.canvasGroup.alpha = this.alpha;
        }

        private IEnumerator UseCard(float delay) {
			if (delay > 0) {
				yield return new WaitForSeconds(delay);
			}
			card.Use();

			var cardBehaviour = this.card.CardBehaviour as BaseMapCardBehaviour;
			if (cardBehaviour != null && cardBehaviour.AfterUseDelay > 0) {
				yield return new WaitForSeconds(cardBehaviour.AfterUseDelay);
			}
		}

		/// <summary>
		/// Puts back the scale, rotation and alpha that an earlier play may have left.
		/// </summary>
		private void ResetMapCard() {
			transform.localEulerAngles = Vector3.zero;
			transform.localScale = Vector3.one;
			alpha = 1f;
		}

		public IEnumerator PlayCard() {
			ResetMapCard();
			GetComponent<Animation>().Play();
			// The check is repeated every frame until the clip ends, and only then is the card
			// used.
			while (GetComponent<Animation>().isPlaying) {
				yield return null;
			}
			yield return StartCoroutine(UseCard(0f));
			GetComponent<Animation>().Rewind();
			this.gameObject.SetActive(false);
		}
	}
}
