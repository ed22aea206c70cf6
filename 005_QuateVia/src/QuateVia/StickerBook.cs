/*
 * Wraps a protobuf sticker book message holding pages and unplaced sticker ids, and stores it as a
 * serializable setting in player progress. The constructor and Deserialize make both lists
 * non-null, and PendingStickers recreates its list if it is null, so callers can add to them
 * directly. Serialize and Deserialize convert the whole message to and from bytes. Save hands this
 * object to the current player's progress with normal importance.
 */
using System.Collections.Generic;
using QuateVia.GraphoTools;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using QuateVia.GraphoTools.serialization;

namespace QuateVia {
    public class StickerBook : IGraphoSerializable {
        private ProtoStickerBook stickerBook;

        public StickerBook() {
            this.stickerBook = new ProtoStickerBook();
            this.stickerBook.pages = new List<ProtoStickerBook.ProtoStickerBookPage>();
            this.stickerBook.availableStickers = new List<int>();
        }

        public List<ProtoStickerBook.ProtoStickerBookPage> pages {
            get { 
                return this.stickerBook.pages;
            }
        }

        /// <summary>
        /// Sticker tokens the player owns that have not yet been placed in the sticker book
        /// </summary>
        public List<int> PendingStickers {
            get {
                if (this.stickerBook.availableStickers == null) {
                    this.stickerBook.availableStickers = new List<int>();
                }

                return this.stickerBook.availableStickers;
            }
        }

        public byte[] Serialize() {
            return ProtoSerializer.SerializeProtoObject<ProtoStickerBook>(this.stickerBook);
        }

        public void Deserialize(byte[] bytes) {
            // Replaces the whole message; any list the bytes leave null is replaced with an empty
            // one below.
            this.stickerBook = ProtoSerializer.DeserializeProtoObject<ProtoStickerBook>(bytes);
            if (this.stickerBook.pages == null) {
                this.stickerBook.pages = new List<ProtoStickerBook.ProtoStickerBookPage>();
            }

            if (this.stickerBook.availableStickers == null) {
                this.stickerBook.availableStickers = new List<int>();
            }
        }

        public void Save() {
            // Needs a current player; the whole book is stored under the stickerBook progress ID.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.stickerBook, this, DataChangeImportance.Normal);
        }

        public GraphoSerializableID GetSerializableID() {
            return GraphoSerializableID.StickerBook;
        }
    }
}
