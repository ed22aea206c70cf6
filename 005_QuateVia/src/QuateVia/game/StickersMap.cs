/*
 * Loads the sticker catalogue from a text resource, one sticker per line, and answers lookups by
 * ID and by sprite name. The first access to Instance builds the single map and loads it. The list
 * then stays in memory until Load is called again, which replaces it.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.files;

namespace QuateVia.game
{
    public struct StickerInfo
    {
        /// <summary>
        /// The ID of the sticker, also used as its prefab ID.
        /// </summary>
        public int stickerID;
        /// <summary>
        /// The price of the sticker.
        /// </summary>
        public int price;
        /// <summary>
        /// The name of the sprite of the sticker.
        /// </summary>
        public string spriteName;

        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}", stickerID, price, spriteName);
        }
        /// <summary>
        /// Reads "id|price|sprite" in that order, so "12|30|star" gives ID 12, price 30 and sprite
        /// "star". Fewer than three parts, or a non-numeric ID or price, throws; parts after the
        /// third are ignored.
        /// </summary>
        public static StickerInfo Parse(string text)
        {
            string[] parts = text.Split('|');
            StickerInfo stickerInfo = new StickerInfo();
            int t = 0;
            stickerInfo.stickerID = int.Parse(parts[t++]);
            stickerInfo.price = int.Parse(parts[t++]);
            stickerInfo.spriteName = parts[t++];
            return stickerInfo;
        }
    }
    public class StickersMap
    {
        public const string STICKERS_MAP_FILE_PATH = "Assets/shared/StickerBook/Resources/StickersMap.txt";
        public const string STICKERS_MAP_RES_FILE = "StickersMap";

        public List<StickerInfo> stickers { get; private set; }

        static StickersMap _instance;
        public static StickersMap Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StickersMap();
                    _instance.Load();
                }
                return _instance;
            }
        }
        public void Load()
        {
            TextAsset t = (TextAsset)Resources.Load(STICKERS_MAP_RES_FILE);
            if (t != null)
            {
                var lines = FileOperations.ReadTextLinesList(t.bytes, true);
                stickers = new List<StickerInfo>(lines.Count);
                for (int i = 0; i < lines.Count; i++)
                {
                    // Blank and whitespace-only lines are skipped, but the line itself reaches
                    // Parse untrimmed, so any trailing spaces it still has end up in the sprite
                    // name.
                    if (lines[i].Trim().Length > 0)
                    {
                        var si = StickerInfo.Parse(lines[i]);
                        stickers.Add(si);
                    }
                }
            }
            else
            {
                // Without the resource the catalogue is empty, so GetStickerInfo always throws and
                // ContainsSprite always returns false.
                stickers = new List<StickerInfo>();
            }
            Resources.UnloadAsset(t);
        }
        public StickerInfo GetStickerInfo(int prefabID)
        {
            // Linear search; when IDs are duplicated, the first listed entry wins.
            for (int i = 0; i < stickers.Count; i++)
            {
                var stk = stickers[i];
                if (stk.stickerID == prefabID)
                {
                    return stk;
                }
            }
            throw new System.ArgumentException("Sticker ID " + prefabID + " not found");
        }
        public bool ContainsSprite(string spriteName)
        {
            for (int i = 0; i < stickers.Count; i++)
            {
                // The comparison is exact and case-sensitive.
                if (stickers[i].spriteName == spriteName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
