/*
 * Plays the configured activation clip at the inspector volume when a card activates.
 */
using QuateVia.ingame;
using UnityEngine;
using QuateVia.sound;
using QuateVia.avatar.items;

[RequireComponent(typeof(BaseCardBehaviour))]
public class CardActivationSound : MonoBehaviour
{
	[SerializeField]
	private AudioClip activationSound;

	[Range(0, 1)]
	[SerializeField]
	private float volume = 1f;

	public void PlayActivationSound()
	{
		if (activationSound != null)
		{
			var card = GetComponent<WearableItemCard>();
			// A card with no wearable component always plays the clip; a wearable card plays it
			// only if it was equipped on use.
			if (card == null || card.WasEquippedOnUse)
			{
				SoundEngine.Instance.Play(activationSound, volume);
			}
		}
	}
}
