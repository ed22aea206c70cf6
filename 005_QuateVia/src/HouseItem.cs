/*
 * A serializable house item with an id, a sprite and a letter color. LetterText gives the first
 * character of the localized name, or of the id when no translation exists.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class HouseItem {
	public const String HOUSE_ITEM_TRANSLATION_KEY = "houseItem_";

	public String id;
	public Sprite sprite;
	public Color letterColor = Color.white;

	public string LetterText {
		get {
			string retVal = id;
			string translationKey = HOUSE_ITEM_TRANSLATION_KEY + id;
			if (Language.Has(translationKey, "HousePassCode")) {
				retVal = Language.Get(translationKey, "HousePassCode");
			}
			return retVal[0].ToString();
		}
	}
}
