/*
 * Protobuf-net contracts for player-side saves: avatar appearance, player groups and profiles,
 * learning progress, sticker books and progress overviews. ProtoPlayerProgress nests typed byte
 * entries and a ProtoPlayedLevels map from string keys to ProtoPlayedLevel records. Each
 * ProtoPlayedLevel keeps try counts and a list of timestamped ProtoPlayedLevelResult entries,
 * whose correct and wrong counts Percentage turns into a ratio. Sticker pages and stickers are
 * nested in ProtoStickerBook and are placed by ProtoVector3 positions. Retired fields keep their
 * numbers and Obsolete marks so that older saves still load.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.ComponentModel;

using QuateVia.Protobuf.GameObject;

namespace QuateVia.Protobuf.Player
{
#region Player
    [ProtoContract]
    public class ProtoAvatarSettings
    {
        [ProtoMember(1, IsRequired = true)]
        public long playerID;

        [ProtoMember(2, IsRequired = true)]
        public byte gender;

        /// <summary>
        /// protobuf-net calls the constructor before reading, so these initializers run first;
        /// required fields are always written, so a stored value replaces them, and they only seed
        /// newly created settings.
        /// </summary>
        [ProtoMember(3, IsRequired = true)]
        public int hairColorPrefabID = -1502751873;
        [ProtoMember(4, IsRequired = true)]
        public int skinColor = -3102366;

        [ProtoMember(5, IsRequired = true)]
        public int clothesColorPrefabID = -1140426064;
        [ProtoMember(6, IsRequired = true)]
        public int pantsColorPrefabID = -1140426064;

        /// <summary>
        /// Omitted when null, and stays null after loading a save with no items, so readers must
        /// check for null before iterating.
        /// </summary>
        [ProtoMember(7, IsRequired = false)]
        [DefaultValue(null)]
        public List<int> equippedItems;

        /// <summary>
        /// Not required and without a DefaultValue, so protobuf-net skips it when it is 0; on
        /// reading, the initializer then stays, so a stored 0 and a save lacking field 8 both come
        /// back as this value.
        /// </summary>
        [ProtoMember(8, IsRequired = false)]
        public int eyeColorPrefabID = -269896875;

        [ProtoMember(9, IsRequired = false)]
        public byte newAvatarHeadModel;
        [ProtoMember(10, IsRequired = false)]
        public byte newAvatarEarModel;
        [ProtoMember(11, IsRequired = false)]
        public byte newAvatarBrowModel;
        [ProtoMember(12, IsRequired = false)]
        public int newAvatarSkinColorPrefabID;

        /// <summary>
        /// Behaves like field 8: a zero is not written and reads back as the initializer; the same
        /// holds for field 14.
        /// </summary>
        [ProtoMember(13, IsRequired = false)]
        public int hatColorPrefabID = -1140426064;

        [ProtoMember(14, IsRequired = false)]
        public int shoeColorPrefabID = -1140426064;

        [ProtoMember(15, IsRequired = false)]
        public int defaultHairPrefabID = 0;
    }

    [ProtoContract]
    public class ProtoPlayerGroup
    {
        [ProtoMember(1, IsRequired = true)]
        public string groupName;
        /// <summary>
        /// Null by default and omitted when null, so a group with no players can load with a null
        /// list.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        [DefaultValue(null)]
        public List<long> playerIDs;
        [ProtoMember(3, IsRequired = true)]
        public long groupID;
        [ProtoMember(4, IsRequired = false)]
        [DefaultValue(false)]
        public bool isShared;
    }

    /// <summary>
    /// Player profile stores personal information about the player, such as birth date and places. 
    /// </summary>
    [ProtoContract]
    public class ProtoPlayer
    {
        [ProtoMember(1, IsRequired = true)]
        public long playerID;

        [ProtoMember(2, IsRequired = true)]
        public string playerName;

        [ProtoMember(3, IsRequired = true)]
        public byte gender;

        /// <summary>
        /// Fields 4 to 8 stay declared so that older saves holding them still deserialize; their
        /// numbers must not be reused.
        /// </summary>
        [Obsolete("We don't collect or store personal data")]
        [ProtoMember(4, IsRequired = false)]
        [DefaultValue(0)]
        public int birthYear;

        [Obsolete("We don't collect or store personal data")]
        [ProtoMember(5, IsRequired = false)]
        [DefaultValue(null)]
        public string firstName;

        [Obsolete("We don't collect or store personal data")]
        [ProtoMember(6, IsRequired = false)]
        [DefaultValue(null)]
        public string surName;

        [Obsolete("We don't collect or store personal data")]
        [ProtoMember(7, IsRequired = false)]
        [DefaultValue(null)]
        public string birthPlace;

        [Obsolete("We don't collect or store personal data")]
        [ProtoMember(8, IsRequired = false)]
        [DefaultValue(0)]
        public long birthDate;

        /// <summary>
        /// Only true is written, since false matches the DefaultValue.
        /// </summary>
        [ProtoMember(9, IsRequired = false)]
        [DefaultValue(false)]
        public bool excludeFromAnalysis = false;

        [ProtoMember(10, IsRequired = false)]
        [DefaultValue(0)]
        public long timeStamp;

        /// <summary>
        /// Kept for older saves; ProtoPlayerProgress has its own graphoPoints as field 6.
        /// </summary>
        [Obsolete("Game specific data is stored in player's game data")]
        [ProtoMember(11, IsRequired = false)]
        [DefaultValue(0)]
        public long graphoPoints;

        [ProtoMember(12, IsRequired = false)]
        [DefaultValue(null)]
        public string additionalText;

        [ProtoMember(13, IsRequired = false)]
        [DefaultValue(0)]
        public long created;

        [ProtoMember(14, IsRequired = false)]
        [DefaultValue(0)]
        public long localPlayerID;

        [ProtoMember(15, IsRequired = false)]
        [DefaultValue(null)]
        public string passCode;

        [ProtoMember(16, IsRequired = false)]
        [DefaultValue(false)]
        public bool isShared;
    }
#endregion

#region Progress
    [ProtoContract]
    public class ProtoPlayerProgressSummary
    {
        [ProtoMember(1, IsRequired = true)]
        public long totalPlayTime;
    }

    [ProtoContract]
    public class ProtoPlayerProgress
    {
        [ProtoMember(1, IsRequired = true)]
        public long playerID;
        [ProtoMember(2, IsRequired = true)]
        public int coinCount;
        [ProtoMember(3, IsRequired = true)]
        public long timeStamp;

        /// <summary>
        /// Marked required, but as a repeated field a null or empty list writes nothing, so it can
        /// load back as null.
        /// </summary>
        [ProtoMember(4, IsRequired = true)]
        public List<ProtoPlayerProgressData> progressData;
        [ProtoMember(5, IsRequired = false)]
        [DefaultValue(null)]
        public ProtoPlayedLevels playedLevels;
        [ProtoMember(6, IsRequired = false)]
        [DefaultValue(0)]
        public long graphoPoints;
    }
    
    [ProtoContract]
    public class ProtoPlayerProgressData
    {
        /// <summary>
        /// Each entry carries an ID, a type byte and raw bytes, which this contract stores without
        /// interpreting.
        /// </summary>
        [ProtoMember(1, IsRequired = true)] 
        public ushort progressID;
        [ProtoMember(2, IsRequired = true)] 
        public byte dataType;     
        [ProtoMember(3, IsRequired = true)]
        public byte[] bytes;
    }

    [ProtoContract]
    public class ProtoPlayedLevels
    {
        /// <summary>
        /// The dictionary key and each value's levelName are stored separately, and nothing here
        /// keeps them equal.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public Dictionary<string, ProtoPlayedLevel> levels;
    }

    [ProtoContract]
    public class ProtoPlayedLevel
    {
        [ProtoMember(1, IsRequired=true)]
        public string levelName;
        [ProtoMember(2, IsRequired=true)]
        public short timesTried;
        [ProtoMember (3, IsRequired=true)]
        public short timesPassedOrSkipped;

        /// <summary>
        /// The constructor creates this list empty and protobuf-net appends into it, so a level
        /// saved without results loads with an empty list rather than null.
        /// </summary>
        [ProtoMember (4, IsRequired=true)]
        public List<ProtoPlayedLevelResult> levelResults = new List<ProtoPlayedLevelResult>();
    }

    [ProtoContract]
    public class ProtoPlayedLevelResult
    {
        [ProtoMember (1, IsRequired=true)]
        public long timeStamp;
        [ProtoMember(2, IsRequired = true)]
        public short correct;
        [ProtoMember(3, IsRequired = true)]
        public short wrong;

        /// <summary>
        /// protobuf-net needs this parameterless constructor to create instances when reading.
        /// </summary>
        public ProtoPlayedLevelResult ()
		{
		}

        public ProtoPlayedLevelResult(short correct, short wrong, long time)
		{
		this.correct = correct;
		this.wrong = wrong;
		this.timeStamp = time;
		}

        /// <summary>
        /// Not a ProtoMember, so it is computed on every access and never saved; it yields a ratio
        /// from 0 to 1, not a percent: correct 3 and wrong 1 give 3 / 4 = 0.75.
        /// </summary>
        public float Percentage
        {
            get
            {
                // The shorts are summed as int, so the total cannot overflow short; a zero or
                // negative total returns 0 instead of dividing by zero.
                int a = correct + wrong;
                if (a <= 0)
                    return 0.0f;
                else
                    return  correct / (float)a;
            }
        }
    }
    

#endregion

#region Sticker book

    [ProtoContract]
    public class ProtoStickerBook
    {
        [ProtoMember(1, IsRequired=true)]
        public List<ProtoStickerBookPage> pages;
        [ProtoMember(2, IsRequired = false)]
        public List<int> availableStickers;


        [ProtoContract]
        public class ProtoStickerBookPage
        {
            [ProtoMember(1, IsRequired = true)]
            public string pageBackground;
            [ProtoMember(2, IsRequired = true)]
            public List<ProtoSticker> stickers;
        }

        [ProtoContract]
        public class ProtoSticker
        {
            /// <summary>
            /// Kept so that older saves with names still read, while stickerID holds the required
            /// identifier.
            /// </summary>
            [Obsolete]
            [ProtoMember(1, IsRequired = false)]
            public string stickerName;
            [ProtoMember(2, IsRequired = true)]
            public ProtoVector3 position;
            [ProtoMember(3, IsRequired = true)]
            public int stickerID;
        }   
    }
#endregion

#region Progress overview

    [ProtoContract]
    public class ProtoProgressOverview
    {
        [ProtoMember(1, IsRequired = false)]
        public byte[] playerPicture;
        [ProtoMember(2, IsRequired = false)]
        public long totalPlayTime;
        [ProtoMember(3, IsRequired = false)]
        public long totalLevelTime;
        [Obsolete("Instead store number of correct and total trials in varyingData, so they can be updated easily")]
        [ProtoMember(4, IsRequired = false)]
        public float totalCorrectPercentage;
        [ProtoMember(5, IsRequired = false)]
        public long timeStamp;
        [ProtoMember(6, IsRequired = false)]
        public Dictionary<string, string> stringsMap;
        /// <summary>
        /// 0 is not written, so saves without this field read as version 0.
        /// </summary>
        [ProtoMember(7, IsRequired = false)]
        [DefaultValue(0)]
        public int playerStatsDataVersion;
        /// <summary>
        /// Values are raw bytes per string key, and the contract fixes no encoding for them.
        /// </summary>
        [ProtoMember(8, IsRequired = false)]
        [DefaultValue(null)]
        public Dictionary<string, byte[]> varyingData;
    }

#endregion

}
