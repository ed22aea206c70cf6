/*
 * Keeps the singleton catalogue of reward cards, built from a text map whose lines hold an ID, a
 * prefab path and card data. Loading records every path for prefab lookup. It keeps a CardInfo
 * only for cards that match the game's enabled categories and features and are neither obsolete
 * nor blacklisted, then adds the combo colours from ColorsMap. Lookups return CardInfo.defaultCard
 * for unknown or filtered IDs, and colour IDs are refused for prefab loading because colour cards
 * are built in code by ColorsMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.game
{

    /// <summary>
    /// Extends PrefabsMap, whose ID-to-path map Load fills and whose prefab loaders the overrides
    /// below guard.
    /// </summary>
    public class CardsMap : PrefabsMap
    {
        public const string CARDS_FOLDER = "Cards/Resources/CardPrefabs/";
        public const string CARDS_PATH = "Assets/shared/Cards/Resources/CardPrefabs/";
        public const string MAP_FILE_PATH = "Assets/shared/Cards/Resources/CardsMap.txt";
        public const string GENERATED_COLOR = "GEN_COL";

        /// <summary>
        /// Created on first access through Instance or ForceInit, both of which load the map
        /// immediately.
        /// </summary>
        private static CardsMap _instance;

        /// <summary>
        /// The C1720 and Series1 and Series2 recordings contain TopGoalIds which are now obsolete.
        /// </summary>
        public static readonly int[] OBSOLETE_CARDS = { -29362334, -730106562, 1673640702, -1673905632,
                                                        -192157945, -581576602, -684317286, 420994263,
                                                        1993067076, -1482748469, -448323733,-818617209 };

        /// <summary>
        /// List of all prefabs that has been filtered out, either because of availableCardCategories or availableCardFeatures
        /// </summary>
        private List<int> filteredPrefabs = new List<int>();

        /// <summary>
        /// List of all CardInfos for all cards that are not filtered out
        /// </summary>
        private Dictionary<int, CardInfo> cardInfoMap = new Dictionary<int, CardInfo>();

        private CardsMap()
        {
        }


        protected override void Load(IList<string> lines)
        {
            prefabsMap = new Dictionary<int, string>();

            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                // Line format is ID|path|data. E.g. "12|Cards/X/Foo|..." gives ID 12, path
                // "Cards/X/Foo", resource name "Foo", and the text after the second bar goes to
                // CardInfo.Parse.
                int idDelim = line.IndexOf('|');
                int catDelim = line.IndexOf('|', idDelim + 1);
                if (catDelim < 0)
                    catDelim = line.Length;

                // int.Parse throws on a malformed ID, which stops the whole load.
                int id = int.Parse(line.Substring(0, idDelim));

                idDelim++;
                string path = line.Substring(idDelim, catDelim - idDelim);

                // Save all card paths
                prefabsMap[id] = path;

                int resNameIdx = path.LastIndexOf('/');
                string resName = path.Substring(resNameIdx + 1);

                CardInfo ci = CardInfo.Parse(id, resName, catDelim < line.Length ? line.Substring(catDelim + 1) : string.Empty);

                // Sort on categories
                if (((ci.cardCategory & GameSettings.cardSettings.availableCardCategories) == 0) ||
                    ((ci.features & GameSettings.cardSettings.availableCardFeatures) == 0))
                {
                    // Reached when the card shares no bit with the enabled categories or none with
                    // the enabled features; such IDs keep their path but get no CardInfo.
                    filteredPrefabs.Add(ci.prefabID);
                }
                else if (IsCardObsolete(ci.prefabID))
                {
                    filteredPrefabs.Add(ci.prefabID);
                }
                else
                {
                    if (GameSettings.cardSettings.BlacklistedCardIDs != null && GameSettings.cardSettings.BlacklistedCardIDs.Contains(ci.prefabID)) {
                        filteredPrefabs.Add(ci.prefabID);
                    } else {
                        // Only cards that pass every filter get a CardInfo; a repeated ID
                        // overwrites the earlier one.
                        cardInfoMap[ci.prefabID] = ci;
                    }
                }
            }

            // Add the colors for direct use, without requirement for assets unbundling
            List<CardInfo> colors = ColorsMap.Instance.GetCardInfosForColors();
            foreach (CardInfo ci in colors)
            {
                // Colour entries are added after the file, so a colour ID equal to a card ID
                // replaces that card's info.
                cardInfoMap[ci.prefabID] = ci;
            }
        }

        /// <summary>
        /// Forces the instance to be initialised - useful when loading from other threads.
        /// </summary>
        internal static void ForceInit()
        {
            if (_instance == null)
            {
                CreateInstance();
            }
        }

        public static CardsMap Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }
                return _instance;
            }
        }

        private static void CreateInstance()
        {
            _instance = new CardsMap();
            // Initialize receives the file name "CardsMap", without folder or extension.
            _instance.Initialize(System.IO.Path.GetFileNameWithoutExtension(MAP_FILE_PATH));
        }

        public static bool CheckIDExists(int id)
        {
            // Filtered, obsolete and non-combo colour IDs all report false.
            return Instance.cardInfoMap.ContainsKey(id);
        }

        public static int FindResourceID(string assetPath)
        {
            return Instance.FindResID(assetPath);
        }

        public override GameObject GetPrefab(int prefabID)
        {
            // Colour cards have no prefab, so asking for one throws instead of loading.
            if (ColorsMap.Instance.ColorExists(prefabID))
            {
                throw new System.ArgumentException(prefabID + " is a color!");
            }

            return base.GetPrefab(prefabID);
        }

        public override void GetPrefabAsync(int prefabID, PrefabsMap.GetPrefabAsyncCallback callback)
        {
            if (ColorsMap.Instance.ColorExists(prefabID))
            {
                throw new System.ArgumentException(prefabID + " is a color!");
            }


            base.GetPrefabAsync(prefabID, callback);
        }

        public Card GetCard(int prefabID)
        {
            // Logs and returns null when the prefab lacks a Card component.
            Card cc = GetPrefab(prefabID).GetComponent<Card>();
            if (cc == null)
            {
                Debug.LogError("Card prefab does not contain Card script, ID " + prefabID);
            }
            return cc;
        }

        public CardInfo GetCardInfo(int prefabID)
        {
            if (!cardInfoMap.ContainsKey(prefabID))
            {
                // The warning is kept for IDs that were never known; IDs removed on purpose and
                // colour IDs fall back silently.
                if (!filteredPrefabs.Contains(prefabID) &&
                    !IsCardObsolete(prefabID) &&
                    !ColorsMap.Instance.ColorExists(prefabID))
                {
                    Debug.LogWarning("Card " + prefabID + " not mapped");
                }
                return CardInfo.defaultCard;
            }
            return cardInfoMap[prefabID];
        }

        public CardInfo FindCardInfoByName(string cardName)
        {
            foreach (CardInfo ci in cardInfoMap.Values)
            {
                if (ci.name.Equals(cardName, StringComparison.InvariantCultureIgnoreCase))
                    return ci;
            }
            return CardInfo.defaultCard;
        }

        public void GetFilteredCardInfoList(ref List<CardInfo> list)
        {
            // With a null list a new one is created; an existing list is appended to, not cleared.
            if (list == null)
            {
                list = new List<CardInfo>(cardInfoMap.Values);
                return;
            }

            list.AddRange(cardInfoMap.Values);
        }
        public Card GetCard(CardInfo cardInfo)
        {
            // A zero prefab ID, as in a default CardInfo, is rejected.
            if (cardInfo.prefabID == default(int))
                throw new System.ArgumentException(string.Format("CardInfo prefab ID is 0 (name {0})", cardInfo.name));

            // Colour cards are built in code by ColorsMap instead of being loaded as prefabs.
            if ((cardInfo.features & CardFeature.AvatarColor) == CardFeature.AvatarColor)
            {
                return ColorsMap.Instance.CreateCardInstance(cardInfo);
            }

            GameObject go = GetPrefab(cardInfo.prefabID);
            if (go == null)
                throw new System.InvalidOperationException(string.Format("Could not find prefab by ID {0}, name {1}",
                    cardInfo.prefabID, cardInfo.name));
            return go.GetComponent<Card>();
        }


        /// <summary>
        /// Custom yield instruction that keeps a coroutine waiting until ready is set.
        /// </summary>
        public class WaitWhileLoading : CustomYieldInstruction
        {
            public bool ready = false;

            public override bool keepWaiting
            {
                get { return !ready; }
            }
        }

        public delegate void GetCardAsyncCallback(Card result);
        public WaitWhileLoading GetCardAsync(CardInfo cardInfo, GetCardAsyncCallback callback)
        {
            if (cardInfo.prefabID == default(int))
                throw new System.ArgumentException(string.Format("CardInfo prefab ID is 0 (name {0})", cardInfo.name));
            if ((cardInfo.features & CardFeature.AvatarColor) == CardFeature.AvatarColor)
            {
                throw new System.ArgumentException("Can't fetch Card objects for color unlocks");
            }

            CardsMap.WaitWhileLoading wait = new CardsMap.WaitWhileLoading();
            // ready is set after the callback has received the card, or before the error is thrown
            // when no prefab was loaded, so a coroutine yielding on the returned object resumes.
            GetPrefabAsync(cardInfo.prefabID, (prefab) =>
            {
                if (prefab == null)
                {
                    wait.ready = true;
                    throw new System.InvalidOperationException(string.Format("Could not find prefab by ID {0}, name {1}",
                    cardInfo.prefabID, cardInfo.name));
                }
                callback(prefab.GetComponent<Card>());
                wait.ready = true;
            });
            return wait;
        }

        /// <summary>
        /// Linear scan of the fixed OBSOLETE_CARDS list.
        /// </summary>
        public static bool IsCardObsolete(int cardID)
        {
            foreach (int id in OBSOLETE_CARDS)
            {
                if (id == cardID)
                    return true;
            }
            return false;
        }
    }
}
