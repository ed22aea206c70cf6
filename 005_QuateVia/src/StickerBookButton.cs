/*
 * Click handler that activates the sticker book level selector module.
 */
using QuateVia;
using UnityEngine;

public class StickerBookButton : MonoBehaviour
{

	public void OnClick()
	{
		Game.Instance.ActivateModule(SceneName.StickerBookLevelSelector, false);
	}
}
