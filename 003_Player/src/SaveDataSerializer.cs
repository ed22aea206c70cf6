/*
 * Converts four save-data message types to and from protobuf-net's wire format, with one Write and
 * one Read overload per type, chosen by the static type of the argument. Each Write rejects
 * derived types, then emits fields in ascending field-number order, leaving out many zero, false
 * or null values. A value left out on writing is never set on reading, so it keeps whatever value
 * a new object starts with. Each Read loops over field headers until the reader reports none left,
 * creating the target object when first needed and otherwise merging into the instance passed in.
 * Apart from the static knownTypes map, all state flows through the ProtoWriter or ProtoReader
 * passed to each call.
 */
using QuateVia.Protobuf;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.GameObject;

public sealed partial class SaveDataSerializer : ProtoBuf.Meta.TypeModel
{
	/// <summary>
	/// The map pairs a System.Type with an int. Because it is static it is shared by every instance
	/// of this model, and because it is readonly the reference cannot be replaced once assigned.
	/// </summary>
	static readonly System.Collections.Generic.Dictionary<System.Type, int> knownTypes;

	/// <summary>
	/// Writes x, y and z as fields 1 to 3, each as a 4-byte Fixed32 float after its header. A
	/// component equal to 0f is left out, so (0, 2.5, 0) produces only field 2. -0f also compares
	/// equal to 0f and is left out, while NaN compares unequal and is written.
	/// </summary>
	static void Write(QuateVia.Protobuf.GameObject.ProtoVector3 obj, ProtoBuf.ProtoWriter dest)
	{
		// Only the exact ProtoVector3 type is accepted; an instance of any derived type makes
		// ThrowUnexpectedSubtype throw before anything reaches dest.
		if (((object)obj).GetType() != (object)typeof(QuateVia.Protobuf.GameObject.ProtoVector3))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.GameObject.ProtoVector3), ((object)obj).GetType());
		global::System.Single val = obj.x;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
		val = obj.y;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
		val = obj.z;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
	}

	/// <summary>
	/// Reads fields into val, or into a new ProtoVector3 if val is null, until ReadFieldHeader
	/// returns 0 at the end of the message. If a field appears twice in the stream, the later value
	/// overwrites the earlier one.
	/// </summary>
	static ProtoVector3 Read(ProtoVector3 val, ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1:
				// The object is created only when the first field arrives. NoteObject registers it
				// with the reader right after construction, before any of its fields are set.
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoVector3(), source);
				val.x = source.ReadSingle();
				continue;
				case 2:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoVector3(), source);
				val.y = source.ReadSingle();
				continue;
				case 3:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoVector3(), source);
				val.z = source.ReadSingle();
				continue;
				// Unknown field numbers are skipped according to their wire type, so data carrying
				// extra fields still loads. The object is still created here, so that field alone
				// yields a non-null result.
				default:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoVector3(), source);
				source.SkipField();
				continue;
			}
		// An empty message with no fields still yields a new ProtoVector3 rather than null. A val
		// that was passed in is returned unchanged.
		if (object.ReferenceEquals(val, null))
			ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoVector3(), source);
		return val;
	}

	/// <summary>
	/// Uses the same layout as the vector writer, with w added as field 4. Each component is
	/// checked on its own, so the rotation (0, 0, 0, 1) is written as field 4 alone: a one-byte
	/// header plus four bytes, five bytes in total.
	/// </summary>
	static void Write(QuateVia.Protobuf.GameObject.ProtoQuaternion obj, ProtoBuf.ProtoWriter dest)
	{
		if (((object)obj).GetType() != (object)typeof(QuateVia.Protobuf.GameObject.ProtoQuaternion))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.GameObject.ProtoQuaternion), ((object)obj).GetType());
		global::System.Single val = obj.x;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
		val = obj.y;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
		val = obj.z;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
		val = obj.w;
		if (val != 0f)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Fixed32, dest);
			ProtoBuf.ProtoWriter.WriteSingle(val, dest);
		}
	}

	/// <summary>
	/// Mirrors the vector reader. Fields missing from the stream keep the value they had in val or
	/// in the new instance, so in the five-byte example above x, y and z are never assigned.
	/// </summary>
	static ProtoQuaternion Read(ProtoQuaternion val, ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoQuaternion(), source);
				val.x = source.ReadSingle();
				continue;
				case 2:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoQuaternion(), source);
				val.y = source.ReadSingle();
				continue;
				case 3:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoQuaternion(), source);
				val.z = source.ReadSingle();
				continue;
				case 4:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoQuaternion(), source);
				val.w = source.ReadSingle();
				continue;
				default:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoQuaternion(), source);
				source.SkipField();
				continue;
			}
		if (object.ReferenceEquals(val, null))
			ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.GameObject.ProtoQuaternion(), source);
		return val;
	}

	/// <summary>
	/// Fields 1 to 6 are always written, even when zero, so every message carries at least six
	/// fields. Fields 8 to 15 are written only when non-zero, and the repeated field 7 only when it
	/// has items.
	/// </summary>
	static void Write(QuateVia.Protobuf.Player.ProtoAvatarSettings obj, ProtoBuf.ProtoWriter dest)
	{
		if (((object)obj).GetType() != (object)typeof(QuateVia.Protobuf.Player.ProtoAvatarSettings))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Player.ProtoAvatarSettings), ((object)obj).GetType());
		global::System.Int64 val = obj.playerID;
		// playerID is a plain signed 64-bit varint, so a negative ID takes ten bytes on the wire.
		ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt64(val, dest);
		// gender is a byte but goes out as a varint, so values up to 127 take one byte and 128 to
		// 255 take two.
		global::System.Byte val1 = obj.gender;
		ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteByte(val1, dest);
		// Int32 values use plain varint encoding, not zigzag, so a negative prefab ID costs ten
		// bytes on the wire.
		global::System.Int32 val2 = obj.hairColorPrefabID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		val2 = obj.skinColor;
		ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		val2 = obj.clothesColorPrefabID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		val2 = obj.pantsColorPrefabID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		// equippedItems is written unpacked: each entry gets its own field-7 header, so [4, 4]
		// yields two field-7 entries, with duplicates and order kept. A null list and an empty
		// list both write nothing, and a reader cannot tell them apart.
		global::System.Collections.Generic.List<System.Int32> col = obj.equippedItems;
		if (col != null)
		{
			using (System.Collections.Generic.List<System.Int32>.Enumerator en = col.GetEnumerator())
			{
				while (en.MoveNext())
				{
					System.Int32 val3 = en.Current;
					ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.Variant, dest);
					ProtoBuf.ProtoWriter.WriteInt32(val3, dest);
				}
			}
		}
		// From here on, zero counts as absent; reading the message back leaves these fields at
		// their initial values.
		val2 = obj.eyeColorPrefabID;
		if (val2 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		}
		val1 = obj.newAvatarHeadModel;
		if (val1 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteByte(val1, dest);
		}
		val1 = obj.newAvatarEarModel;
		if (val1 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteByte(val1, dest);
		}
		val1 = obj.newAvatarBrowModel;
		if (val1 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteByte(val1, dest);
		}
		val2 = obj.newAvatarSkinColorPrefabID;
		if (val2 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		}
		val2 = obj.hatColorPrefabID;
		if (val2 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		}
		val2 = obj.shoeColorPrefabID;
		if (val2 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		}
		val2 = obj.defaultHairPrefabID;
		if (val2 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(val2, dest);
		}
	}

	/// <summary>
	/// Accepts fields in any order and skips unknown ones. Fields 1 to 6 are handled exactly like 8
	/// to 15; nothing on this side requires them to be present.
	/// </summary>
	static ProtoAvatarSettings Read(ProtoAvatarSettings val, ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.playerID = source.ReadInt64();
				continue;
				case 2:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.gender = source.ReadByte();
				continue;
				case 3:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.hairColorPrefabID = source.ReadInt32();
				continue;
				case 4:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.skinColor = source.ReadInt32();
				continue;
				case 5:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.clothesColorPrefabID = source.ReadInt32();
				continue;
				case 6:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.pantsColorPrefabID = source.ReadInt32();
				continue;
				case 7:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				{
					// col holds the list being filled, and cols remembers the original reference
					// so the code can tell afterwards whether a new list had to be made.
					global::System.Collections.Generic.List<System.Int32> col = val.equippedItems;
					global::System.Collections.Generic.List<System.Int32> cols = (col);
					// If equippedItems is null, a fresh list is used; otherwise new items are
					// appended to the existing ones. Reading a stream holding 7:2 and 7:3 into a
					// val whose list is [1] gives [1, 2, 3].
					col = (col == null ? new global::System.Collections.Generic.List<System.Int32>() : col);
					// Both encodings of a repeated int are accepted. A varint wire type means the
					// unpacked form this class writes, and the String (length-delimited) wire type
					// means a packed block.
					if (source.WireType != ProtoBuf.WireType.String)
					{
						// The current field number is kept so that TryReadFieldHeader consumes the
						// next header only when it is field 7 again. Any other header is left for
						// the outer loop.
						int fieldNumber2 = source.FieldNumber;
						do
							col.Add(source.ReadInt32());
						while (source.TryReadFieldHeader(fieldNumber2));
					}
					else
					{
						// StartSubItem limits reading to the packed block's length, and
						// HasSubValue stays true while bytes remain inside it. EndSubItem must
						// close the token before the outer loop resumes.
						ProtoBuf.SubItemToken st = ProtoBuf.ProtoReader.StartSubItem(source);
						while (ProtoBuf.ProtoReader.HasSubValue(ProtoBuf.WireType.Variant, source))
							col.Add(source.ReadInt32());
						ProtoBuf.ProtoReader.EndSubItem(st, source);
					}
					// cols ends up null when items were appended to the list val already had, and
					// holds the new list otherwise. The property is therefore assigned only when
					// it was null before.
					cols = (object.ReferenceEquals(cols, col) ? null : col);
					if (cols != null)
						val.equippedItems = cols;
				}
				continue;
				case 8:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.eyeColorPrefabID = source.ReadInt32();
				continue;
				case 9:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.newAvatarHeadModel = source.ReadByte();
				continue;
				case 10:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.newAvatarEarModel = source.ReadByte();
				continue;
				case 11:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.newAvatarBrowModel = source.ReadByte();
				continue;
				case 12:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.newAvatarSkinColorPrefabID = source.ReadInt32();
				continue;
				case 13:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.hatColorPrefabID = source.ReadInt32();
				continue;
				case 14:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.shoeColorPrefabID = source.ReadInt32();
				continue;
				case 15:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				val.defaultHairPrefabID = source.ReadInt32();
				continue;
				default:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
				source.SkipField();
				continue;
			}
		if (object.ReferenceEquals(val, null))
			ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoAvatarSettings(), source);
		return val;
	}

	/// <summary>
	/// playerID and gender are always written. Strings are written whenever they are non-null,
	/// numbers are left out when zero, and booleans are left out when false.
	/// </summary>
	static void Write(QuateVia.Protobuf.Player.ProtoPlayer obj, ProtoBuf.ProtoWriter dest)
	{
		if (((object)obj).GetType() != (object)typeof(QuateVia.Protobuf.Player.ProtoPlayer))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Player.ProtoPlayer), ((object)obj).GetType());
		global::System.Int64 val = obj.playerID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt64(val, dest);
		// Strings go out as length-prefixed UTF-8. An empty string is still sent as a zero-length
		// field and reads back as empty, while null is omitted and leaves the reader's value
		// untouched.
		global::System.String val1 = obj.playerName;
		if (val1 != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(val1, dest);
		}
		global::System.Byte val2 = obj.gender;
		ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteByte(val2, dest);
		// birthYear 0 is treated as absent and never written.
		global::System.Int32 val3 = obj.birthYear;
		if (val3 != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(val3, dest);
		}
		val1 = obj.firstName;
		if (val1 != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(val1, dest);
		}
		val1 = obj.surName;
		if (val1 != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(val1, dest);
		}
		val1 = obj.birthPlace;
		if (val1 != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(val1, dest);
		}
		// birthDate, timeStamp, graphoPoints, created and localPlayerID share this Int64 local,
		// and each is omitted when it equals 0L.
		global::System.Int64 val4 = obj.birthDate;
		if (val4 != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(val4, dest);
		}
		// Booleans are written only when true, so false never appears on the wire and a reader
		// leaves the field at the instance's initial value.
		global::System.Boolean val5 = obj.excludeFromAnalysis;
		if (val5)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteBoolean(val5, dest);
		}
		val4 = obj.timeStamp;
		if (val4 != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(val4, dest);
		}
		val4 = obj.graphoPoints;
		if (val4 != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(val4, dest);
		}
		val1 = obj.additionalText;
		if (val1 != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(val1, dest);
		}
		val4 = obj.created;
		if (val4 != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(val4, dest);
		}
		val4 = obj.localPlayerID;
		if (val4 != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(val4, dest);
		}
		val1 = obj.passCode;
		if (val1 != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(val1, dest);
		}
		val5 = obj.isShared;
		if (val5)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(16, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteBoolean(val5, dest);
		}
	}

	/// <summary>
	/// Strings are read into one shared local and assigned only when non-null, so a read that
	/// yields no string leaves the current value in place. As in the other readers, a later
	/// occurrence of the same field replaces the earlier one.
	/// </summary>
	static ProtoPlayer Read(ProtoPlayer val, ProtoBuf.ProtoReader source)
	{
		int fieldNumber;
		string text;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.playerID = source.ReadInt64();
				continue;
				case 2:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				// ReadString decodes the length-prefixed UTF-8 payload. A zero-length field
				// becomes an empty string, which is assigned like any other.
				text = source.ReadString();
				if (text != null)
					val.playerName = text;
				continue;
				case 3:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.gender = source.ReadByte();
				continue;
				case 4:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.birthYear = source.ReadInt32();
				continue;
				case 5:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				text = source.ReadString();
				if (text != null)
					val.firstName = text;
				continue;
				case 6:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				text = source.ReadString();
				if (text != null)
					val.surName = text;
				continue;
				case 7:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				text = source.ReadString();
				if (text != null)
					val.birthPlace = text;
				continue;
				case 8:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.birthDate = source.ReadInt64();
				continue;
				case 9:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.excludeFromAnalysis = source.ReadBoolean();
				continue;
				case 10:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.timeStamp = source.ReadInt64();
				continue;
				case 11:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.graphoPoints = source.ReadInt64();
				continue;
				case 12:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				text = source.ReadString();
				if (text != null)
					val.additionalText = text;
				continue;
				case 13:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.created = source.ReadInt64();
				continue;
				case 14:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.localPlayerID = source.ReadInt64();
				continue;
				case 15:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				text = source.ReadString();
				if (text != null)
					val.passCode = text;
				continue;
				case 16:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				val.isShared = source.ReadBoolean();
				continue;
				default:
				if (object.ReferenceEquals(val, null))
					ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
				// Unknown fields are skipped, and an empty stream still produces a new ProtoPlayer
				// through the check after the loop.
				source.SkipField();
				continue;
			}
		if (object.ReferenceEquals(val, null))
			ProtoBuf.ProtoReader.NoteObject(val = new QuateVia.Protobuf.Player.ProtoPlayer(), source);
		return val;
	}
}
