/*
 * Adds a sticker to the player's pending stickers when used. Although it derives from the
 * inventory base, it reports USE_ON_ACQUIRE, so Card.Use runs it even without an inventory entry.
 */
using UnityEngine;

using QuateVia.game;
using QuateVia.player;

namespace QuateVia.ingame
{
    public class StickerCard : InventoryCardBehaviour
    {
        public StickerInfo stickerInfo;

        public override CardCategory GetCategory()
        {
            return CardCategory.USE_ON_ACQUIRE;
        }

        public override bool CanUse()
        {
            return true;
        }

        public override bool Use()
        {
            var player = PlayerHandler.CurrentPlayer;
            // A missing sticker book setting is replaced by a new, empty book.
            StickerBook book = player.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null);
            if (book == null)
            {
                book = new StickerBook();
            }
            book.PendingStickers.Add(stickerInfo.stickerID);
            // Writes the book back so that the added sticker is stored in progress.
            player.progress.SetSetting(ProgressID.stickerBook, book, DataChangeImportance.Normal);

            return true;
        }
    }
}
