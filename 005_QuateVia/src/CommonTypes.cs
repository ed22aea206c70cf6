/*
 * Declares shared value types, enums, delegates and interfaces used across the game: card
 * categories and features, tutorial keys, lighting data, level sets, save and serialization
 * contracts, and callback signatures. None of it holds logic; what these types mean in play is set
 * by the code that uses them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;

[Serializable]
public struct AlertIconInfo
{
    public Sprite icon;
    public Color color;
}

/// <summary>
/// Each value is a single bit, so values combine; for example, INVENTORY | WEARABLE is 24.
/// </summary>
[Flags]
public enum CardCategory
{
    MAP = 1,
    INGAME = 2,
    USE_ON_ACQUIRE = 4,
    INVENTORY = 8,
    WEARABLE = 16,
    PETS = 32,
    COLORS = 64,
    DECORATION = 128,
    PLAY_TABLE = 256,
    GameMisc = 512,
    AVATAR = 1024,
    FREE = 2048,
    NONE = 0,
    ALL = MAP | INGAME | USE_ON_ACQUIRE | INVENTORY | WEARABLE | PETS | COLORS | DECORATION | PLAY_TABLE | GameMisc | AVATAR | FREE,
    All = ALL,
}

/// <summary>
/// Each feature is its own bit, and 8192 and 16384 are unassigned.
/// </summary>
[Flags]
public enum CardFeature
{
    AvatarColor = 1,
    AvatarScaler = 2,
    AvatarHair = 4,
    AvatarClothing = 8,
    AvatarClothingHead = 16,
    AvatarClothingTorso = 32,
    AvatarClothingHands = 64,
    AvatarClothingLegs = 128,
    AvatarClothingFeet = 256,
    AvatarWearableItem = 512,
    CosmeticFluff = 1024,
    PossibleReward = 2048,
    MapExtra = 4096,
    NotForSale = 32768,
    Colorable = 65536,
    ALL = 0x1FFFF,
    All = ALL,
}

public enum CardPermanentType
{
    NOT_PERMANENT = 0,
    PERMANENT = 1,
    PERMANENT_HIDDEN = 2,
}

/// <summary>
/// Values are spaced by tens, with TRASH at 5, so numeric comparison follows the listed order.
/// </summary>
public enum CardPriceCategory
{
    NONE = 0,
    TRASH = 5,
    LOW = 10,
    NORMAL = 20,
    COOL = 30,
    SUPERCOOL = 40,
}

public delegate void ColorChooseListener(Color color);

public enum ContentRegularityType
{
    TYPE_REGULAR = 0,
    TYPE_IRREGULAR_Ä_E = 1,
    TYPE_IRREGULAR_Å_O = 2,
}

public enum GroupRightsType
{
    NONE = 0,
    OWNER = 1,
    MODIFY = 2,
    PLAY = 3,
}

/// <summary>
/// ReadBinary must read the same fields in the same order that WriteBinary wrote them, or a round
/// trip fails.
/// </summary>
public interface IBinarySerializable
{
    void WriteBinary(BinaryWriter writer);
    void ReadBinary(BinaryReader reader);
}

public interface IFreestyleItemKnownCheck
{
    bool IsKnown(string trialName, string itemName);
    void SetKnown(string trialName, string itemName, bool value);
    bool ClearKnowledge(string trialName);
}

public interface IObserver
{
    void Notify(UnityEngine.Object sender);
}

internal interface ISaveablePlayerData
{
    void SaveToDisk(byte[] data);
    Player GetPlayer();
    byte[] Serialize();
}

public interface ITextClickingModule
{
    bool GetRobotClickPosition(out GameObject clickable, out Vector3 clickPos);
    WispTarget GetWispTarget();
}

/// <summary>
/// Being serializable lets Unity store it and show it in the inspector with these tooltips.
/// </summary>
[Serializable]
public struct LevelSet
{
    [Tooltip("Levels file in resources")]
    public TextAsset levelsFile;
    [Tooltip("User visible level set name, e.g. 'Levels for ages 6-8'")]
    public string levelsName;
    [Space]
    public Sprite setIcon;
}

[Serializable]
public struct LightingInfo
{
    public Texture2D[] lightmaps;
    public string[] lightmapResources;
    public Color ambientLightColor;
    public Transform sunLightDirection;
    public Vector3 sunLightDirectionVector;
    public Color sunLightColor;
    public float sunLightIntensity;
    public Vector3 playerLightDirection;
    public Color playerLightColor;
    public float playerLightIntensity;
    public Gradient skyGradient;
    public Color fogColor;
    public GameObject cloudPrefab;
    public Color backgroundColor;
}

public delegate void MenuDelegate(GameObject lastMenu);

public enum PreferredTrajectory
{
    HIGH = 0,
    LOW = 1,
}

public interface DortaLixDistractorGenerator
{
    List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content);
    void trialFinished(string content, TrialResult trialResult);
    int getMaxDistractorsToKnow();
    int getMaxDistractors();
    int getMinDistractors();
}

[Serializable]
public struct StickerData
{
    public Sprite sprite;
    public int id;
}

/// <summary>
/// Stored as a byte; value 3 is unassigned, and the obsolete keys still hold 1 and 9.
/// </summary>
public enum TutorialKey : byte
{
    NONE = 0,
    [Obsolete]
    FirstColorUnlock = 1,
    FirstUsableAcquired = 2,
    FirstWearableAcquired = 4,
    PlayerInventory = 5,
    PlayerAvatarMenu = 6,
    Shop = 7,
    StickerBook = 8,
    [Obsolete]
    ColorsButton = 9,
    TreasureChest = 10,
    StickerShop = 11,
    StickerBookNewPage = 12,
    LevelButton = 13,
    StreamButton = 14,
    EquipToggle = 15,
    FirstPetAcquired = 16,
    PlayerPetsButton = 17,
    FirstColorAcquired = 18,
    ConsumableColorsButton = 19,
}
