/*
 * Tints a card icon image with the color stored on the card object, or white when the card has no
 * such component.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardIconColor : MonoBehaviour
{
	public Color iconColor;

	public static void ApplyColor(Image image, GameObject card)
	{
		CardIconColor cic = card.GetComponent<CardIconColor>();
		if (cic != null)
		{
			image.color = cic.iconColor;
		}
		else
		{
			image.color = Color.white;
		}
	}
}
