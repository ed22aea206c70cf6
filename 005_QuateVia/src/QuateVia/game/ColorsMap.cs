/*
 * Loads the avatar colour unlocks from the ColorsMap text resource into a dictionary keyed by
 * prefab ID and answers colour lookups by ID or by exact ARGB value. It also turns entries into
 * CardInfo records and live Card objects, so CardsMap can list colours beside prefab cards without
 * loading assets. It can also find the nearest available colour to a target with a weighted RGB
 * distance. The instance loads once on first access, and WriteToFile writes entries in the format
 * ParseInfo reads.
 */
using QuateVia.avatar;
using QuateVia.files;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.game
{
    public class ColorsMap
    {
	    public const string COLORS_MAP_FILE_PATH = "Assets/shared/Cards/Resources/ColorsMap.txt";
	    public const string COLORS_MAP_RES_FILE = "ColorsMap";

	    /// <summary>
	    /// Filled by Read; a repeated ID keeps the last line.
	    /// </summary>
	    private Dictionary<int, ColorCardInfo> colorMap;

	    private static ColorsMap _instance;
	    public static ColorsMap Instance
	    {
		    get
		    {
			    if (_instance == null)
			    {
				    _instance = new ColorsMap();
				    _instance.Load();
			    }
			    return _instance;
		    }
	    }

        public int FindColorID(uint rgb)
        {
			// Exact match on all four ARGB bytes, so a colour that differs only in alpha is not
			// found. The first match wins, and 0 is returned when nothing matches.
			foreach (ColorCardInfo info in colorMap.Values)
			{
				if (info.colorARGB == rgb)
					return info.prefabID;
			}

			Debug.Log("Color value " + rgb.ToString("X") + " not mapped");
            return default(int);
        }

		/// <summary>
		/// Determines whether any map has the specified Color ID.
		/// </summary>
		/// <returns><c>true</c> if prefabID is a color; otherwise, <c>false</c>.</returns>
		public bool ColorExists(int id)
	    {
			return colorMap.ContainsKey(id);
	    }

		public ColorCardInfo GetColorCardInfo(int id)
	    {
		    // Unmapped IDs throw here, so GetColorARGB and GetColor throw for them too.
		    if (!ColorExists(id))
		    {
			    throw new ArgumentException("Color ID " + id + " is not mapped");
		    }
		    return colorMap[id];
	    }

	    public uint GetColorARGB(int id)
	    {
		    return GetColorCardInfo(id).colorARGB;
	    }

		public Color GetColor(int id)
	    {
			return GetColorARGB(id).ARGBUIntToColor();
	    }

	    public void Load()
	    {
            TextAsset ca = Resources.Load<TextAsset>(COLORS_MAP_RES_FILE);
            // Without the resource Read is never called and colorMap stays unset.
            if (ca != null)
            {
                List<string> lines = FileOperations.ReadTextLinesList(ca.bytes, true);
                Read(lines);
            }
			Resources.UnloadAsset(ca);
        }

        private void Read(List<string> lines)
        {
            colorMap = new Dictionary<int, ColorCardInfo>();

            for (int i = 0; i < lines.Count; i++)
            {
	            ColorCardInfo ci = ParseInfo(lines[i]);
	            colorMap[ci.prefabID] = ci;
            }
        }

        public static void WriteToFile(FileInfo file, List<ColorCardInfo> colors)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ColorCardInfo info in colors)
            {
                // Each entry's ToString becomes one line in the ParseInfo format.
                sb.Append(info.ToString());
                sb.Append('\n');
            }
            FileOperations.WriteTextFile(file, sb.ToString());
        }

		private ColorCardInfo ParseInfo(string line)
		{
            // Fields are ID|type|main colour|price, then a second colour for combo and a second
            // and third for skin, e.g. "5|Hair|FF000000|10". The type may be a name or a number,
            // and ToString writes the number.
            string[] parts = line.Split('|');

            ColorCardInfo info = default(ColorCardInfo);

            info.prefabID = int.Parse(parts[0]);            
            info.colorType = (ColorType) Enum.Parse(typeof(ColorType), parts[1]);
            // Colours use TryParse, so invalid hex leaves the colour at 0, while an invalid ID or
            // price throws.
            uint.TryParse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out info.colorARGB);
            info.price = int.Parse(parts[3]);
            
            // Extra colours are read only when the type expects them and the fields are present;
            // otherwise they stay 0.
            if (info.colorType == ColorType.Skin && parts.Length >= 6) {
                uint.TryParse(parts[4], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out info.color2ARGB);
                uint.TryParse(parts[5], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out info.color3ARGB);
            } else if (info.colorType == ColorType.ComboColor && parts.Length >= 5) {
                uint.TryParse(parts[4], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out info.color2ARGB);
            }
            return info;
        }

        /// <summary>
        /// Converts a ColorCardInfo to a CardInfo so that it can be sent to UI etc. for rendering.
        /// </summary>
        /// <param name="colorCardInfo">Color card info.</param>
        public static CardInfo GetCardInfo(ColorCardInfo colorCardInfo)
        {
            CardFeature features;
            string categoryDescription;

            // Skin colours are marked as clothing and hair colours as hair; other types carry only
            // the colour feature.
            if (colorCardInfo.colorType == ColorType.Skin)
            {
                features = CardFeature.AvatarColor | CardFeature.AvatarClothing;
                categoryDescription = "ColorClothes";
            }
            else if (colorCardInfo.colorType == ColorType.Hair)
            {
                features = CardFeature.AvatarColor | CardFeature.AvatarHair;
                categoryDescription = "ColorHair";
            }
            else
            {
                features = CardFeature.AvatarColor;
                categoryDescription = "Color";
            }

            // Combo colours become consumable COLORS cards named "CColor#" plus the hex. All
            // others become hidden permanent cards used on acquire, named "Color#" plus the hex,
            // e.g. 0xFF00FF00 gives "Color#FF00FF00".
            if (colorCardInfo.colorType == ColorType.ComboColor)
            {
                return new CardInfo(colorCardInfo.prefabID, "CColor#" + colorCardInfo.colorARGB.ToString("X"), CardCategory.COLORS, features, CardPermanentType.NOT_PERMANENT, categoryDescription, colorCardInfo.price, CardPriceCategory.LOW);
            }
            else
            {
                return new CardInfo(colorCardInfo.prefabID, "Color#" + colorCardInfo.colorARGB.ToString("X"), CardCategory.USE_ON_ACQUIRE, features, CardPermanentType.PERMANENT_HIDDEN, categoryDescription, colorCardInfo.price, CardPriceCategory.TRASH);
            }
        }        

		public Card CreateCardInstance(CardInfo cardInfo)
		{
			// The colour entry must exist, and the card keeps the CardInfo's name.
			return CreateCardInstance(GetColorCardInfo(cardInfo.prefabID), cardInfo.name);
		}

        public static Card CreateCardInstance(ColorCardInfo colorInfo, string name = null)
	    {
			GameObject instance;

			 // The prefab depends on type: combo uses the consumable template, skin the clothes
			 // template, and any other type the hair template.
			 if (colorInfo.colorType == ColorType.ComboColor) // combo
            {
                instance = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GenericConsumableColor"));
            }
            else if (colorInfo.colorType == ColorType.Skin)
            {
                instance = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GenericClothesColorUnlock"));
            }
            else
            {
                instance = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GenericHairColorUnlock"));
            }

            // The instance is hidden from the hierarchy and filled from the colour entry, so one
            // template serves every colour.
            instance.hideFlags = HideFlags.HideInHierarchy;
			Card cardComp = instance.GetComponent<Card>();
			cardComp.prefabID = colorInfo.prefabID;
		    cardComp.price = colorInfo.price;
			// Without a name the card gets "Color#" plus the hex, combo colours included.
			cardComp.name = name ?? ("Color#" + colorInfo.colorARGB.ToString("X"));
			instance.GetComponent<CardIconColor>().iconColor = colorInfo.colorARGB.ARGBUIntToColor();
			return cardComp;       
		}

        internal List<CardInfo> GetCardInfosForColors()
        {
            List<CardInfo> lcci = new List<CardInfo>();

            foreach (ColorCardInfo mapping in colorMap.Values)
            {
                // Only combo colours are returned, so other colours never enter CardsMap's list.
                if (mapping.colorType == ColorType.ComboColor) {
                    CardInfo ci = GetCardInfo(mapping);
                    lcci.Add(ci);
                }
            }
            return lcci;
        }

        internal IEnumerable<ColorCardInfo> GetColors()
        {
            return colorMap.Values;
        }

        public List<ColorCardInfo> GetColors(ColorType colorType, bool includeDefault = true)
        {
            List<ColorCardInfo> colors = new List<ColorCardInfo>();
            
            foreach (ColorCardInfo mapping in colorMap.Values)
            {
                if (mapping.colorType == colorType) {
                    // With includeDefault false, the colours AvatarColors treats as defaults are
                    // left out.
                    if (includeDefault || 
                        ! AvatarColors.IsDefaultColor(mapping.prefabID) ) {
                        colors.Add(mapping);
                    }
                }
            }
            return colors;
        }

        public int FindNearestColor(List<ColorCardInfo> colors, Color targetColor)
        {
            // Returns 0 for an empty list and keeps the earlier colour on a tie. Each colour is
            // looked up again by ID, which throws for one not in the map.
            float minDiff = float.MaxValue;
            int nearestColor = 0;
            foreach (ColorCardInfo color in colors)
            {
                float diff = ColorDifference(GetColor(color.prefabID), targetColor);
                if (diff < minDiff)
                {
                    minDiff = diff;
                    nearestColor = color.prefabID;
                }
            }
            return nearestColor;
        }

        public static float ColorDifference(Color col1, Color col2)
        {
            float r1 = col1.r;
            float g1 = col1.g;
            float b1 = col1.b;

            float r2 = col2.r;
            float g2 = col2.g;
            float b2 = col2.b;

            float rDif = (r1 - r2) * (r1 - r2);
            float gDif = (g1 - g2) * (g1 - g2);
            float bDif = (b1 - b2) * (b1 - b2);

            // Weighted squared RGB distance that ignores alpha, with green weighing most: pure red
            // against black gives 0.4, pure green against black 0.59, and identical colours 0.
            return 0.4f * rDif + 0.59f * gDif + 0.11f * bDif;
        }
    }
}
