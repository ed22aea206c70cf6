/*
 * Converts save-data message types to and from protobuf-net's wire format, with one Write and
 * one Read overload per type, chosen by the static type of the argument. Each Write rejects
 * derived types, then emits fields in ascending field-number order, leaving out many zero, false
 * or null values. A value left out on writing is never set on reading, so it keeps whatever value
 * a new object starts with. Each Read loops over field headers until the reader reports none left,
 * creating the target object when first needed and otherwise merging into the instance passed in.
 * Apart from the static knownTypes map, all state flows through the ProtoWriter or ProtoReader
 * passed to each call.
 */
using System.Collections.Generic;
using ProtoBuf;
using QuateVia.Protobuf;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.GameObject;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.User;

public sealed partial class SaveDataSerializer : ProtoBuf.Meta.TypeModel
{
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

	// The pairs below are the ones knownTypes and the other pieces call for but no piece held.
	// Their readers create the object before the loop, which gives the same result as creating it
	// at the first field: a message without fields still reads as a new object.

	/// <summary>
	/// Repeated Int32 values, accepted unpacked (one header per value, as the writers here emit
	/// them) or packed in one length-delimited block. Values are added to col, or to a new list
	/// when col is null.
	/// </summary>
	static List<int> ReadInt32s(List<int> col, ProtoReader source)
	{
		col = col ?? new List<int>();
		if (source.WireType == WireType.String)
		{
			SubItemToken st = ProtoReader.StartSubItem(source);
			while (ProtoReader.HasSubValue(WireType.Variant, source))
				col.Add(source.ReadInt32());
			ProtoReader.EndSubItem(st, source);
			return col;
		}
		int fieldNumber = source.FieldNumber;
		do
			col.Add(source.ReadInt32());
		while (source.TryReadFieldHeader(fieldNumber));
		return col;
	}

	/// <summary>
	/// Repeated records: each item is its own length-delimited sub-item under fieldNumber, written
	/// by the Write overload passed in. A null list or map writes nothing.
	/// </summary>
	static void WriteItems<T>(int fieldNumber, IEnumerable<T> col, ProtoWriter dest, System.Action<T, ProtoWriter> write)
	{
		if (col == null)
			return;
		foreach (T item in col)
		{
			ProtoWriter.WriteFieldHeader(fieldNumber, WireType.String, dest);
			SubItemToken st = ProtoWriter.StartSubItem(item, dest);
			write(item, dest);
			ProtoWriter.EndSubItem(st, dest);
		}
	}

	/// <summary>
	/// Reads the run of sub-items under the current field number, each into a new item (or a
	/// default pair), and adds them to col, or to a new list when col is null.
	/// </summary>
	static List<T> ReadItems<T>(List<T> col, ProtoReader source, System.Func<T, ProtoReader, T> read)
	{
		col = col ?? new List<T>();
		int fieldNumber = source.FieldNumber;
		do
		{
			SubItemToken st = ProtoReader.StartSubItem(source);
			col.Add(read(default(T), source));
			ProtoReader.EndSubItem(st, source);
		}
		while (source.TryReadFieldHeader(fieldNumber));
		return col;
	}

	/// <summary>
	/// Map entries are read like repeated pairs and added to dict, or to a new dictionary when dict
	/// is null; a key read twice throws.
	/// </summary>
	static Dictionary<TKey, TValue> ReadPairs<TKey, TValue>(Dictionary<TKey, TValue> dict, ProtoReader source, System.Func<KeyValuePair<TKey, TValue>, ProtoReader, KeyValuePair<TKey, TValue>> read)
	{
		dict = dict ?? new Dictionary<TKey, TValue>();
		foreach (KeyValuePair<TKey, TValue> pair in ReadItems(null, source, read))
			dict.Add(pair.Key, pair.Value);
		return dict;
	}

	/// <summary>
	/// One nested record as a sub-item, merged into val.
	/// </summary>
	static T ReadItem<T>(T val, ProtoReader source, System.Func<T, ProtoReader, T> read)
	{
		SubItemToken st = ProtoReader.StartSubItem(source);
		val = read(val, source);
		ProtoReader.EndSubItem(st, source);
		return val;
	}

	static void WriteInt32s(int fieldNumber, List<int> col, ProtoWriter dest)
	{
		if (col == null)
			return;
		foreach (int val in col)
		{
			ProtoWriter.WriteFieldHeader(fieldNumber, WireType.Variant, dest);
			ProtoWriter.WriteInt32(val, dest);
		}
	}

	static void WriteString(int fieldNumber, string val, ProtoWriter dest)
	{
		if (val == null)
			return;
		ProtoWriter.WriteFieldHeader(fieldNumber, WireType.String, dest);
		ProtoWriter.WriteString(val, dest);
	}

	static void WriteSingle(int fieldNumber, float val, ProtoWriter dest)
	{
		if (val == 0f)
			return;
		ProtoWriter.WriteFieldHeader(fieldNumber, WireType.Fixed32, dest);
		ProtoWriter.WriteSingle(val, dest);
	}

	static ProtoItemDistractorKnowledge Read(ProtoItemDistractorKnowledge val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoItemDistractorKnowledge(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.itemName = source.ReadString() ?? val.itemName; continue;
				case 2: val.timesAppearedAsTarget = source.ReadInt32(); continue;
				case 3: val.timesCorrectAsTarget = source.ReadInt32(); continue;
				case 4: val.timesAppearedAsDistractorInAllTrials = source.ReadInt32(); continue;
				case 5: val.timesWronglySelectedAsDistractor = source.ReadInt32(); continue;
				case 6: val.timesAppearedAsDistractorInCorrectTrial = source.ReadInt32(); continue;
				case 7: val.distractorData = ReadPairs(val.distractorData, source, Read); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// date and totalPlayTime are always written; each dimension stage gets its own field-3 header.
	/// </summary>
	static void Write(ProtoDimensionAdaptationState obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoDimensionAdaptationState))
			ThrowUnexpectedSubtype(typeof(ProtoDimensionAdaptationState), obj.GetType());
		ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
		ProtoWriter.WriteInt64(obj.date, dest);
		ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
		ProtoWriter.WriteInt64(obj.totalPlayTime, dest);
		if (obj.dimensions != null)
			foreach (short stage in obj.dimensions)
			{
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
				ProtoWriter.WriteInt16(stage, dest);
			}
	}

	/// <summary>
	/// Stages read are appended to the array val already holds.
	/// </summary>
	static ProtoDimensionAdaptationState Read(ProtoDimensionAdaptationState val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoDimensionAdaptationState(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.date = source.ReadInt64(); continue;
				case 2: val.totalPlayTime = source.ReadInt64(); continue;
				case 3:
					List<short> stages = new List<short>(val.dimensions ?? new short[0]);
					foreach (int stage in ReadInt32s(null, source))
						stages.Add((short)stage);
					val.dimensions = stages.ToArray();
					continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// A zero time writes nothing. The record is a struct, so Read works on a copy and the caller
	/// must take the returned value.
	/// </summary>
	static void Write(ProtoModuleTime obj, ProtoWriter dest)
	{
		if (obj.time == 0L)
			return;
		ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
		ProtoWriter.WriteInt64(obj.time, dest);
	}

	static ProtoModuleTime Read(ProtoModuleTime val, ProtoReader source)
	{
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			if (fieldNumber == 1)
				val.time = source.ReadInt64();
			else
				source.SkipField();
		return val;
	}

	static void Write(ProtoKnowledgeData obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoKnowledgeData))
			ThrowUnexpectedSubtype(typeof(ProtoKnowledgeData), obj.GetType());
		WriteString(1, obj.itemName, dest);
		WriteSingle(2, obj.knowledgePercent, dest);
	}

	static ProtoKnowledgeData Read(ProtoKnowledgeData val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoKnowledgeData(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.itemName = source.ReadString() ?? val.itemName; continue;
				case 2: val.knowledgePercent = source.ReadSingle(); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// Each level is one field-1 sub-item holding a key/value pair.
	/// </summary>
	static void Write(ProtoPlayedLevels obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoPlayedLevels))
			ThrowUnexpectedSubtype(typeof(ProtoPlayedLevels), obj.GetType());
		WriteItems(1, obj.levels, dest, Write);
	}

	/// <summary>
	/// Levels are added to the dictionary val already holds; a key read twice throws.
	/// </summary>
	static ProtoPlayedLevels Read(ProtoPlayedLevels val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoPlayedLevels(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			if (fieldNumber == 1)
				val.levels = ReadPairs(val.levels, source, Read);
			else
				source.SkipField();
		return val;
	}

	/// <summary>
	/// Both counts are always written; each result is a field-4 sub-item.
	/// </summary>
	static void Write(ProtoPlayedLevel obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoPlayedLevel))
			ThrowUnexpectedSubtype(typeof(ProtoPlayedLevel), obj.GetType());
		WriteString(1, obj.levelName, dest);
		ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
		ProtoWriter.WriteInt16(obj.timesTried, dest);
		ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
		ProtoWriter.WriteInt16(obj.timesPassedOrSkipped, dest);
		WriteItems(4, obj.levelResults, dest, Write);
	}

	static ProtoPlayedLevel Read(ProtoPlayedLevel val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoPlayedLevel(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.levelName = source.ReadString() ?? val.levelName; continue;
				case 2: val.timesTried = source.ReadInt16(); continue;
				case 3: val.timesPassedOrSkipped = source.ReadInt16(); continue;
				case 4: val.levelResults = ReadItems(val.levelResults, source, Read); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	static void Write(ProtoPlayedLevelResult obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoPlayedLevelResult))
			ThrowUnexpectedSubtype(typeof(ProtoPlayedLevelResult), obj.GetType());
		ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
		ProtoWriter.WriteInt64(obj.timeStamp, dest);
		ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
		ProtoWriter.WriteInt16(obj.correct, dest);
		ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
		ProtoWriter.WriteInt16(obj.wrong, dest);
	}

	static ProtoPlayedLevelResult Read(ProtoPlayedLevelResult val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoPlayedLevelResult(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.timeStamp = source.ReadInt64(); continue;
				case 2: val.correct = source.ReadInt16(); continue;
				case 3: val.wrong = source.ReadInt16(); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// playerID is always written; each log is a field-2 sub-item.
	/// </summary>
	static void Write(ProtoMiniLogArchive obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoMiniLogArchive))
			ThrowUnexpectedSubtype(typeof(ProtoMiniLogArchive), obj.GetType());
		ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
		ProtoWriter.WriteInt64(obj.playerID, dest);
		WriteItems(2, obj.miniLogs, dest, Write);
	}

	static ProtoMiniLogArchive Read(ProtoMiniLogArchive val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoMiniLogArchive(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.playerID = source.ReadInt64(); continue;
				case 2: val.miniLogs = ReadItems(val.miniLogs, source, Read); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// startDate is always written; the name when not null, the level time when not 0, and each
	/// trial as a field-4 sub-item.
	/// </summary>
	static void Write(ProtoMiniLog obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoMiniLog))
			ThrowUnexpectedSubtype(typeof(ProtoMiniLog), obj.GetType());
		ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
		ProtoWriter.WriteInt64(obj.startDate, dest);
		WriteString(2, obj.levelName, dest);
		WriteSingle(3, obj.levelTime, dest);
		WriteItems(4, obj.trials, dest, Write);
	}

	static ProtoMiniLog Read(ProtoMiniLog val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoMiniLog(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.startDate = source.ReadInt64(); continue;
				case 2: val.levelName = source.ReadString() ?? val.levelName; continue;
				case 3: val.levelTime = source.ReadSingle(); continue;
				case 4: val.trials = ReadItems(val.trials, source, Read); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// Strings are left out when null, times when 0 and the answer flag when false.
	/// </summary>
	static void Write(ProtoMiniLogTrial obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoMiniLogTrial))
			ThrowUnexpectedSubtype(typeof(ProtoMiniLogTrial), obj.GetType());
		WriteString(1, obj.target, dest);
		WriteString(2, obj.answer, dest);
		if (obj.answerWasCorrect)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
			ProtoWriter.WriteBoolean(true, dest);
		}
		WriteSingle(4, obj.trialTime, dest);
		WriteSingle(5, obj.trialSelectableTime, dest);
		WriteSingle(6, obj.pauseTime, dest);
	}

	static ProtoMiniLogTrial Read(ProtoMiniLogTrial val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoMiniLogTrial(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.target = source.ReadString() ?? val.target; continue;
				case 2: val.answer = source.ReadString() ?? val.answer; continue;
				case 3: val.answerWasCorrect = source.ReadBoolean(); continue;
				case 4: val.trialTime = source.ReadSingle(); continue;
				case 5: val.trialSelectableTime = source.ReadSingle(); continue;
				case 6: val.pauseTime = source.ReadSingle(); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// All four members are required and always written, the multiplier as a field-3 sub-item
	/// when it is not null.
	/// </summary>
	static void Write(ProtoTimedAvatarScaler obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoTimedAvatarScaler))
			ThrowUnexpectedSubtype(typeof(ProtoTimedAvatarScaler), obj.GetType());
		ProtoWriter.WriteFieldHeader(1, WireType.Fixed32, dest);
		ProtoWriter.WriteSingle(obj.startTimeStamp, dest);
		ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, dest);
		ProtoWriter.WriteSingle(obj.durationInMinutes, dest);
		if (obj.targetScaleMul != null)
		{
			ProtoWriter.WriteFieldHeader(3, WireType.String, dest);
			SubItemToken st = ProtoWriter.StartSubItem(obj.targetScaleMul, dest);
			Write(obj.targetScaleMul, dest);
			ProtoWriter.EndSubItem(st, dest);
		}
		ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
		ProtoWriter.WriteByte(obj.avatarBodyPart, dest);
	}

	static ProtoTimedAvatarScaler Read(ProtoTimedAvatarScaler val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoTimedAvatarScaler(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.startTimeStamp = source.ReadSingle(); continue;
				case 2: val.durationInMinutes = source.ReadSingle(); continue;
				case 3: val.targetScaleMul = ReadItem(val.targetScaleMul, source, Read); continue;
				case 4: val.avatarBodyPart = source.ReadByte(); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	static void Write(ProtoShopProgress obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoShopProgress))
			ThrowUnexpectedSubtype(typeof(ProtoShopProgress), obj.GetType());
		WriteString(1, obj.shopName, dest);
		ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
		ProtoWriter.WriteInt32(obj.shopProgress, dest);
		WriteInt32s(3, obj.cardPrefabIDs, dest);
	}

	static ProtoShopProgress Read(ProtoShopProgress val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoShopProgress(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.shopName = source.ReadString() ?? val.shopName; continue;
				case 2: val.shopProgress = source.ReadInt32(); continue;
				case 3: val.cardPrefabIDs = ReadInt32s(val.cardPrefabIDs, source); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// Each page is a field-1 sub-item; the available sticker IDs follow unpacked as field 2.
	/// </summary>
	static void Write(ProtoStickerBook obj, ProtoWriter dest)
	{
		if (obj.GetType() != typeof(ProtoStickerBook))
			ThrowUnexpectedSubtype(typeof(ProtoStickerBook), obj.GetType());
		WriteItems(1, obj.pages, dest, Write);
		WriteInt32s(2, obj.availableStickers, dest);
	}

	static ProtoStickerBook Read(ProtoStickerBook val, ProtoReader source)
	{
		if (val == null)
			ProtoReader.NoteObject(val = new ProtoStickerBook(), source);
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: val.pages = ReadItems(val.pages, source, Read); continue;
				case 2: val.availableStickers = ReadInt32s(val.availableStickers, source); continue;
				default: source.SkipField(); continue;
			}
		return val;
	}

	/// <summary>
	/// The map entries of the records above, each a small message with the key as field 1 and the
	/// value as field 2, either left out when null. Their readers start from the pair passed in and
	/// return a new pair.
	/// </summary>
	static void Write(KeyValuePair<string, string> obj, ProtoWriter dest)
	{
		WriteString(1, obj.Key, dest);
		WriteString(2, obj.Value, dest);
	}

	static KeyValuePair<string, string> Read(KeyValuePair<string, string> obj, ProtoReader source)
	{
		string key = obj.Key, value = obj.Value;
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: key = source.ReadString() ?? key; continue;
				case 2: value = source.ReadString() ?? value; continue;
				default: source.SkipField(); continue;
			}
		return new KeyValuePair<string, string>(key, value);
	}

	static void Write(KeyValuePair<string, byte[]> obj, ProtoWriter dest)
	{
		WriteString(1, obj.Key, dest);
		if (obj.Value == null)
			return;
		ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
		ProtoWriter.WriteBytes(obj.Value, dest);
	}

	static KeyValuePair<string, byte[]> Read(KeyValuePair<string, byte[]> obj, ProtoReader source)
	{
		string key = obj.Key;
		byte[] value = obj.Value;
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: key = source.ReadString() ?? key; continue;
				case 2: value = ProtoReader.AppendBytes(null, source); continue;
				default: source.SkipField(); continue;
			}
		return new KeyValuePair<string, byte[]>(key, value);
	}

	/// <summary>
	/// A key of 0 is left out and reads back as 0.
	/// </summary>
	static void Write(KeyValuePair<long, ProtoUser> obj, ProtoWriter dest)
	{
		if (obj.Key != 0L)
		{
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt64(obj.Key, dest);
		}
		if (obj.Value == null)
			return;
		ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
		SubItemToken st = ProtoWriter.StartSubItem(obj.Value, dest);
		Write(obj.Value, dest);
		ProtoWriter.EndSubItem(st, dest);
	}

	static KeyValuePair<long, ProtoUser> Read(KeyValuePair<long, ProtoUser> obj, ProtoReader source)
	{
		long key = obj.Key;
		ProtoUser value = obj.Value;
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: key = source.ReadInt64(); continue;
				case 2: value = ReadItem(value, source, Read); continue;
				default: source.SkipField(); continue;
			}
		return new KeyValuePair<long, ProtoUser>(key, value);
	}

	/// <summary>
	/// A module time of 0 still writes an empty field-2 sub-item, so the entry keeps its key.
	/// </summary>
	static void Write(KeyValuePair<string, ProtoModuleTime> obj, ProtoWriter dest)
	{
		WriteString(1, obj.Key, dest);
		ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
		SubItemToken st = ProtoWriter.StartSubItem(null, dest);
		Write(obj.Value, dest);
		ProtoWriter.EndSubItem(st, dest);
	}

	static KeyValuePair<string, ProtoModuleTime> Read(KeyValuePair<string, ProtoModuleTime> obj, ProtoReader source)
	{
		string key = obj.Key;
		ProtoModuleTime value = obj.Value;
		int fieldNumber;
		while ((fieldNumber = source.ReadFieldHeader()) > 0)
			switch (fieldNumber)
			{
				case 1: key = source.ReadString() ?? key; continue;
				case 2: value = ReadItem(value, source, Read); continue;
				default: source.SkipField(); continue;
			}
		return new KeyValuePair<string, ProtoModuleTime>(key, value);
	}
}
