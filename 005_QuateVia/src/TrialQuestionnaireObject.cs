/*
 * Shows a questionnaire answer's rich text and image on a UI trial object, and refreshes both
 * whenever Item is assigned.
 */
using System;
using QuateVia.adaptation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;

public class TrialQuestionnaireObject : UITrialObject 
{
    private Sprite defaultImage;
	protected override void Awake()
	{
		base.Awake();
		// Falls back to the first TextMeshProUGUI child when no text is set; the sprite set in the
		// scene is kept as defaultImage.
		if (text == null)
		{
			text = GetComponentInChildren<TextMeshProUGUI>();
		}
		UpdateText();
        defaultImage = itemImage.sprite;
    }
	
	public override TrialItem Item
	{
		get
		{
			return base.Item;
		}
		set
		{
			base.Item = value;
			UpdateText();
            // Turned back on at every assignment, so an image hidden by an earlier "-" item does
            // not stay hidden.
            itemImage.gameObject.SetActive(true);
            if (value != null && !string.IsNullOrEmpty(value.Image))
            {
                // An image name of "-" hides the image and any other name loads that sprite; a
                // null item or an empty name restores defaultImage.
                if(value.Image.Equals("-"))
                {
                    itemImage.gameObject.SetActive(false);
                }
                else
                {
                    itemImage.sprite = ResourceList.Instance.GetSprite(value.Image);
                }
            } else
            {
                itemImage.sprite = defaultImage;
            }
		}
	}
	
	private void UpdateText()
	{
		if (text != null)
		{
			text.text = Item != null ? Item.RichText : "";
		}
	}
}
