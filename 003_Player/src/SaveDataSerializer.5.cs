/*
 * Sets up a fixed table that gives each stored record type, plus the closed KeyValuePair types
 * that hold dictionary entries, its own integer index from 0 to 38. The table lives in a sealed
 * partial class deriving from protobuf-net's TypeModel. It is static and read-only, so it is built
 * once per process when the class is first used and is shared by every instance.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class SaveDataSerializer : TypeModel
{
    /// <summary>
    /// The capacity of 39 equals the number of entries, so the dictionary is filled without
    /// resizing. Indices must stay unique and contiguous. A repeated type in the initializer makes
    /// Add throw ArgumentException while the class initializes, and the class then fails with
    /// TypeInitializationException. Lookups match the exact Type: typeof(ProtoUser) yields 9, while
    /// KeyValuePair&lt;long, ProtoUser&gt; is a separate closed type and yields 31. A derived or
    /// unlisted type has no entry. The nested sticker book page and sticker types sit at 37 and 38,
    /// after the pair types.
    /// </summary>
    private static readonly Dictionary<Type, int> knownTypes = new Dictionary<Type, int>(39)
    {
        { typeof(QuateVia.Protobuf.GameObject.ProtoVector3), 0 },
        { typeof(QuateVia.Protobuf.GameObject.ProtoQuaternion), 1 },
        { typeof(QuateVia.Protobuf.Player.ProtoAvatarSettings), 2 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayer), 3 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayerProgress), 4 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayerProgressData), 5 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayerProgressSummary), 6 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayerGroup), 7 },
        { typeof(QuateVia.Protobuf.Player.ProtoProgressOverview), 8 },
        { typeof(QuateVia.Protobuf.User.ProtoUser), 9 },
        { typeof(QuateVia.Protobuf.User.ProtoUsersSave), 10 },
        { typeof(QuateVia.Protobuf.User.ProtoUserAutoLogin), 11 },
        { typeof(QuateVia.Protobuf.User.ProtoPlayerGroupRights), 12 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData), 13 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoItemKnowledge), 14 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoDistractorData), 15 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge), 16 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState), 17 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoModuleTime), 18 },
        { typeof(QuateVia.Protobuf.Analysis.ProtoKnowledgeData), 19 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayedLevels), 20 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayedLevel), 21 },
        { typeof(QuateVia.Protobuf.Player.ProtoPlayedLevelResult), 22 },
        { typeof(QuateVia.Protobuf.Logging.ProtoMiniLogArchive), 23 },
        { typeof(QuateVia.Protobuf.Logging.ProtoMiniLog), 24 },
        { typeof(QuateVia.Protobuf.Logging.ProtoMiniLogTrial), 25 },
        { typeof(QuateVia.Protobuf.ProtoTimedAvatarScaler), 26 },
        { typeof(QuateVia.Protobuf.ProtoShopProgress), 27 },
        { typeof(QuateVia.Protobuf.Player.ProtoStickerBook), 28 },
        { typeof(System.Collections.Generic.KeyValuePair<string, string>), 29 },
        { typeof(System.Collections.Generic.KeyValuePair<string, byte[]>), 30 },
        { typeof(System.Collections.Generic.KeyValuePair<long, QuateVia.Protobuf.User.ProtoUser>), 31 },
        { typeof(System.Collections.Generic.KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoModuleTime>), 32 },
        { typeof(System.Collections.Generic.KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemKnowledge>), 33 },
        { typeof(System.Collections.Generic.KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>), 34 },
        { typeof(System.Collections.Generic.KeyValuePair<string, QuateVia.Protobuf.Analysis.ProtoDistractorData>), 35 },
        { typeof(System.Collections.Generic.KeyValuePair<string, QuateVia.Protobuf.Player.ProtoPlayedLevel>), 36 },
        { typeof(QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage), 37 },
        { typeof(QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker), 38 },
    };

}
