/*
 * Turns binary TextAssets into StarPatternPoints, either by asset name or at random. It remembers
 * the last asset it read so that a random pick does not repeat it back to back.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

namespace QuateVia.ingame.stargame  {

    public class StarPatternPointFactory {

        /* Pool of possible pattern (unity assets)*/
        private List<TextAsset> availablePatterns;
        /* prevention of using the same asset twice in a row */
        private TextAsset latestPattern;

        public StarPatternPointFactory(List<TextAsset> patterns) {
            availablePatterns = patterns;
        }

        private StarPatternPoints DeserializeFromBinary(TextAsset assetFile) {
            // Every read updates this, including loads by name, so a named load also counts for
            // the no-repeat rule.
            latestPattern = assetFile;
            StarPatternPoints pattern = null;
            var bytes = assetFile.bytes;
            using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length)) {
                using (BinaryReader reader = new BinaryReader(stream)) {
                    // The asset name becomes the pattern name, which StarPattern exposes as
                    // PatternId.
                    pattern = new StarPatternPoints(assetFile.name);
                    pattern.ReadBinary(reader);
                }
            }
            return pattern;
        }

        /* get a random pattern from our lsit */
        public StarPatternPoints GetRandom() {
            int availableCount = availablePatterns.Count;
            int index = -1;
            if (latestPattern != null) {
                index = availablePatterns.IndexOf(latestPattern);
            }
            int i = 0;
            // Redraws while the pick matches the last asset. With fewer than two assets the first
            // draw is kept.
            do {
                i = UnityEngine.Random.Range(0, availableCount);
            } while (availableCount >= 2 && i == index);
            
            var selectedPattern = availablePatterns[i];
            return DeserializeFromBinary(selectedPattern);
        }
  
        internal StarPatternPoints GetByAssetName(string value) {
            for (int i = 0; i < availablePatterns.Count; ++i) {
                if (availablePatterns[i].name == value) {
                    return DeserializeFromBinary(availablePatterns[i]);
                }
            }
            // StarPattern's PatternId setter catches this exception and falls back to a random
            // pattern.
            throw new ArgumentException("Pattern by name " + value + " not found");
        }
    }
}
