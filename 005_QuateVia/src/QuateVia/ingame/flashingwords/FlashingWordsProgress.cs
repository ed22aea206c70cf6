/*
 * Keeps flashing-words timing progress: the current presentation time and one ContentProgress
 * record for the word length being practised. GetContentProgress replaces the record whenever the
 * word length changes, so only one length is remembered. SerializeToBytes writes a fixed layout of
 * a version byte, a float, two ints, a float and an int (21 bytes), and DeserializeFromBytes reads
 * it back in the same order.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.ingame.flashingwords {
    public class FlashingWordsProgress {
        private const byte BIN_VERSION = 0;
        public string progressName;
        public ContentProgress currentProgress = new ContentProgress();
        public class ContentProgress {
            /// <summary>Word length to which this content progress belongs to.</summary>
            public int wordLength;
            public int levelsPlayed;
            public float bestResult;
            public int levelsWithoutNewRecord;
        }
        public float currentPresentationTime;

        public void PrintState() {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("FlashingWords PROGRESS ({0}):\n", progressName);
            sb.AppendFormat(" - current presentation time: {0}\n", currentPresentationTime);
            sb.AppendLine(" - Current word length progress:");
            var p = currentProgress;
            sb.AppendFormat("   -- {0}: levels played:{1}, best result:{2}, levels in row without new record: [{3}]\n", p.wordLength, p.levelsPlayed, p.bestResult, p.levelsWithoutNewRecord);
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Gets the specified progress for specified word length.
        /// If the word length has been changed ( progress.wordLength != wordLength ),
        /// this will return a reinitialized progress
        /// </summary>
        /// <returns>The content progress.</returns>
        /// <param name="wordLength">Word length.</param>
        public ContentProgress GetContentProgress(int wordLength) {
            // Switching length discards earlier results; going from length 4 to 5 starts a fresh
            // record with zero levels played and zero best result.
            if (currentProgress == null || currentProgress.wordLength != wordLength) {
                currentProgress = new ContentProgress();
                currentProgress.wordLength = wordLength;
            }
            return currentProgress;
        }

        public byte[] SerializeToBytes() {
            using (MemoryStream memStream = new MemoryStream()) {
                using (BinaryWriter binWriter = new BinaryWriter(memStream)) {
                    binWriter.Write(BIN_VERSION);
                    binWriter.Write(currentPresentationTime);
                    // currentProgress must not be null here; GetContentProgress never leaves it
                    // null.
                    binWriter.Write(currentProgress.wordLength);
                    binWriter.Write(currentProgress.levelsPlayed);
                    binWriter.Write(currentProgress.bestResult);
                    binWriter.Write(currentProgress.levelsWithoutNewRecord);
                }
                return memStream.ToArray();
            }
        }

        public void DeserializeFromBytes(byte[] data) {
            // Null or empty data leaves all current values unchanged.
            if (data == null || data.Length == 0)
                return;
            using (MemoryStream memStream = new MemoryStream(data))
            using (BinaryReader binReader = new BinaryReader(memStream)) {
                binReader.ReadByte(); // version, not yet handled
                // The read order must match SerializeToBytes exactly; data shorter than 21 bytes
                // makes BinaryReader throw EndOfStreamException.
                currentPresentationTime = binReader.ReadSingle();
                // Values are written into the existing record, so a ContentProgress returned
                // earlier sees the loaded values.
                currentProgress.wordLength = binReader.ReadInt32();
                currentProgress.levelsPlayed = binReader.ReadInt32();
                currentProgress.bestResult = binReader.ReadSingle();
                currentProgress.levelsWithoutNewRecord = binReader.ReadInt32();
            }
        }
    }
}
