/*
 * The sticker book scene's module: it holds the stickers the shop sells and whether the scene
 * takes input. A bought sticker joins the player's pending stickers (owned, not yet placed in the
 * book) and is shown on the buy panel for a moment, after which input is allowed again. Leaving
 * the scene goes back to the level selector.
 */
using System.Collections;
using QuateVia;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

public class StickerBookModule : GameModule
{
    public StickerCollection stickerCollection;

    [Tooltip("Seconds the bought sticker stays on the buy panel.")]
    public float purchaseShowTime = 2f;

    public bool AllowInputs { get; set; } = true;

    public IEnumerator StickerPurchasedRoutine(int stickerID, RectTransform buyPanel)
    {
        StickerBook book = PlayerHandler.CurrentPlayer.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null) ?? new StickerBook();
        book.PendingStickers.Add(stickerID);
        book.Save();

        Image picture = buyPanel.GetComponentInChildren<Image>(true);
        if (picture != null)
            picture.sprite = stickerCollection.stickers.Find(s => s.id == stickerID).sprite;
        buyPanel.gameObject.SetActive(true);
        yield return new WaitForSeconds(purchaseShowTime);
        buyPanel.gameObject.SetActive(false);
        AllowInputs = true;
    }

    public override bool ExitModule()
    {
        BaseLevelSelector.StartLevelSelector();
        return true;
    }
}
