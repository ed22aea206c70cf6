/*
 * Encodes and decodes the save records in the protobuf wire format through a protobuf-net
 * TypeModel that uses explicit per-type readers and writers. GetKeyImpl maps each supported
 * runtime type to an integer key through knownTypes. Serialize and Deserialize switch on that key
 * and pass the object to the matching static Write or Read overload. Nested messages are framed
 * with StartSubItem/EndSubItem tokens. Each Read overload merges into the instance it is given, or
 * creates and registers one with NoteObject when given null. A key/value pair is written as a
 * small message of its own, with the key as field 1 and the value as field 2.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006
public sealed partial class SaveDataSerializer : global::ProtoBuf.Meta.TypeModel
{
    /// <summary>
    /// Returns the key that protobuf-net later passes to Serialize and Deserialize for this type,
    /// or -1 when knownTypes has no entry for it. Each key stored in knownTypes must equal the case
    /// number of the same type in both switches below. If the two disagree, the cast in the chosen
    /// case throws an InvalidCastException, or the wrong reader is picked.
    /// </summary>
    protected override int GetKeyImpl(global::System.Type type)
    {
        if (knownTypes.TryGetValue(type, out var key)) return key;
        return -1;
    }

    /// <summary>
    /// Casts the boxed value to the type bound to the key and hands it to that type's Write
    /// overload. A key outside 0 to 38 matches no case, so nothing is written for it.
    /// </summary>
    protected override void Serialize(int key, object value, global::ProtoBuf.ProtoWriter dest)
    {
        switch (key)
        {
            // Cases 0 to 28 and 37 to 38 are message types, and cases 29 to 36 are KeyValuePair
            // structs. The cast for a struct unboxes, so the boxed value must be that exact pair
            // type.
            case 0: Write((global::QuateVia.Protobuf.GameObject.ProtoVector3) value, dest); break;
            case 1: Write((global::QuateVia.Protobuf.GameObject.ProtoQuaternion) value, dest); break;
            case 2: Write((global::QuateVia.Protobuf.Player.ProtoAvatarSettings) value, dest); break;
            case 3: Write((global::QuateVia.Protobuf.Player.ProtoPlayer) value, dest); break;
            case 4: Write((global::QuateVia.Protobuf.Player.ProtoPlayerProgress) value, dest); break;
            case 5: Write((global::QuateVia.Protobuf.Player.ProtoPlayerProgressData) value, dest); break;
            case 6: Write((global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary) value, dest); break;
            case 7: Write((global::QuateVia.Protobuf.Player.ProtoPlayerGroup) value, dest); break;
            case 8: Write((global::QuateVia.Protobuf.Player.ProtoProgressOverview) value, dest); break;
            case 9: Write((global::QuateVia.Protobuf.User.ProtoUser) value, dest); break;
            case 10: Write((global::QuateVia.Protobuf.User.ProtoUsersSave) value, dest); break;
            case 11: Write((global::QuateVia.Protobuf.User.ProtoUserAutoLogin) value, dest); break;
            case 12: Write((global::QuateVia.Protobuf.User.ProtoPlayerGroupRights) value, dest); break;
            case 13: Write((global::QuateVia.Protobuf.Analysis.ProtoAnalysisData) value, dest); break;
            case 14: Write((global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge) value, dest); break;
            case 15: Write((global::QuateVia.Protobuf.Analysis.ProtoDistractorData) value, dest); break;
            case 16: Write((global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge) value, dest); break;
            case 17: Write((global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState) value, dest); break;
            case 18: Write((global::QuateVia.Protobuf.Analysis.ProtoModuleTime) value, dest); break;
            case 19: Write((global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData) value, dest); break;
            case 20: Write((global::QuateVia.Protobuf.Player.ProtoPlayedLevels) value, dest); break;
            case 21: Write((global::QuateVia.Protobuf.Player.ProtoPlayedLevel) value, dest); break;
            case 22: Write((global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult) value, dest); break;
            case 23: Write((global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive) value, dest); break;
            case 24: Write((global::QuateVia.Protobuf.Logging.ProtoMiniLog) value, dest); break;
            case 25: Write((global::QuateVia.Protobuf.Logging.ProtoMiniLogTrial) value, dest); break;
            case 26: Write((global::QuateVia.Protobuf.ProtoTimedAvatarScaler) value, dest); break;
            case 27: Write((global::QuateVia.Protobuf.ProtoShopProgress) value, dest); break;
            case 28: Write((global::QuateVia.Protobuf.Player.ProtoStickerBook) value, dest); break;
            // Pairs are written by value, so the caller's boxed pair is never changed by writing
            // it.
            case 29: Write((global::System.Collections.Generic.KeyValuePair<string, string>) value, dest); break;
            case 30: Write((global::System.Collections.Generic.KeyValuePair<string, byte[]>) value, dest); break;
            case 31: Write((global::System.Collections.Generic.KeyValuePair<long, global::QuateVia.Protobuf.User.ProtoUser>) value, dest); break;
            case 32: Write((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoModuleTime>) value, dest); break;
            case 33: Write((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge>) value, dest); break;
            case 34: Write((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>) value, dest); break;
            case 35: Write((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>) value, dest); break;
            case 36: Write((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>) value, dest); break;
            case 37: Write((global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage) value, dest); break;
            case 38: Write((global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker) value, dest); break;
        }
    }
    /// <summary>
    /// Returns the object that was read, which may be a new instance rather than the one passed in,
    /// so callers must use the returned value. An unrecognised key returns null without consuming
    /// any input.
    /// </summary>
    protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source)
    {
        switch (key)
        {
            case 0: return Read((global::QuateVia.Protobuf.GameObject.ProtoVector3)value, source);
            case 1: return Read((global::QuateVia.Protobuf.GameObject.ProtoQuaternion)value, source);
            case 2: return Read((global::QuateVia.Protobuf.Player.ProtoAvatarSettings)value, source);
            case 3: return Read((global::QuateVia.Protobuf.Player.ProtoPlayer)value, source);
            case 4: return Read((global::QuateVia.Protobuf.Player.ProtoPlayerProgress)value, source);
            case 5: return Read((global::QuateVia.Protobuf.Player.ProtoPlayerProgressData)value, source);
            case 6: return Read((global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary)value, source);
            case 7: return Read((global::QuateVia.Protobuf.Player.ProtoPlayerGroup)value, source);
            case 8: return Read((global::QuateVia.Protobuf.Player.ProtoProgressOverview)value, source);
            case 9: return Read((global::QuateVia.Protobuf.User.ProtoUser)value, source);
            case 10: return Read((global::QuateVia.Protobuf.User.ProtoUsersSave)value, source);
            case 11: return Read((global::QuateVia.Protobuf.User.ProtoUserAutoLogin)value, source);
            case 12: return Read((global::QuateVia.Protobuf.User.ProtoPlayerGroupRights)value, source);
            case 13: return Read((global::QuateVia.Protobuf.Analysis.ProtoAnalysisData)value, source);
            case 14: return Read((global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge)value, source);
            case 15: return Read((global::QuateVia.Protobuf.Analysis.ProtoDistractorData)value, source);
            case 16: return Read((global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge)value, source);
            case 17: return Read((global::QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)value, source);
            // The null test exists because casting a null object to a value type throws
            // NullReferenceException on unboxing. With no existing value, the reader starts from
            // default instead.
            case 18: return value == null ? Read((global::QuateVia.Protobuf.Analysis.ProtoModuleTime)default, source)
                : Read((global::QuateVia.Protobuf.Analysis.ProtoModuleTime)value, source);
            case 19: return Read((global::QuateVia.Protobuf.Analysis.ProtoKnowledgeData)value, source);
            case 20: return Read((global::QuateVia.Protobuf.Player.ProtoPlayedLevels)value, source);
            case 21: return Read((global::QuateVia.Protobuf.Player.ProtoPlayedLevel)value, source);
            case 22: return Read((global::QuateVia.Protobuf.Player.ProtoPlayedLevelResult)value, source);
            case 23: return Read((global::QuateVia.Protobuf.Logging.ProtoMiniLogArchive)value, source);
            case 24: return Read((global::QuateVia.Protobuf.Logging.ProtoMiniLog)value, source);
            case 25: return Read((global::QuateVia.Protobuf.Logging.ProtoMiniLogTrial)value, source);
            case 26: return Read((global::QuateVia.Protobuf.ProtoTimedAvatarScaler)value, source);
            case 27: return Read((global::QuateVia.Protobuf.ProtoShopProgress)value, source);
            case 28: return Read((global::QuateVia.Protobuf.Player.ProtoStickerBook)value, source);
            // Pairs 29 to 36 are structs, so each is guarded the same way. A null input reads into
            // default(KeyValuePair), whose key and value both start as their defaults.
            case 29: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, string>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, string>)value, source);
            case 30: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, byte[]>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, byte[]>)value, source);
            case 31: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<long, global::QuateVia.Protobuf.User.ProtoUser>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<long, global::QuateVia.Protobuf.User.ProtoUser>)value, source);
            case 32: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoModuleTime>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoModuleTime>)value, source);
            case 33: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge>)value, source);
            case 34: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>)value, source);
            case 35: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>)value, source);
            case 36: return value == null ? Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>)default, source)
                : Read((global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>)value, source);
            case 37: return Read((global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage)value, source);
            case 38: return Read((global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker)value, source);
            // Any key not listed returns null. A caller that expects an object back has to handle
            // that case.
            default: return null;
        }
    }

    /// <summary>
    /// A null key or value is simply omitted from the output. For example, a pair ("a", null)
    /// writes only field 1: tag byte 10, length 1, then 'a'. A pair with both parts null writes
    /// zero bytes, and it reads back with the defaults that Read started from.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge> obj, global::ProtoBuf.ProtoWriter dest)
    {
        var key = obj.Key;
        if (key != default)
        {
            // Wire type String marks the field as length-delimited, which here is a UTF-8 string.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(key, dest);
        }
        var value = obj.Value;
        if (value != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            // The token from StartSubItem must be passed to the matching EndSubItem so the writer
            // can close the value's length-prefixed frame. Without that pairing, later fields
            // would be framed wrongly.
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(value, dest);
            Write(value, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }


    /// <summary>
    /// A KeyValuePair cannot be changed after it is built. The reader therefore gathers the key and
    /// value into locals, then builds a new pair at the end. Fields arrive in any order, and if a
    /// field number repeats, the last occurrence wins.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge> Read(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge> obj, global::ProtoBuf.ProtoReader source)
    {
        string _key = obj.Key;
        global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge _value = obj.Value;
        int field;
        // The loop stops when ReadFieldHeader returns 0 or less. Inside a sub-item, that means the
        // end of the pair's frame has been reached.
        while ((field = source.ReadFieldHeader()) > 0) switch (field)
            {
                case 1:
                    {
                        var tmp = source.ReadString();
                        // A string that reads as null leaves the earlier key unchanged.
                        if (tmp != default) _key = tmp;
                        break;
                    }
                case 2:
                    {
                        var tmp = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        // The current value is passed in, so the nested reader merges into it
                        // rather than starting fresh. Fields missing from the stream keep the
                        // values they already had.
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(tmp, source);
                        // The merged result replaces _value only when it is non-null.
                        if (sub != default) _value = sub;
                        break;
                    }
                // Unknown field numbers are skipped rather than rejected. Data written with extra
                // fields can still be read, and those fields are dropped.
                default:
                    source.SkipField();
                    break;
            }
        // The pair is rebuilt even when no field was read. An empty frame therefore returns a pair
        // equal to the input.
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge>(_key, _value);
        return obj;
    }
    /// <summary>
    /// Same layout as the ProtoItemKnowledge pair: the key is field 1 and the value is a
    /// length-delimited field 2. Each part is written only when it is not null.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> obj, global::ProtoBuf.ProtoWriter dest)
    {
        var key = obj.Key;
        if (key != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(key, dest);
        }
        var value = obj.Value;
        if (value != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(value, dest);
            Write(value, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }


    /// <summary>
    /// Reads like the ProtoItemKnowledge pair. The last key wins, the value is merged into the
    /// incoming one, and unknown fields are skipped.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> Read(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> obj, global::ProtoBuf.ProtoReader source)
    {
        string _key = obj.Key;
        global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge _value = obj.Value;
        int field;
        while ((field = source.ReadFieldHeader()) > 0) switch (field)
            {
                case 1:
                    {
                        var tmp = source.ReadString();
                        if (tmp != default) _key = tmp;
                        break;
                    }
                case 2:
                    {
                        var tmp = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(tmp, source);
                        if (sub != default) _value = sub;
                        break;
                    }
                default:
                    source.SkipField();
                    break;
            }
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>(_key, _value);
        return obj;
    }
    /// <summary>
    /// Writes the pair whose value is a ProtoDistractorData, using the same two-field layout and
    /// the same rule of skipping null parts.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> obj, global::ProtoBuf.ProtoWriter dest)
    {
        var key = obj.Key;
        if (key != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(key, dest);
        }
        var value = obj.Value;
        if (value != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(value, dest);
            Write(value, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }


    /// <summary>
    /// Rebuilds the ProtoDistractorData pair from locals. A missing field keeps what the incoming
    /// pair held.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> Read(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData> obj, global::ProtoBuf.ProtoReader source)
    {
        string _key = obj.Key;
        global::QuateVia.Protobuf.Analysis.ProtoDistractorData _value = obj.Value;
        int field;
        while ((field = source.ReadFieldHeader()) > 0) switch (field)
            {
                case 1:
                    {
                        var tmp = source.ReadString();
                        if (tmp != default) _key = tmp;
                        break;
                    }
                case 2:
                    {
                        var tmp = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(tmp, source);
                        if (sub != default) _value = sub;
                        break;
                    }
                default:
                    source.SkipField();
                    break;
            }
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>(_key, _value);
        return obj;
    }
    /// <summary>
    /// Writes the pair whose value is a ProtoPlayedLevel. The key is field 1 and the nested level
    /// is field 2.
    /// </summary>
    private static void Write(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> obj, global::ProtoBuf.ProtoWriter dest)
    {
        var key = obj.Key;
        if (key != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(key, dest);
        }
        var value = obj.Value;
        if (value != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(value, dest);
            Write(value, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
    }


    /// <summary>
    /// Reads the ProtoPlayedLevel pair. The nested level is merged into the incoming value, and a
    /// new pair is returned.
    /// </summary>
    private static global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> Read(global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel> obj, global::ProtoBuf.ProtoReader source)
    {
        string _key = obj.Key;
        global::QuateVia.Protobuf.Player.ProtoPlayedLevel _value = obj.Value;
        int field;
        while ((field = source.ReadFieldHeader()) > 0) switch (field)
            {
                case 1:
                    {
                        var tmp = source.ReadString();
                        if (tmp != default) _key = tmp;
                        break;
                    }
                case 2:
                    {
                        var tmp = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(tmp, source);
                        if (sub != default) _value = sub;
                        break;
                    }
                default:
                    source.SkipField();
                    break;
            }
        obj = new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>(_key, _value);
        return obj;
    }
    /// <summary>
    /// The page must not be null, because GetType on a null reference throws before anything is
    /// written.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage obj, global::ProtoBuf.ProtoWriter dest)
    {
        // Only the exact page type is accepted. A derived instance is passed to
        // ThrowUnexpectedSubtype instead of being written as if it were the base type, because the
        // writer knows only the base type's fields.
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage)) ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage), obj.GetType());
        global::System.String pageBackground = obj.pageBackground;
        // A null background writes nothing. On reading, it leaves the page's existing background
        // as it was.
        if (pageBackground != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(pageBackground, dest);
        }
        global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker> stickers = obj.stickers;
        // Each sticker becomes its own field 2 entry, each with its own length prefix; none is
        // packed. A null list writes no entries, and so does an empty one. Both read back without
        // touching obj.stickers.
        if (stickers != default)
        {
            var items = stickers;
            foreach (var item in items)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
                var token = global::ProtoBuf.ProtoWriter.StartSubItem(item, dest);
                Write(item, dest);
                global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
    }


    /// <summary>
    /// Creates the page only once the first field header is seen, or at the end if there are none.
    /// NoteObject registers the new instance with the reader. An empty message still returns a new,
    /// non-null page.
    /// </summary>
    private static global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage Read(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage obj, global::ProtoBuf.ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0) switch (field)
            {
                case 1:
                    // Field 1 repeated means the last background string read is kept.
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage(), source);
                    {
                        string text = source.ReadString();
                        if (text != default) obj.pageBackground = text;
                    }
                    break;
                case 2:
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage(), source);
                    {
                        // Adds to the page's existing sticker list instead of replacing it. For
                        // example, a page that already holds 1 sticker and reads 2 encoded
                        // stickers ends with 3.
                        var list = obj.stickers;
                        var assigned = list;
                        // A new list is made only when the page has none.
                        if (list is null) list = new global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker>();
                        int fieldNumber = source.FieldNumber;
                        // Reads one whole run of consecutive field 2 entries in a single pass.
                        // TryReadFieldHeader consumes the next header only when it carries the
                        // same field number. Otherwise the loop ends with that header left for the
                        // outer loop.
                        do
                        {
                            var target = list;
                            var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                            // Each sticker is read from default, so every entry becomes a new
                            // object rather than a merge into an earlier one.
                            var sticker = Read(default(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker), source);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                            target.Add(sticker);
                        } while (source.TryReadFieldHeader(fieldNumber));
                        // When the existing list was reused, the stickers were added in place and
                        // no assignment is needed. Only a newly made list is stored back on the
                        // page. If field 2 entries come again after another field, this case runs
                        // again and adds to that same list.
                        assigned = ReferenceEquals(assigned, list) ? default : list;
                        if (assigned != default) obj.stickers = assigned;
                    }
                    break;
                default:
                    // Unknown fields are skipped. The page is still created first, so a message
                    // that has only unknown fields still returns an instance.
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage(), source);
                    source.SkipField();
                    break;
            }
        // Covers the input that has no fields at all, so the method never returns null.
        if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage(), source);
        return obj;
    }
    /// <summary>
    /// The sticker must be non-null and of the exact ProtoSticker type. A derived instance is
    /// passed to ThrowUnexpectedSubtype, as with the page.
    /// </summary>
    private static void Write(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker obj, global::ProtoBuf.ProtoWriter dest)
    {
        if (obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker)) ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker), obj.GetType());
        global::System.String stickerName = obj.stickerName;
        if (stickerName != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, dest);
            global::ProtoBuf.ProtoWriter.WriteString(stickerName, dest);
        }
        global::QuateVia.Protobuf.GameObject.ProtoVector3 position = obj.position;
        // A null position is omitted. When present, the position is written as a nested message
        // framed by a sub-item token, through the ProtoVector3 Write overload.
        if (position != default)
        {
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, dest);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(position, dest);
            Write(position, dest);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        // Unlike the name and position, stickerID is always written, even when it is 0. For
        // example, an ID of 5 is written as the tag byte 24 followed by 5. A negative ID written
        // with WriteInt32 as a varint takes ten bytes.
        int stickerID = obj.stickerID;
        global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, dest);
        global::ProtoBuf.ProtoWriter.WriteInt32(stickerID, dest);
    }


    /// <summary>
    /// Merges into the given sticker, or creates one lazily the same way the page reader does. A
    /// missing field keeps the sticker's current value, which for a new sticker is the type's
    /// default.
    /// </summary>
    private static global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker Read(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker obj, global::ProtoBuf.ProtoReader source)
    {
        int field;
        while ((field = source.ReadFieldHeader()) > 0) switch (field)
            {
                case 1:
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker(), source);
                    {
                        global::System.String text = source.ReadString();
                        if (text != default) obj.stickerName = text;
                    }
                    break;
                case 2:
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker(), source);
                    {
                        var current = obj.position;
                        var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        // The existing position is passed in so that nested fields missing from
                        // the stream keep their values. The result is assigned only when it is
                        // non-null.
                        var read = Read(current, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                        var position = read;
                        if (position != default) obj.position = position;
                    }
                    break;
                case 3:
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker(), source);
                    {
                        int stickerId = source.ReadInt32();
                        // The ID is assigned on every occurrence, so with repeated field 3 entries
                        // the last one read is kept.
                        obj.stickerID = stickerId;
                    }
                    break;
                default:
                    if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker(), source);
                    source.SkipField();
                    break;
            }
        // Ensures a sticker with no fields still comes back as a new instance rather than null.
        if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker(), source);
        return obj;
    }
}
#pragma warning restore CS1591, CS0612, CS3021, IDE1006
