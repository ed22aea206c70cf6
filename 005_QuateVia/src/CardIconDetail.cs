/*
 * Overlays a second detail sprite on a card's picture image. The picture's first child is reused
 * as the overlay, or a new one is built that stretches over the whole picture.
 */
using QuateVia;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Card))]
public class CardIconDetail : MonoBehaviour
{
	public Color detailSpriteColor = Color.white;
	public Sprite detailSprite;

	public static void ApplyDetailSprite(Image picture, GameObject card, bool forceDetail = false)
	{
		var pictureTransform = picture.transform as RectTransform;
		var cardDetail = card.GetComponent<CardIconDetail>();
		// With no detail component and no forcing, nothing is touched. Forcing still runs the code
		// below so that an existing overlay is cleared and hidden.
		if (!forceDetail && cardDetail == null)
		{
			return;
		}

		// Find detail object
		Image detailPicture = null;
		// The overlay is created at most once per picture; later calls find it as child 0.
		if (pictureTransform.childCount > 0)
		{
			detailPicture = pictureTransform.GetChild(0).GetComponent<Image>();
		}
		else
		{
			GameObject go = new GameObject("CardDetail");
			go.AddComponent<RectTransform>();
			detailPicture = go.AddComponent<Image>();
			detailPicture.preserveAspect = true;
			detailPicture.useSpriteMesh = true;
			detailPicture.raycastTarget = false;

			RectTransform rt = go.transform as RectTransform;
			rt.SetParent(picture.transform, false);
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;

			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
		}

		if (cardDetail == null)
		{
			detailPicture.sprite = null;
			detailPicture.gameObject.SetActive(false);
		}
		else
		{
			detailPicture.sprite = cardDetail.detailSprite;
			detailPicture.color = cardDetail.detailSpriteColor;
			detailPicture.gameObject.SetActive(true);
		}
	}
}
