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
using System.Collections;
using System.ComponentModel;
using System;
using ProtoBuf.Meta;
using Player=QuateVia.Protobuf.Player;

#pragma warning disable CS1591, CS0612, CS3021, IDE1006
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
		if (obj.GetType() != (object)typeof(QuateVia.Protobuf.GameObject.ProtoVector3))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.GameObject.ProtoVector3), obj.GetType());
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
		if (obj.GetType() != (object)typeof(QuateVia.Protobuf.GameObject.ProtoQuaternion))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.GameObject.ProtoQuaternion), obj.GetType());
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
		if (obj.GetType() != (object)typeof(QuateVia.Protobuf.Player.ProtoAvatarSettings))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Player.ProtoAvatarSettings), obj.GetType());
		global::System.Int64 playerId = obj.playerID;
		// playerID is a plain signed 64-bit varint, so a negative ID takes ten bytes on the wire.
		ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt64(playerId, dest);
		// gender is a byte but goes out as a varint, so values up to 127 take one byte and 128 to
		// 255 take two.
		global::System.Byte byteValue = obj.gender;
		ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteByte(byteValue, dest);
		// Int32 values use plain varint encoding, not zigzag, so a negative prefab ID costs ten
		// bytes on the wire.
		global::System.Int32 intValue = obj.hairColorPrefabID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		intValue = obj.skinColor;
		ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		intValue = obj.clothesColorPrefabID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		intValue = obj.pantsColorPrefabID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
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
					System.Int32 equippedItem = en.Current;
					ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.Variant, dest);
					ProtoBuf.ProtoWriter.WriteInt32(equippedItem, dest);
				}
			}
		}
		// From here on, zero counts as absent; reading the message back leaves these fields at
		// their initial values.
		intValue = obj.eyeColorPrefabID;
		if (intValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		}
		byteValue = obj.newAvatarHeadModel;
		if (byteValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteByte(byteValue, dest);
		}
		byteValue = obj.newAvatarEarModel;
		if (byteValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteByte(byteValue, dest);
		}
		byteValue = obj.newAvatarBrowModel;
		if (byteValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteByte(byteValue, dest);
		}
		intValue = obj.newAvatarSkinColorPrefabID;
		if (intValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		}
		intValue = obj.hatColorPrefabID;
		if (intValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		}
		intValue = obj.shoeColorPrefabID;
		if (intValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
		}
		intValue = obj.defaultHairPrefabID;
		if (intValue != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(intValue, dest);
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
						int field = source.FieldNumber;
						do
							col.Add(source.ReadInt32());
						while (source.TryReadFieldHeader(field));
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
		if (obj.GetType() != (object)typeof(QuateVia.Protobuf.Player.ProtoPlayer))
			ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Player.ProtoPlayer), obj.GetType());
		global::System.Int64 playerId = obj.playerID;
		ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteInt64(playerId, dest);
		// Strings go out as length-prefixed UTF-8. An empty string is still sent as a zero-length
		// field and reads back as empty, while null is omitted and leaves the reader's value
		// untouched.
		global::System.String text = obj.playerName;
		if (text != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(text, dest);
		}
		global::System.Byte gender = obj.gender;
		ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
		ProtoBuf.ProtoWriter.WriteByte(gender, dest);
		// birthYear 0 is treated as absent and never written.
		global::System.Int32 birthYear = obj.birthYear;
		if (birthYear != 0)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt32(birthYear, dest);
		}
		text = obj.firstName;
		if (text != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(text, dest);
		}
		text = obj.surName;
		if (text != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(text, dest);
		}
		text = obj.birthPlace;
		if (text != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(text, dest);
		}
		// birthDate, timeStamp, graphoPoints, created and localPlayerID share this Int64 local,
		// and each is omitted when it equals 0L.
		global::System.Int64 longValue = obj.birthDate;
		if (longValue != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(longValue, dest);
		}
		// Booleans are written only when true, so false never appears on the wire and a reader
		// leaves the field at the instance's initial value.
		global::System.Boolean boolValue = obj.excludeFromAnalysis;
		if (boolValue)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteBoolean(boolValue, dest);
		}
		longValue = obj.timeStamp;
		if (longValue != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(longValue, dest);
		}
		longValue = obj.graphoPoints;
		if (longValue != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(longValue, dest);
		}
		text = obj.additionalText;
		if (text != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(text, dest);
		}
		longValue = obj.created;
		if (longValue != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(longValue, dest);
		}
		longValue = obj.localPlayerID;
		if (longValue != 0L)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteInt64(longValue, dest);
		}
		text = obj.passCode;
		if (text != null)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.String, dest);
			ProtoBuf.ProtoWriter.WriteString(text, dest);
		}
		boolValue = obj.isShared;
		if (boolValue)
		{
			ProtoBuf.ProtoWriter.WriteFieldHeader(16, ProtoBuf.WireType.Variant, dest);
			ProtoBuf.ProtoWriter.WriteBoolean(boolValue, dest);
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

	// The Write and Read pairs below serve types that knownTypes and the overloads elsewhere call for.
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

	/*
	* Converts the game's save objects to and from the protobuf wire format by giving each saved type
	* a paired Write overload and Read overload on a protobuf-net TypeModel. Write emits numbered
	* fields in a fixed order, and nested records go into length-delimited sub-items that
	* ProtoWriter.StartSubItem opens and EndSubItem closes. Write on a progress record calls the
	* per-entry overload for field 4 and the overload for playedLevels' type for field 5, and Read
	* mirrors that recursion between ProtoReader.StartSubItem and EndSubItem. Every Read loops over
	* field headers until the current message or sub-item ends. It creates the target object the first
	* time it is needed and otherwise updates the instance passed in, so a caller can merge new data
	* into an existing object.
	*/
        /// <summary>
        /// Writes one progress record. Fields 1 to 3 are always written, even when zero, so a
        /// reader always receives them. Field 6 is written only when non-zero, and each list
        /// element gets its own field-4 header.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayerProgress obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Only the exact type may be written, because no fields of a derived type would be
            // emitted; any subclass throws here before a byte is written.
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgress)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgress), obj.GetType());
            // Each field starts with a header equal to field number times 8 plus the wire type.
            // For example, playerID 300 is written as 0x08 followed by the varint bytes 0xAC 0x02.
            ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteInt64(obj.playerID, writer);
            ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteInt32(obj.coinCount, writer);
            ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteInt64(obj.timeStamp, writer);
            {
            	// A null list and an empty list produce identical output: no field-4 bytes at all.
            	var list = obj.progressData;
            	if (list != null)
                {
            		foreach (var subValue in list)
            		{
                        // The list is stored unpacked, with one header per entry, which is the
                        // form the field-4 branch of Read collects with its do/while loop.
                        ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
                        // StartSubItem reserves the length prefix and EndSubItem fills it in, so
                        // the nested Write must run between these two calls and each token must be
                        // closed in order.
                        var token = ProtoWriter.StartSubItem(subValue , writer);
                        
                         // Overload resolution on the element's static type picks the
                         // ProtoPlayerProgressData writer below.
                         Write(subValue, writer);
                         ProtoWriter.EndSubItem(token, writer);
            		}
            	}
            }
            // When playedLevels is null, field 5 is left out entirely, and Read then keeps
            // whatever value the target object already had.
            if (obj.playedLevels != null)
            {
                ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
                var playedLevels = obj.playedLevels;
                var token = ProtoWriter.StartSubItem(playedLevels , writer);
                
                 Write(playedLevels, writer);
                 ProtoWriter.EndSubItem(token, writer);
            }
            // A zero graphoPoints produces no bytes, so reading such data leaves graphoPoints
            // unchanged on the target object, unlike fields 1 to 3.
            if(obj.graphoPoints != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(obj.graphoPoints, writer);
            }

        }
        /// <summary>
        /// Fills obj, or a new instance if obj is null, from the fields of the current message.
        /// ReadFieldHeader returns 0 at the end of the message or sub-item, which ends the loop.
        /// When a scalar field appears more than once, the last value read wins.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerProgress Read(global::QuateVia.Protobuf.Player.ProtoPlayerProgress obj, global::ProtoBuf.ProtoReader reader)
        {
            int fieldNumber;
            while ((fieldNumber = reader.ReadFieldHeader()) > 0)
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (fieldNumber != 5)
                            {
                                if (fieldNumber != 6)
                                {
                                    // Unknown field numbers are skipped, not rejected, so data
                                    // that carries extra fields still loads.
                                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                                    reader.SkipField();                                }
                                else
                                {
                                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                                    obj.graphoPoints = reader.ReadInt64();
                                    
                                }
                            }
                            else
                            {
                                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                                // The existing playedLevels is passed into the nested Read so that
                                // its fields are updated in place. The field is reassigned only
                                // when a non-null result comes back.
                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                var playedLevels = Read(obj.playedLevels, reader);
                                ProtoReader.EndSubItem(token, reader);
                                if (playedLevels != null) obj.playedLevels = playedLevels;
                            }
                        }
                        else
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                            global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayerProgressData> oldValue;
                            // Entries are appended to any list already on the object. Reading into
                            // a record that already holds entries therefore adds to them and does
                            // not replace them.
                            var list = oldValue = obj.progressData;
                            if (oldValue == null)
                            {
                                list = new global::System.Collections.Generic.List<global::QuateVia.Protobuf.Player.ProtoPlayerProgressData>();
                            }
                            var field = reader.FieldNumber;
                            // Consecutive field-4 entries are read in one pass. TryReadFieldHeader
                            // continues only when the next header is also field 4. For headers 4,
                            // 4, 6, two entries are added and field 6 goes back to the outer loop.
                            do {
                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                // Each entry is read into a default (null) value, so every list
                                // element is a new instance.
                                var entry = Read(default(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData), reader);
                                ProtoReader.EndSubItem(token, reader);
                                list.Add(entry);
                            } while (reader.TryReadFieldHeader(field));
                            // Assigns the list only when a new one was created; otherwise the
                            // existing list has already been filled in place.
                            if (oldValue != list) obj.progressData = list;
                        }
                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                        obj.timeStamp = reader.ReadInt64();
                        
                    }
                }
                else
                {
                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                    obj.coinCount = reader.ReadInt32();
                    
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                obj.playerID = reader.ReadInt64();
                
            }
            // An empty message still yields a new default instance, so Read never returns null.
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }
    
        /// <summary>
        /// Writes one progress entry. progressID (a 16-bit value) and dataType (a byte) are both
        /// encoded as varints and are always present. For example, progressID 5 and dataType 2
        /// become 0x08 0x05 0x10 0x02.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData obj, global::ProtoBuf.ProtoWriter writer)
        {
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData), obj.GetType());
            ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteUInt16(obj.progressID, writer);
            ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteByte(obj.dataType, writer);
            // A null payload omits field 3; an empty array is still written as a zero-length
            // field.
            if (obj.bytes != null)
            {
                ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
            	ProtoWriter.WriteBytes(obj.bytes, writer);
            }

        }
        /// <summary>
        /// Reads one progress entry. Missing fields keep the values the target object already had.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerProgressData Read(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData obj, global::ProtoBuf.ProtoReader reader)
        {
            int fieldNumber;
            while ((fieldNumber = reader.ReadFieldHeader()) > 0)
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
                        reader.SkipField();                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
                        // AppendBytes concatenates onto any bytes already present. If obj.bytes is
                        // {1,2} and the field holds {3}, the result is {1,2,3}. Repeated field-3
                        // occurrences likewise join together.
                        var appended = ProtoReader.AppendBytes(obj.bytes, reader);
                        if (appended != null) obj.bytes = appended;
                    }
                }
                else
                {
                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
                    // The varint is narrowed to a byte by the reader.
                    obj.dataType = reader.ReadByte();
                    
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
                obj.progressID = reader.ReadUInt16();
                
            }
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }
    
        /// <summary>
        /// Writes a summary holding only totalPlayTime, which is always written, even as zero.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary obj, global::ProtoBuf.ProtoWriter writer)
        {
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary), obj.GetType());
            ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteInt64(obj.totalPlayTime, writer);

        }
        /// <summary>
        /// Reads a summary. Every field other than 1 is skipped.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary Read(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary obj, global::ProtoBuf.ProtoReader reader)
        {
            int fieldNumber;
            while ((fieldNumber = reader.ReadFieldHeader()) > 0)
            if (fieldNumber != 1)
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary(); ProtoReader.NoteObject(obj, reader);}
                reader.SkipField();            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary(); ProtoReader.NoteObject(obj, reader);}
                obj.totalPlayTime = reader.ReadInt64();
                
            }
            // An empty message still returns a new instance, never null.
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }
    
        /// <summary>
        /// Writes a player group. groupName is omitted when null. Player IDs are written unpacked,
        /// groupID is always written, and isShared is written only when true.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayerGroup obj, global::ProtoBuf.ProtoWriter writer)
        {
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerGroup)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerGroup), obj.GetType());
            if (obj.groupName != null)
            {
                ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            	ProtoWriter.WriteString(obj.groupName, writer);
            }
            {
            	var list = obj.playerIDs;
            	if (list != null)
                {
            		foreach (var subValue in list)
            		{
                        // Each ID carries its own header. For example, the IDs 7 and 9 are written
                        // as 0x10 0x07 0x10 0x09.
                        ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
                        ProtoWriter.WriteInt64(subValue, writer);
            		}
            	}
            }
            ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
        	ProtoWriter.WriteInt64(obj.groupID, writer);
            var boolData = obj.isShared;
            // A false isShared writes nothing, so on reading it keeps whatever value the target
            // object held before.
            if(boolData == true) 
            {
                ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteBoolean(boolData, writer);
            }

        }
        /// <summary>
        /// Reads a player group. Field 2 accepts both the unpacked and the packed encoding of the
        /// ID list.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerGroup Read(global::QuateVia.Protobuf.Player.ProtoPlayerGroup obj, global::ProtoBuf.ProtoReader reader)
        {
            int fieldNumber;
            while ((fieldNumber = reader.ReadFieldHeader()) > 0)
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                            reader.SkipField();                        }
                        else
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                            obj.isShared = reader.ReadBoolean();
                            
                        }
                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                        obj.groupID = reader.ReadInt64();
                        
                    }
                }
                else
                {
                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                    global::System.Collections.Generic.List<long> oldValue;
                    var list = oldValue = obj.playerIDs;
                    // IDs are appended to any existing list, so reading into a group that is
                    // already filled adds its IDs again.
                    if (oldValue == null)
                    {
                        list = new global::System.Collections.Generic.List<long>();
                    }
                    // A varint wire type means one ID per header, and the do/while gathers
                    // adjacent ones. A length-delimited wire type means a packed block. For
                    // example, 0x12 0x02 0x07 0x09 yields the IDs 7 and 9 from one header.
                    if (reader.WireType != WireType.String)
                    {
                        var field = reader.FieldNumber;
                        do {
                            list.Add(reader.ReadInt64());
                        } while (reader.TryReadFieldHeader(field));
                    }
                    else
                    {
                        SubItemToken token = ProtoReader.StartSubItem(reader);
                        // HasSubValue returns true until the packed block's length is used up, so
                        // the loop reads exactly the IDs inside it.
                        while(ProtoReader.HasSubValue(WireType.Variant, reader))
                        {
                            list.Add(reader.ReadInt64());
                        }
                        ProtoReader.EndSubItem(token, reader);
                    }
                    // Assigns the list only when a new one was created.
                    if (oldValue != list) obj.playerIDs = list;
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                var groupName = reader.ReadString();
                // A null result leaves the current groupName in place.
                if (groupName != null) obj.groupName = groupName;
                
            }
            // An empty message yields a new group instead of null.
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }
    
        /// <summary>
        /// Writes a progress overview. Every scalar is left out when it equals its default, the
        /// picture is left out when null, and each map entry becomes its own length-delimited
        /// sub-item. An overview whose values are all default therefore writes no bytes.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoProgressOverview obj, global::ProtoBuf.ProtoWriter writer)
        {
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoProgressOverview)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoProgressOverview), obj.GetType());
            if (obj.playerPicture != null)
            {
                ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            	ProtoWriter.WriteBytes(obj.playerPicture, writer);
            }
            // A zero totalPlayTime is omitted, so a reader keeps its existing value for it.
            if(obj.totalPlayTime != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(obj.totalPlayTime, writer);
            }
            if(obj.totalLevelTime != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(obj.totalLevelTime, writer);
            }
            if(obj.totalCorrectPercentage != default(float)) 
            {
                // A float uses the fixed 32-bit wire type. It is always four bytes after the
                // header 0x25, whatever its value.
                ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Fixed32, writer);
            	ProtoWriter.WriteSingle(obj.totalCorrectPercentage, writer);
            }
            if(obj.timeStamp != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(obj.timeStamp, writer);
            }
            {
            	// Each key/value pair is written as one field-6 sub-item through the KeyValuePair
            	// overload of Write. The order of the output follows the dictionary's enumeration
            	// order.
            	var dict = obj.stringsMap;
            	if (dict != null)
                {
            		foreach (var subValue in dict)
            		{
                        ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, writer);
                        // The sub-item is opened with null instead of the pair; the pair's own
                        // fields are written by the nested call.
                        var token = ProtoWriter.StartSubItem(null , writer);
                        
                         Write(subValue, writer);
                         ProtoWriter.EndSubItem(token, writer);
            		}
            	}
            }
            var intData = obj.playerStatsDataVersion;
            // A playerStatsDataVersion of 0 is not written.
            if(intData != default(int)) 
            {
                ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt32(intData, writer);
            }
            {
            	// varyingData is stored the same way as stringsMap, with one field-8 sub-item per
            	// entry.
            	var dict = obj.varyingData;
            	if (dict != null)
                {
            		foreach (var subValue in dict)
            		{
                        ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.String, writer);
                        var token = ProtoWriter.StartSubItem(null , writer);
                        
                         Write(subValue, writer);
                         ProtoWriter.EndSubItem(token, writer);
            		}
            	}
            }

        }
        /// <summary>
        /// Reads a progress overview. Scalars overwrite existing values, the picture bytes are
        /// appended, and map entries are added to any dictionaries already present.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoProgressOverview Read(global::QuateVia.Protobuf.Player.ProtoProgressOverview obj, global::ProtoBuf.ProtoReader reader)
        {
            int fieldNumber;
            while ((fieldNumber = reader.ReadFieldHeader()) > 0)
            if (fieldNumber != 1)
            {
                if (fieldNumber != 2)
                {
                    if (fieldNumber != 3)
                    {
                        if (fieldNumber != 4)
                        {
                            if (fieldNumber != 5)
                            {
                                if (fieldNumber != 6)
                                {
                                    if (fieldNumber != 7)
                                    {
                                        if (fieldNumber != 8)
                                        {
                                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                            reader.SkipField();                                        }
                                        else
                                        {
                                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                            global::System.Collections.Generic.Dictionary<string, byte[]> oldValue;
                                            // Creates a dictionary only when the object has none;
                                            // otherwise the pairs are added to the existing one.
                                            var dict = oldValue = obj.varyingData;
                                            if (oldValue == null)
                                            {
                                                dict = new global::System.Collections.Generic.Dictionary<string, byte[]>();
                                            }
                                            var field = reader.FieldNumber;
                                            // Reads consecutive field-8 pairs in one pass.
                                            // Dictionary's ICollection Add throws on a key that is
                                            // already present, whether the repeat comes from the
                                            // data or from reading into a filled object.
                                            do {
                                                global::System.Collections.Generic.KeyValuePair<string, byte[]> tmpItem;
                                                // Each pair starts from a default value before its
                                                // sub-item is read.
                                                tmpItem = default(global::System.Collections.Generic.KeyValuePair<string, byte[]>);
                                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                                var pair = Read(tmpItem, reader);
                                                ProtoReader.EndSubItem(token, reader);
                                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, byte[]>>)dict).Add(pair);
                                            } while (reader.TryReadFieldHeader(field));
                                            // Assigns the dictionary only when a new one was
                                            // created.
                                            if (oldValue != dict) obj.varyingData = dict;
                                        }
                                    }
                                    else
                                    {
                                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                        // A version number that is absent from the data leaves the
                                        // current value unchanged.
                                        obj.playerStatsDataVersion = reader.ReadInt32();
                                        
                                    }
                                }
                                else
                                {
                                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                    global::System.Collections.Generic.Dictionary<string, string> oldValue;
                                    // stringsMap follows the same rules as varyingData: entries
                                    // are added to an existing map, and a repeated key throws.
                                    var dict = oldValue = obj.stringsMap;
                                    if (oldValue == null)
                                    {
                                        dict = new global::System.Collections.Generic.Dictionary<string, string>();
                                    }
                                    var field = reader.FieldNumber;
                                    // Stops when the next header is not field 6, leaving that
                                    // header to the outer loop.
                                    do {
                                        global::System.Collections.Generic.KeyValuePair<string, string> tmpItem;
                                        tmpItem = default(global::System.Collections.Generic.KeyValuePair<string, string>);
                                        SubItemToken token = ProtoReader.StartSubItem(reader);
                                        var pair = Read(tmpItem, reader);
                                        ProtoReader.EndSubItem(token, reader);
                                        ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, string>>)dict).Add(pair);
                                    } while (reader.TryReadFieldHeader(field));
                                    // Assigns the map only when a new one was created.
                                    if (oldValue != dict) obj.stringsMap = dict;
                                }
                            }
                            else
                            {
                                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                obj.timeStamp = reader.ReadInt64();
                                
                            }
                        }
                        else
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                            // Reads the four-byte float written under the fixed 32-bit wire type.
                            obj.totalCorrectPercentage = reader.ReadSingle();
                            
                        }
                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                        obj.totalLevelTime = reader.ReadInt64();
                        
                    }
                }
                else
                {
                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                    obj.totalPlayTime = reader.ReadInt64();
                    
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                // AppendBytes joins any new bytes to an existing picture, so reading into an
                // overview that already holds a picture lengthens it and does not replace it.
                var picture = ProtoReader.AppendBytes(obj.playerPicture, reader);
                if (picture != null) obj.playerPicture = picture;
                
            }
            // An empty message yields a new overview instead of null.
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }

	/*
	* Encodes and decodes saved user records as protocol buffer messages using protobuf-net's
	* low-level writer and reader, with one Write and one Read overload per record type. A save holds
	* users both in a list and in a dictionary keyed by a long, and each user nests a list of
	* group-rights records. Writing and reading therefore descend from save to user to rights through
	* nested, length-prefixed sub-items. Writers emit fields in ascending number order. Readers loop
	* over field headers in any order, create the target object on the first field seen, and skip
	* numbers they do not know.
	*/
  /// <summary>
  /// Writes one user as fields 1 to 15. Fields 1, 5 and 8 are always written, even when zero.
  /// Strings and lists are written only when non-null. Fields 12, 14 and 15 are written only when
  /// non-zero. When called from the save writer, the user is wrapped in a field-3 sub-item.
  /// </summary>
  private static void Write(ProtoUser protoUser, ProtoWriter writer)
  {
    // A null protoUser throws here at GetType. A derived type is rejected because only ProtoUser's
    // own fields would be written.
    if (protoUser.GetType() != typeof (ProtoUser))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoUser), protoUser.GetType());
    long userId = protoUser.userID;
    // A field header is the tag (field << 3) | wire type, so a user id of 5 becomes the bytes 0x08
    // 0x05.
    ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
    ProtoWriter.WriteInt64(userId, writer);
    string userName = protoUser.userName;
    if (userName != null)
    {
      ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
      ProtoWriter.WriteString(userName, writer);
    }
    string passwordHash = protoUser.passwordHash;
    if (passwordHash != null)
    {
      ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
      ProtoWriter.WriteString(passwordHash, writer);
    }
    string refreshToken = protoUser.refreshToken;
    if (refreshToken != null)
    {
      ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
      ProtoWriter.WriteString(refreshToken, writer);
    }
    byte userType = protoUser.userType;
    ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
    ProtoWriter.WriteByte(userType, writer);
    // Each id is written unpacked, as its own varint with a repeated field-6 header. An empty list
    // writes nothing and reads back as no change.
    List<long> playerIds = protoUser.playerIDs;
    if (playerIds != null)
    {
      foreach (long playerId in playerIds)
      {
        ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
        ProtoWriter.WriteInt64(playerId, writer);
      }
    }
    List<long> gameIds = protoUser.gameIDs;
    if (gameIds != null)
    {
      foreach (long gameId in gameIds)
      {
        ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
        ProtoWriter.WriteInt64(gameId, writer);
      }
    }
    long timeStamp = protoUser.timeStamp;
    ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
    ProtoWriter.WriteInt64(timeStamp, writer);
    List<string> playerGroupNames = protoUser.playerGroupNames;
    if (playerGroupNames != null)
    {
      foreach (string playerGroupName in playerGroupNames)
      {
        ProtoWriter.WriteFieldHeader(9, WireType.String, writer);
        ProtoWriter.WriteString(playerGroupName, writer);
      }
    }
    string deviceName = protoUser.deviceName;
    if (deviceName != null)
    {
      ProtoWriter.WriteFieldHeader(10, WireType.String, writer);
      ProtoWriter.WriteString(deviceName, writer);
    }
    string groupName = protoUser.currentPlayerGroupName;
    if (groupName != null)
    {
      ProtoWriter.WriteFieldHeader(11, WireType.String, writer);
      ProtoWriter.WriteString(groupName, writer);
    }
    // Zero is treated as absent for fields 12, 14 and 15. For example, a current group id of 0
    // writes no bytes, and the reader then leaves whatever the new object was constructed with.
    long currentPlayerGroupId = protoUser.currentPlayerGroupID;
    if (currentPlayerGroupId != 0L)
    {
      ProtoWriter.WriteFieldHeader(12, WireType.Variant, writer);
      ProtoWriter.WriteInt64(currentPlayerGroupId, writer);
    }
    List<ProtoPlayerGroupRights> groupUserRights = protoUser.playerGroupRights;
    if (groupUserRights != null)
    {
      foreach (ProtoPlayerGroupRights value in groupUserRights)
      {
        // Each rights record is length-prefixed: first the header 0x6A, which is (13 << 3) | 2,
        // then a sub-item whose length StartSubItem and EndSubItem fill in around the nested
        // Write.
        ProtoWriter.WriteFieldHeader(13, WireType.String, writer);
        SubItemToken token = ProtoWriter.StartSubItem(value, writer);
        Write(value, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
    }
    long defaultGroupId = protoUser.defaultGroupID;
    if (defaultGroupId != 0L)
    {
      ProtoWriter.WriteFieldHeader(14, WireType.Variant, writer);
      ProtoWriter.WriteInt64(defaultGroupId, writer);
    }
    // The early return only skips a zero archived group id. Because this is the last field,
    // nothing after it is lost.
    long archivedGroupId = protoUser.archivedGroupID;
    if (archivedGroupId == 0L)
      return;
    ProtoWriter.WriteFieldHeader(15, WireType.Variant, writer);
    ProtoWriter.WriteInt64(archivedGroupId, writer);
  }

  /// <summary>
  /// Reads fields until ReadFieldHeader returns 0 at the end of the current message or sub-item.
  /// Passing a non-null instance merges into it: scalars are overwritten and list entries are
  /// appended to the existing lists.
  /// </summary>
  private static ProtoUser Read(ProtoUser instance, ProtoReader reader)
  {
    int fieldNumber;
    // Field order in the input does not matter. If a scalar field occurs more than once, each
    // occurrence overwrites the last, so the final one wins.
    while ((fieldNumber = reader.ReadFieldHeader()) > 0)
    {
      switch (fieldNumber)
      {
        case 1:
          // The object is created lazily on the first field and registered with NoteObject so the
          // reader's reference tracking sees it. Every case repeats this because any field can
          // arrive first.
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.userID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          string userName = reader.ReadString();
          // A null string leaves the existing value untouched rather than clearing it.
          if (userName == null)
            continue;
          instance.userName = userName;
          continue;
        case 3:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          string passwordHash = reader.ReadString();
          if (passwordHash == null)
            continue;
          instance.passwordHash = passwordHash;
          continue;
        case 4:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          string refreshToken = reader.ReadString();
          if (refreshToken == null)
            continue;
          instance.refreshToken = refreshToken;
          continue;
        case 5:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.userType = reader.ReadByte();
          continue;
        case 6:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          // The original list reference is kept so the code can tell afterwards whether a new list
          // was created and must be assigned back.
          List<long> playerIds = instance.playerIDs;
          List<long> existingPlayerIds = playerIds;
          if (playerIds == null)
            playerIds = new List<long>();
          // Both encodings are accepted. In the unpacked form each id has its own header, and
          // TryReadFieldHeader keeps consuming field-6 headers that follow directly. In the packed
          // form (wire type String, header 0x32), one length-delimited block holds varints until
          // HasSubValue reports that the block has ended.
          if (reader.WireType != WireType.String)
          {
            int field = reader.FieldNumber;
            do
            {
              playerIds.Add(reader.ReadInt64());
            }
            while (reader.TryReadFieldHeader(field));
          }
          else
          {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            while (ProtoReader.HasSubValue(WireType.Variant, reader))
              playerIds.Add(reader.ReadInt64());
            ProtoReader.EndSubItem(token, reader);
          }
          // Only a freshly created list is assigned back. If the existing list was appended to in
          // place, the property already holds it.
          List<long> newPlayerIds = existingPlayerIds == playerIds ? null : playerIds;
          if (newPlayerIds == null)
            continue;
          instance.playerIDs = newPlayerIds;
          continue;
        case 7:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          List<long> gameIds = instance.gameIDs;
          List<long> existingGameIds = gameIds;
          if (gameIds == null)
            gameIds = new List<long>();
          if (reader.WireType != WireType.String)
          {
            int field = reader.FieldNumber;
            do
            {
              gameIds.Add(reader.ReadInt64());
            }
            while (reader.TryReadFieldHeader(field));
          }
          else
          {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            while (ProtoReader.HasSubValue(WireType.Variant, reader))
              gameIds.Add(reader.ReadInt64());
            ProtoReader.EndSubItem(token, reader);
          }
          List<long> newGameIds = existingGameIds == gameIds ? null : gameIds;
          if (newGameIds == null)
            continue;
          instance.gameIDs = newGameIds;
          continue;
        case 8:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.timeStamp = reader.ReadInt64();
          continue;
        case 9:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          List<string> groupNames = instance.playerGroupNames;
          List<string> existingGroupNames = groupNames;
          if (groupNames == null)
            groupNames = new List<string>();
          // Strings cannot be packed, so only the repeated-header form is read. A field-9 entry
          // that appears later, after other fields, is appended on a later pass through this case.
          int groupNamesField = reader.FieldNumber;
          do
          {
            groupNames.Add(reader.ReadString());
          }
          while (reader.TryReadFieldHeader(groupNamesField));
          List<string> newGroupNames = existingGroupNames == groupNames ? null : groupNames;
          if (newGroupNames == null)
            continue;
          instance.playerGroupNames = newGroupNames;
          continue;
        case 10:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          string deviceName = reader.ReadString();
          if (deviceName == null)
            continue;
          instance.deviceName = deviceName;
          continue;
        case 11:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          string currentPlayerGroupName = reader.ReadString();
          if (currentPlayerGroupName == null)
            continue;
          instance.currentPlayerGroupName = currentPlayerGroupName;
          continue;
        case 12:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.currentPlayerGroupID = reader.ReadInt64();
          continue;
        case 13:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          List<ProtoPlayerGroupRights> groupUserRights = instance.playerGroupRights;
          List<ProtoPlayerGroupRights> existingGroupUserRights = groupUserRights;
          if (groupUserRights == null)
            groupUserRights = new List<ProtoPlayerGroupRights>();
          int groupUserRightsField = reader.FieldNumber;
          do
          {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            // Each rights record starts from null, so a new object is made for every entry even if
            // the list already held records.
            ProtoPlayerGroupRights playerGroupRights = Read((ProtoPlayerGroupRights) null, reader);
            ProtoReader.EndSubItem(token, reader);
            groupUserRights.Add(playerGroupRights);
          }
          while (reader.TryReadFieldHeader(groupUserRightsField));
          List<ProtoPlayerGroupRights> newGroupUserRights = existingGroupUserRights == groupUserRights ? null : groupUserRights;
          if (newGroupUserRights == null)
            continue;
          instance.playerGroupRights = newGroupUserRights;
          continue;
        case 14:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.defaultGroupID = reader.ReadInt64();
          continue;
        case 15:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.archivedGroupID = reader.ReadInt64();
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoUser();
            ProtoReader.NoteObject(instance, reader);
          }
          // Unknown field numbers are skipped, so their data is dropped if the user is written
          // back.
          reader.SkipField();
          continue;
      }
    }
    // An empty message still yields a new ProtoUser with its constructor defaults, so the result
    // is never null.
    if (instance == null)
    {
      instance = new ProtoUser();
      ProtoReader.NoteObject(instance, reader);
    }
    return instance;
  }

  /// <summary>
  /// Writes the save. Field 1 holds the saved user id and is written only when non-zero. Field 2
  /// holds one nested item per dictionary entry, and field 3 one nested item per user in the list.
  /// The two collections are written independently of each other.
  /// </summary>
  private static void Write(ProtoUsersSave protoUsersSave, ProtoWriter writer)
  {
    if (protoUsersSave.GetType() != typeof (ProtoUsersSave))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoUsersSave), protoUsersSave.GetType());
    long savedUserId = protoUsersSave.savedUserID;
    if (savedUserId != 0L)
    {
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
      ProtoWriter.WriteInt64(savedUserId, writer);
    }
    Dictionary<long, ProtoUser> usersOld = protoUsersSave.usersOld;
    if (usersOld != null)
    {
      foreach (KeyValuePair<long, ProtoUser> keyValuePair in usersOld)
      {
        ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
        // Each dictionary entry is passed to the key/value overload inside its own length-prefixed
        // field-2 sub-item.
        SubItemToken token = ProtoWriter.StartSubItem(null, writer);
        Write(keyValuePair, writer);
        ProtoWriter.EndSubItem(token, writer);
      }
    }
    List<ProtoUser> users = protoUsersSave.users;
    if (users == null)
      return;
    foreach (ProtoUser protoUser in users)
    {
      ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
      SubItemToken token = ProtoWriter.StartSubItem(protoUser, writer);
      Write(protoUser, writer);
      ProtoWriter.EndSubItem(token, writer);
    }
  }

  /// <summary>
  /// Reads a save. Like the user reader, it merges into a given instance and returns a new object
  /// for empty input.
  /// </summary>
  private static ProtoUsersSave Read(ProtoUsersSave instance, ProtoReader reader)
  {
    int fieldNumber;
    while ((fieldNumber = reader.ReadFieldHeader()) > 0)
    {
      switch (fieldNumber)
      {
        case 1:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.savedUserID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject(instance, reader);
          }
          // Entries are added to the instance's existing dictionary if it has one. Otherwise a new
          // dictionary is built and assigned only after the run of consecutive field-2 entries
          // ends.
          Dictionary<long, ProtoUser> usersOld = instance.usersOld;
          Dictionary<long, ProtoUser> existingUsersOld = usersOld;
          if (usersOld == null)
            usersOld = new Dictionary<long, ProtoUser>();
          int usersOldField = reader.FieldNumber;
          do
          {
            KeyValuePair<long, ProtoUser> emptyPair = new KeyValuePair<long, ProtoUser>();
            SubItemToken token = ProtoReader.StartSubItem(reader);
            KeyValuePair<long, ProtoUser> pair = Read(emptyPair, reader);
            ProtoReader.EndSubItem(token, reader);
            // Dictionary.Add throws ArgumentException if two entries share a key, or if the key
            // already exists in a dictionary being merged into. A duplicate key therefore aborts
            // the whole read.
            usersOld.Add(pair.Key, pair.Value);
          }
          while (reader.TryReadFieldHeader(usersOldField));
          Dictionary<long, ProtoUser> newUsersOld = existingUsersOld == usersOld ? null : usersOld;
          if (newUsersOld == null)
            continue;
          instance.usersOld = newUsersOld;
          continue;
        case 3:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject(instance, reader);
          }
          List<ProtoUser> users = instance.users;
          List<ProtoUser> existingUsers = users;
          if (users == null)
            users = new List<ProtoUser>();
          // Each user is read into a fresh object within its own sub-item, so consecutive field-3
          // entries become separate list elements.
          int usersField = reader.FieldNumber;
          do
          {
            SubItemToken token = ProtoReader.StartSubItem(reader);
            ProtoUser protoUser = Read((ProtoUser) null, reader);
            ProtoReader.EndSubItem(token, reader);
            users.Add(protoUser);
          }
          while (reader.TryReadFieldHeader(usersField));
          List<ProtoUser> newUsers = existingUsers == users ? null : users;
          if (newUsers == null)
            continue;
          instance.users = newUsers;
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoUsersSave();
            ProtoReader.NoteObject(instance, reader);
          }
          reader.SkipField();
          continue;
      }
    }
    if (instance == null)
    {
      instance = new ProtoUsersSave();
      ProtoReader.NoteObject(instance, reader);
    }
    return instance;
  }

  /// <summary>
  /// Both ids are written unconditionally, so zero values still appear in the output.
  /// </summary>
  private static void Write(ProtoUserAutoLogin protoUserAutoLogin, ProtoWriter writer)
  {
    if (protoUserAutoLogin.GetType() != typeof (ProtoUserAutoLogin))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoUserAutoLogin), protoUserAutoLogin.GetType());
    long gameId = protoUserAutoLogin.gameID;
    ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
    ProtoWriter.WriteInt64(gameId, writer);
    long userId = protoUserAutoLogin.userID;
    ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
    ProtoWriter.WriteInt64(userId, writer);
  }

  /// <summary>
  /// Reads the two ids by field number. Any other field number is skipped, and an empty message
  /// yields a new object.
  /// </summary>
  private static ProtoUserAutoLogin Read(ProtoUserAutoLogin instance, ProtoReader reader)
  {
    int fieldNumber;
    while ((fieldNumber = reader.ReadFieldHeader()) > 0)
    {
      switch (fieldNumber)
      {
        case 1:
          if (instance == null)
          {
            instance = new ProtoUserAutoLogin();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.gameID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoUserAutoLogin();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.userID = reader.ReadInt64();
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoUserAutoLogin();
            ProtoReader.NoteObject(instance, reader);
          }
          reader.SkipField();
          continue;
      }
    }
    if (instance == null)
    {
      instance = new ProtoUserAutoLogin();
      ProtoReader.NoteObject(instance, reader);
    }
    return instance;
  }

  /// <summary>
  /// All three rights fields are written unconditionally. Here this is called only from inside a
  /// user's field-13 sub-item.
  /// </summary>
  private static void Write(ProtoPlayerGroupRights groupUserRights, ProtoWriter writer)
  {
    if (groupUserRights.GetType() != typeof (ProtoPlayerGroupRights))
      TypeModel.ThrowUnexpectedSubtype(typeof (ProtoPlayerGroupRights), groupUserRights.GetType());
    long userId = groupUserRights.userID;
    ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
    ProtoWriter.WriteInt64(userId, writer);
    long groupId = groupUserRights.groupID;
    ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
    ProtoWriter.WriteInt64(groupId, writer);
    // rightsType is an int written as a plain varint rather than zigzag-encoded, so a negative
    // value takes ten bytes on the wire.
    int rightsType = groupUserRights.rightsType;
    ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
    ProtoWriter.WriteInt32(rightsType, writer);
  }

  /// <summary>
  /// Reads a rights record up to the end of its enclosing sub-item, where ReadFieldHeader returns
  /// 0.
  /// </summary>
  private static ProtoPlayerGroupRights Read(ProtoPlayerGroupRights instance, ProtoReader reader)
  {
    int fieldNumber;
    while ((fieldNumber = reader.ReadFieldHeader()) > 0)
    {
      switch (fieldNumber)
      {
        case 1:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.userID = reader.ReadInt64();
          continue;
        case 2:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.groupID = reader.ReadInt64();
          continue;
        case 3:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject(instance, reader);
          }
          instance.rightsType = reader.ReadInt32();
          continue;
        default:
          if (instance == null)
          {
            instance = new ProtoPlayerGroupRights();
            ProtoReader.NoteObject(instance, reader);
          }
          reader.SkipField();
          continue;
      }
    }
    if (instance == null)
    {
      instance = new ProtoPlayerGroupRights();
      ProtoReader.NoteObject(instance, reader);
    }
    return instance;
  }

	/*
	* Hand-written protobuf-net serializer that turns a player's analysis record and its nested item,
	* distractor, adaptation and log entries into tagged binary fields and back. Each type has a
	* Write/Read overload pair, and a parent calls the child's pair inside a length-delimited
	* sub-item, so one top-level call walks the whole object graph. Writers leave out zero and null
	* values, and readers tolerate any field order, repeated fields and unknown tags. Because of this,
	* a reader that fills an existing object keeps that object's value for any field the stream leaves
	* out.
	*/
	private static void Write(QuateVia.Protobuf.Analysis.ProtoAnalysisData obj, ProtoWriter dest) {
		// Only the exact type is accepted; a subclass instance throws rather than silently losing
		// its extra members.
		if(obj.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData),obj.GetType());
		{ // playerID
			long value = obj.playerID;
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
			ProtoWriter.WriteInt64(value, dest);
		}
		{ // totalTrialTime
			long value = obj.totalTrialTime;
			// Zero totals are skipped to save space; the reader then leaves the field at whatever
			// the target object already holds, which is 0 for a freshly constructed one.
			if(value != default(long)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
				ProtoWriter.WriteInt64(value, dest);
			}
		}
		{ // totalLevelTime
			long value = obj.totalLevelTime;
			if(value != default(long)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
				ProtoWriter.WriteInt64(value, dest);
			}
		}
		{ // totalGameTime
			long value = obj.totalGameTime;
			if(value != default(long)) {
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
				ProtoWriter.WriteInt64(value, dest);
			}
		}
		// Each dictionary entry becomes its own occurrence of field 5, wrapped as a sub-item and
		// encoded by the key/value pair overload; a null or empty dictionary writes nothing.
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoModuleTime> moduleTimes = obj.moduleTimes;
		if(moduleTimes!=null)
		foreach(var item in moduleTimes) {
			ProtoWriter.WriteFieldHeader(5, WireType.String, dest);
			// The pair is a value type, so no instance is handed to StartSubItem here, unlike the
			// list items below.
			var token = ProtoWriter.StartSubItem(null, dest);
			Write(item, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge> itemKnowledge = obj.itemKnowledge;
		if(itemKnowledge!=null)
		foreach(var item in itemKnowledge) {
			ProtoWriter.WriteFieldHeader(6, WireType.String, dest);
			var token = ProtoWriter.StartSubItem(null, dest);
			Write(item, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> itemDistractorKnowledge = obj.itemDistractorKnowledge;
		if(itemDistractorKnowledge!=null)
		foreach(var item in itemDistractorKnowledge) {
			ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
			var token = ProtoWriter.StartSubItem(null, dest);
			Write(item, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		// List items keep their order on the wire, and the reader appends them in that same order.
		List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> dimensionAdaptationStates = obj.dimensionAdaptationStates;
		if(dimensionAdaptationStates!=null)
		foreach(var item in dimensionAdaptationStates) {
			ProtoWriter.WriteFieldHeader(8, WireType.String, dest);
			var token = ProtoWriter.StartSubItem(item, dest);
			Write(item, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		List<QuateVia.Protobuf.Logging.ProtoMiniLog> miniLogs = obj.miniLogs;
		if(miniLogs!=null)
		foreach(var item in miniLogs) {
			ProtoWriter.WriteFieldHeader(9, WireType.String, dest);
			var token = ProtoWriter.StartSubItem(item, dest);
			Write(item, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
		{ // totalTrialSelectableTime
			// Field 10 is written after field 9, so tags are not in ascending order; the reader's
			// switch does not depend on order.
			long value = obj.totalTrialSelectableTime;
			if(value != default(long)) {
				ProtoWriter.WriteFieldHeader(10, WireType.Variant, dest);
				ProtoWriter.WriteInt64(value, dest);
			}
		}
	}

	/// <summary>
	/// Decodes fields until ReadFieldHeader returns 0, the end of this message or sub-item, filling
	/// obj if one was passed in, or a new instance otherwise. A scalar that appears twice keeps its
	/// last value.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoAnalysisData Read(QuateVia.Protobuf.Analysis.ProtoAnalysisData obj, ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader())>0)
		switch(fieldNumber) {
			case 1: {
				// The object is created lazily on the first field and registered with the reader
				// through NoteObject before its members are filled.
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				obj.playerID = source.ReadInt64();
				break;
			}
			case 2: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				obj.totalTrialTime = source.ReadInt64();
				break;
			}
			case 3: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				obj.totalLevelTime = source.ReadInt64();
				break;
			}
			case 4: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				obj.totalGameTime = source.ReadInt64();
				break;
			}
			case 5: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				// Entries are added to the existing dictionary when there is one, so decoding into
				// a populated object merges rather than replaces.
				var dict = obj.moduleTimes;
				var original = dict;
				if(dict==null)dict=new Dictionary<string,QuateVia.Protobuf.Analysis.ProtoModuleTime>();
				int field = source.FieldNumber;
				// The do/while consumes every consecutive field-5 entry in one pass; if another
				// tag splits the entries, case 5 runs again and reuses the now-assigned
				// dictionary.
				do {
					var token = ProtoReader.StartSubItem(source);
					// An empty pair goes into the pair overload, which returns the decoded key and
					// value.
					var pair = Read(default(KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoModuleTime>), source);
					ProtoReader.EndSubItem(token, source);
					((ICollection<KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoModuleTime>>)dict).Add(pair);
				} while(source.TryReadFieldHeader(field));
				// The property is written back only when a new collection was created here. For
				// example, if obj.moduleTimes was null, original is null and dict is new, so dict
				// gets assigned; if it already existed, original and dict are the same and nothing
				// is reassigned.
				original = (original == dict) ? null : dict;
				if(original!=null)obj.moduleTimes = original;
				break;
			}
			case 6: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				var dict = obj.itemKnowledge;
				var original = dict;
				if(dict==null)dict=new Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge>();
				int field = source.FieldNumber;
				do {
					var token = ProtoReader.StartSubItem(source);
					var pair = Read(default(KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge>), source);
					ProtoReader.EndSubItem(token, source);
					((ICollection<KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge>>)dict).Add(pair);
				} while(source.TryReadFieldHeader(field));
				original = (original == dict) ? null : dict;
				if(original!=null)obj.itemKnowledge = original;
				break;
			}
			case 7: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				var dict = obj.itemDistractorKnowledge;
				var original = dict;
				if(dict==null)dict=new Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>();
				int field = source.FieldNumber;
				do {
					var token = ProtoReader.StartSubItem(source);
					var pair = Read(default(KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>), source);
					ProtoReader.EndSubItem(token, source);
					((ICollection<KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>>)dict).Add(pair);
				} while(source.TryReadFieldHeader(field));
				original = (original == dict) ? null : dict;
				if(original!=null)obj.itemDistractorKnowledge = original;
				break;
			}
			case 8: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				var list = obj.dimensionAdaptationStates;
				var original = list;
				if(list==null)list=new List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState>();
				int field = source.FieldNumber;
				do {
					var token = ProtoReader.StartSubItem(source);
					// A null target makes the nested reader build a fresh adaptation state for
					// every entry.
					var item = Read((QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)null, source);
					ProtoReader.EndSubItem(token, source);
					list.Add(item);
				} while(source.TryReadFieldHeader(field));
				original = (original == list) ? null : list;
				if(original!=null)obj.dimensionAdaptationStates = original;
				break;
			}
			case 9: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				var list = obj.miniLogs;
				var original = list;
				if(list==null)list=new List<QuateVia.Protobuf.Logging.ProtoMiniLog>();
				int field = source.FieldNumber;
				do {
					var token = ProtoReader.StartSubItem(source);
					var item = Read((QuateVia.Protobuf.Logging.ProtoMiniLog)null, source);
					ProtoReader.EndSubItem(token, source);
					list.Add(item);
				} while(source.TryReadFieldHeader(field));
				original = (original == list) ? null : list;
				if(original!=null)obj.miniLogs = original;
				break;
			}
			case 10: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				obj.totalTrialSelectableTime = source.ReadInt64();
				break;
			}
			// Unknown tags are skipped, so data written with extra fields still loads, and those
			// fields are lost on the next save.
			default:
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
				source.SkipField();
				break;
		}
		// An empty message, with no fields at all, still yields a default instance rather than
		// null.
		if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),source);
		return obj;
	}

	/// <summary>
	/// Writes one item's knowledge record; every member is optional on the wire.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoItemKnowledge obj, ProtoWriter dest) {
		if(obj.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoItemKnowledge))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoItemKnowledge),obj.GetType());
		{ // itemName
			var value = obj.itemName;
			// A null name is left out, and the reader assigns only non-null strings, so a missing
			// name keeps the target's existing value.
			if(value != null) {
				ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
				ProtoWriter.WriteString(value, dest);
			}
		}
		{ // itemKnowledge
			float value = obj.itemKnowledge;
			// The float travels as a fixed 4-byte value. Since -0.0f equals 0f, negative zero is
			// skipped as well, while NaN is not equal to zero and is written.
			if(value != default(float)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, dest);
				ProtoWriter.WriteSingle(value, dest);
			}
		}
		{ // shownCount
			int value = obj.shownCount;
			// Counts are Int32 varints; a negative count would take ten bytes because it is
			// sign-extended to 64 bits.
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // distractorsCount
			int value = obj.distractorsCount;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // learnedTimeStamp
			long value = obj.learnedTimeStamp;
			if(value != default(long)) {
				ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
				ProtoWriter.WriteInt64(value, dest);
			}
		}
	}

	/// <summary>
	/// Mirrors the writer: tags 1 to 5 fill the matching members, and an absent tag leaves the
	/// member untouched.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoItemKnowledge Read(QuateVia.Protobuf.Analysis.ProtoItemKnowledge obj, ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader())>0)
		switch(fieldNumber) {
			case 1: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
				var text = source.ReadString();
				if(text!=null)obj.itemName = text;
				break;
			}
			case 2: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
				// ReadSingle reads the 4-byte fixed value that the writer stored.
				obj.itemKnowledge = source.ReadSingle();
				break;
			}
			case 3: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
				obj.shownCount = source.ReadInt32();
				break;
			}
			case 4: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
				obj.distractorsCount = source.ReadInt32();
				break;
			}
			case 5: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
				obj.learnedTimeStamp = source.ReadInt64();
				break;
			}
			default:
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
				source.SkipField();
				break;
		}
		if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),source);
		return obj;
	}

	/// <summary>
	/// All three counters are skipped when zero, so an all-zero distractor record encodes as an
	/// empty sub-item and reads back as a default instance.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoDistractorData obj, ProtoWriter dest) {
		if(obj.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoDistractorData))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoDistractorData),obj.GetType());
		{ // timesWronglySelected
			int value = obj.timesWronglySelected;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // timesAppearedInAllTrials
			int value = obj.timesAppearedInAllTrials;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // timesAppearedInCorrectTrial
			int value = obj.timesAppearedInCorrectTrial;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
	}

	/// <summary>
	/// Uses the same lazy-create, skip-unknown loop as the other readers; a later repeat of a tag
	/// overwrites the earlier value.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoDistractorData Read(QuateVia.Protobuf.Analysis.ProtoDistractorData obj, ProtoReader source) {
		int fieldNumber;
		while((fieldNumber = source.ReadFieldHeader())>0)
		switch(fieldNumber) {
			case 1: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),source);
				obj.timesWronglySelected = source.ReadInt32();
				break;
			}
			case 2: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),source);
				obj.timesAppearedInAllTrials = source.ReadInt32();
				break;
			}
			case 3: {
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),source);
				obj.timesAppearedInCorrectTrial = source.ReadInt32();
				break;
			}
			default:
				if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),source);
				source.SkipField();
				break;
		}
		// An empty sub-item still returns a new default record, so dictionary values built from it
		// are never null.
		if(obj==null)ProtoReader.NoteObject(obj=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),source);
		return obj;
	}

	/// <summary>
	/// Writes the per-item distractor summary, with scalar counters first and then the
	/// per-distractor map as repeated field 7.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge obj, ProtoWriter dest) {
		if(obj.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge),obj.GetType());
		{ // itemName
			var value = obj.itemName;
			if(value != null) {
				ProtoWriter.WriteFieldHeader(1, WireType.String, dest);
				ProtoWriter.WriteString(value, dest);
			}
		}
		{ // timesAppearedAsTarget
			int value = obj.timesAppearedAsTarget;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // timesCorrectAsTarget
			int value = obj.timesCorrectAsTarget;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // timesAppearedAsDistractorInAllTrials
			int value = obj.timesAppearedAsDistractorInAllTrials;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // timesWronglySelectedAsDistractor
			int value = obj.timesWronglySelectedAsDistractor;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		{ // timesAppearedAsDistractorInCorrectTrial
			int value = obj.timesAppearedAsDistractorInCorrectTrial;
			if(value != default(int)) {
				ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
				ProtoWriter.WriteInt32(value, dest);
			}
		}
		// Each entry of the nested map is its own field-7 sub-item, encoded by the pair overload;
		// the order follows the dictionary's enumeration order.
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoDistractorData> distractorData = obj.distractorData;
		if(distractorData!=null)
		foreach(var item in distractorData) {
			ProtoWriter.WriteFieldHeader(7, WireType.String, dest);
			var token = ProtoWriter.StartSubItem(null, dest);
			Write(item, dest);
			ProtoWriter.EndSubItem(token, dest);
		}
	}

	/*
	* Encodes and decodes the save records in the protobuf wire format through a protobuf-net
	* TypeModel that uses explicit per-type readers and writers. GetKeyImpl maps each supported
	* runtime type to an integer key through knownTypes. Serialize and Deserialize switch on that key
	* and pass the object to the matching static Write or Read overload. Nested messages are framed
	* with StartSubItem/EndSubItem tokens. Each Read overload merges into the instance it is given, or
	* creates and registers one with NoteObject when given null. A key/value pair is written as a
	* small message of its own, with the key as field 1 and the value as field 2.
	*/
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
                        var key = source.ReadString();
                        // A string that reads as null leaves the earlier key unchanged.
                        if (key != default) _key = key;
                        break;
                    }
                case 2:
                    {
                        var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        // The current value is passed in, so the nested reader merges into it
                        // rather than starting fresh. Fields missing from the stream keep the
                        // values they already had.
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(token, source);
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
        return new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemKnowledge>(_key, _value);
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
                        var key = source.ReadString();
                        if (key != default) _key = key;
                        break;
                    }
                case 2:
                    {
                        var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                        if (sub != default) _value = sub;
                        break;
                    }
                default:
                    source.SkipField();
                    break;
            }
        return new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>(_key, _value);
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
                        var key = source.ReadString();
                        if (key != default) _key = key;
                        break;
                    }
                case 2:
                    {
                        var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                        if (sub != default) _value = sub;
                        break;
                    }
                default:
                    source.SkipField();
                    break;
            }
        return new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Analysis.ProtoDistractorData>(_key, _value);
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
                        var key = source.ReadString();
                        if (key != default) _key = key;
                        break;
                    }
                case 2:
                    {
                        var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                        var sub = Read(_value, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                        if (sub != default) _value = sub;
                        break;
                    }
                default:
                    source.SkipField();
                    break;
            }
        return new global::System.Collections.Generic.KeyValuePair<string, global::QuateVia.Protobuf.Player.ProtoPlayedLevel>(_key, _value);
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
                            var token = global::ProtoBuf.ProtoReader.StartSubItem(source);
                            // Each sticker is read from default, so every entry becomes a new
                            // object rather than a merge into an earlier one.
                            var sticker = Read(default(global::QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker), source);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, source);
                            list.Add(sticker);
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
                        var position = Read(current, source);
                        global::ProtoBuf.ProtoReader.EndSubItem(token, source);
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

	/*
	* Sets up a fixed table that gives each stored record type, plus the closed KeyValuePair types
	* that hold dictionary entries, its own integer index from 0 to 38. The table lives in a sealed
	* partial class deriving from protobuf-net's TypeModel. It is static and read-only, so it is built
	* once per process when the class is first used and is shared by every instance.
	*/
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
#pragma warning restore CS1591, CS0612, CS3021, IDE1006
