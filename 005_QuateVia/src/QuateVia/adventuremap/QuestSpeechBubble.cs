/*
 * Blinks a speech bubble's text by cycling its visible characters through one, two, three and back
 * to one, advancing every blinkInterval seconds while the text is shown.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.adventuremap
{
	public class QuestSpeechBubble : MonoBehaviour
	{
		[SerializeField] float blinkInterval = 0.5f;
		TMP_Text text;
		float blinkTimer;
		
		void Awake()
		{
			text = GetComponentInChildren<TMP_Text>();
		}
		
		void Update()
		{
			if (text != null && text.gameObject.activeInHierarchy)
			{
				blinkTimer += Time.deltaTime;
				if (blinkTimer > blinkInterval)
				{
					text.maxVisibleCharacters = text.maxVisibleCharacters % 3 + 1;
					// Subtracting the interval keeps leftover time so the rhythm stays even.
					blinkTimer -= blinkInterval;
				}
			}
		}
	}
}
