/*
 * Defines the byte tags and interfaces of the game's own binary serialization. DataType tags a
 * value's kind, GraphoSerializableID identifies a top-level saved object, and both interfaces pair
 * Serialize with Deserialize over byte arrays.
 */
namespace QuateVia.GraphoTools.serialization
{
    public enum CustomSerializationType : byte
    {
        MAP_LEVEL_HISTORY = 11,
        GRID_COORDINATE = 14,
    }

    /// <summary>
    /// Each tag fits in one byte; OTHER_OBJECT sits apart at 127.
    /// </summary>
    public enum DataType : byte
    {
        BYTE = 1,
        BOOL = 2,
        INT = 3,
        FLOAT = 4,
        DOUBLE = 5,
        STRING = 6,
        CUSTOM = 7,
        LIST = 8,
        DICTIONARY = 9,
        SHORT = 10,
        LONG = 11,
        GRAPHO_SERIALIZABLE = 12,
        PROTOBUF = 13,
        RAW_BYTES = 14,
        ARRAY = 15,
        ENUM = 16,
        OTHER_OBJECT = 127,
    }

    /// <summary>
    /// Number 5 is unassigned.
    /// </summary>
    public enum GraphoSerializableID : byte
    {
        PlayerInventory = 1,
        ShopInventoryProgress = 2,
        Player = 3,
        PlayerProgress = 4,
        AnalysisData = 6,
        AvatarSettings = 7,
        PlayedLevels = 8,
        StickerBook = 9,
        PlayerGroup = 10,
        PlayerProgressOverview = 11,
        PlayerAlerts = 12,
        AdventureState = 13,
    }

    internal interface ICustomSerializable
    {
        byte[] Serialize();
        void Deserialize(byte[] data);
        CustomSerializationType GetCustomSerializationType();
    }

    public interface IGraphoSerializable
    {
        GraphoSerializableID GetSerializableID();
        byte[] Serialize();
        void Deserialize(byte[] bytes);
    }
}
