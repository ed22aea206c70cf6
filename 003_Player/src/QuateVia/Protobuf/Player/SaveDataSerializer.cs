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
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using Player=QuateVia.Protobuf.Player;
#pragma warning disable CS1591, CS0612, CS3021, IDE1006
    public sealed partial class SaveDataSerializer : global::ProtoBuf.Meta.TypeModel
    {
        /// <summary>
        /// Writes one progress record. Fields 1 to 3 are always written, even when zero, so a
        /// reader always receives them. Field 6 is written only when non-zero, and each list
        /// element gets its own field-4 header.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayerProgress obj, global::ProtoBuf.ProtoWriter writer)
        {
            var typedObj = (global::QuateVia.Protobuf.Player.ProtoPlayerProgress)obj;
            // Only the exact type may be written, because no fields of a derived type would be
            // emitted; any subclass throws here before a byte is written.
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgress)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgress), obj.GetType());
            // Each field starts with a header equal to field number times 8 plus the wire type.
            // For example, playerID 300 is written as 0x08 followed by the varint bytes 0xAC 0x02.
            ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        	var bytesData = typedObj.playerID;
        	ProtoWriter.WriteInt64(bytesData, writer);
            ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
        	var bytesData0 = typedObj.coinCount;
        	ProtoWriter.WriteInt32(bytesData0, writer);
            ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
        	var bytesData1 = typedObj.timeStamp;
        	ProtoWriter.WriteInt64(bytesData1, writer);
            {
            	// A null list and an empty list produce identical output: no field-4 bytes at all.
            	var list = typedObj.progressData;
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
            if (typedObj.playedLevels != null)
            {
                ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
                var subValue0 = typedObj.playedLevels;
                var token0 = ProtoWriter.StartSubItem(subValue0 , writer);
                
                 Write(subValue0, writer);
                 ProtoWriter.EndSubItem(token0, writer);
            }
            var bytesData2 = typedObj.graphoPoints;
            // A zero graphoPoints produces no bytes, so reading such data leaves graphoPoints
            // unchanged on the target object, unlike fields 1 to 3.
            if(bytesData2 != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(bytesData2, writer);
            }

        }
        /// <summary>
        /// Fills obj, or a new instance if obj is null, from the fields of the current message.
        /// ReadFieldHeader returns 0 at the end of the message or sub-item, which ends the loop.
        /// When a scalar field appears more than once, the last value read wins.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerProgress Read(global::QuateVia.Protobuf.Player.ProtoPlayerProgress obj, global::ProtoBuf.ProtoReader reader)
        {
            int num;
            while ((num = reader.ReadFieldHeader()) > 0)
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (num != 4)
                        {
                            if (num != 5)
                            {
                                if (num != 6)
                                {
                                    // Unknown field numbers are skipped, not rejected, so data
                                    // that carries extra fields still loads.
                                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                                    reader.SkipField();                                }
                                else
                                {
                                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                                    var scalar = reader.ReadInt64();
                                    obj.graphoPoints = scalar;
                                    
                                }
                            }
                            else
                            {
                                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                                // The existing playedLevels is passed into the nested Read so that
                                // its fields are updated in place. The field is reassigned only
                                // when a non-null result comes back.
                                SubItemToken token0 = ProtoReader.StartSubItem(reader);
                                var oldValue0 = obj.playedLevels;
                                var subValue0 = Read(oldValue0, reader);
                                ProtoReader.EndSubItem(token0, reader);
                                if (subValue0 != null) obj.playedLevels = subValue0;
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
                                var item0 = list;
                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                // Each entry is read into a default (null) value, so every list
                                // element is a new instance.
                                var listValue0 = Read(default(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData), reader);
                                ProtoReader.EndSubItem(token, reader);
                                item0.Add(listValue0);
                            } while (reader.TryReadFieldHeader(field));
                            // Assigns the list only when a new one was created; otherwise the
                            // existing list has already been filled in place.
                            if (oldValue != list) obj.progressData = list;
                        }
                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                        var scalar0 = reader.ReadInt64();
                        obj.timeStamp = scalar0;
                        
                    }
                }
                else
                {
                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                    var scalar1 = reader.ReadInt32();
                    obj.coinCount = scalar1;
                    
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgress(); ProtoReader.NoteObject(obj, reader);}
                var scalar2 = reader.ReadInt64();
                obj.playerID = scalar2;
                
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
            var typedObj = (global::QuateVia.Protobuf.Player.ProtoPlayerProgressData)obj;
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData), obj.GetType());
            ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        	var bytesData = typedObj.progressID;
        	ProtoWriter.WriteUInt16(bytesData, writer);
            ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
        	var bytesData0 = typedObj.dataType;
        	ProtoWriter.WriteByte(bytesData0, writer);
            // A null payload omits field 3; an empty array is still written as a zero-length
            // field.
            if (typedObj.bytes != null)
            {
                ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
            	ProtoWriter.WriteBytes(typedObj.bytes, writer);
            }

        }
        /// <summary>
        /// Reads one progress entry. Missing fields keep the values the target object already had.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerProgressData Read(global::QuateVia.Protobuf.Player.ProtoPlayerProgressData obj, global::ProtoBuf.ProtoReader reader)
        {
            int num;
            while ((num = reader.ReadFieldHeader()) > 0)
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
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
                    var scalar = reader.ReadByte();
                    obj.dataType = scalar;
                    
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
                var scalar0 = reader.ReadUInt16();
                obj.progressID = scalar0;
                
            }
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressData(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }
    
        /// <summary>
        /// Writes a summary holding only totalPlayTime, which is always written, even as zero.
        /// </summary>
        private static void Write(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary obj, global::ProtoBuf.ProtoWriter writer)
        {
            var typedObj = (global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary)obj;
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary), obj.GetType());
            ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
        	var bytesData = typedObj.totalPlayTime;
        	ProtoWriter.WriteInt64(bytesData, writer);

        }
        /// <summary>
        /// Reads a summary. Every field other than 1 is skipped.
        /// </summary>
        private static global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary Read(global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary obj, global::ProtoBuf.ProtoReader reader)
        {
            int num;
            while ((num = reader.ReadFieldHeader()) > 0)
            if (num != 1)
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary(); ProtoReader.NoteObject(obj, reader);}
                reader.SkipField();            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerProgressSummary(); ProtoReader.NoteObject(obj, reader);}
                var scalar = reader.ReadInt64();
                obj.totalPlayTime = scalar;
                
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
            var typedObj = (global::QuateVia.Protobuf.Player.ProtoPlayerGroup)obj;
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoPlayerGroup)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoPlayerGroup), obj.GetType());
            if (typedObj.groupName != null)
            {
                ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            	ProtoWriter.WriteString(typedObj.groupName, writer);
            }
            {
            	var list = typedObj.playerIDs;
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
        	var bytesData = typedObj.groupID;
        	ProtoWriter.WriteInt64(bytesData, writer);
            var boolData = typedObj.isShared;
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
            int num;
            while ((num = reader.ReadFieldHeader()) > 0)
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (num != 4)
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                            reader.SkipField();                        }
                        else
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                            var scalar = reader.ReadBoolean();
                            obj.isShared = scalar;
                            
                        }
                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoPlayerGroup(); ProtoReader.NoteObject(obj, reader);}
                        var scalar0 = reader.ReadInt64();
                        obj.groupID = scalar0;
                        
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
                var scalar1 = reader.ReadString();
                // A null result leaves the current groupName in place.
                if (scalar1 != null) obj.groupName = scalar1;
                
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
            var typedObj = (global::QuateVia.Protobuf.Player.ProtoProgressOverview)obj;
            if(obj.GetType() != typeof(global::QuateVia.Protobuf.Player.ProtoProgressOverview)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::QuateVia.Protobuf.Player.ProtoProgressOverview), obj.GetType());
            if (typedObj.playerPicture != null)
            {
                ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            	ProtoWriter.WriteBytes(typedObj.playerPicture, writer);
            }
        	var bytesData = typedObj.totalPlayTime;
            // A zero totalPlayTime is omitted, so a reader keeps its existing value for it.
            if(bytesData != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(bytesData, writer);
            }
        	var bytesData0 = typedObj.totalLevelTime;
            if(bytesData0 != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(bytesData0, writer);
            }
        	var bytesData1 = typedObj.totalCorrectPercentage;
            if(bytesData1 != default(float)) 
            {
                // A float uses the fixed 32-bit wire type. It is always four bytes after the
                // header 0x25, whatever its value.
                ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Fixed32, writer);
            	ProtoWriter.WriteSingle(bytesData1, writer);
            }
        	var bytesData2 = typedObj.timeStamp;
            if(bytesData2 != default(long)) 
            {
                ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt64(bytesData2, writer);
            }
            {
            	// Each key/value pair is written as one field-6 sub-item through the KeyValuePair
            	// overload of Write. The order of the output follows the dictionary's enumeration
            	// order.
            	var dict = typedObj.stringsMap;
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
            var intData = typedObj.playerStatsDataVersion;
            // A playerStatsDataVersion of 0 is not written.
            if(intData != default(int)) 
            {
                ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, writer);
            	ProtoWriter.WriteInt32(intData, writer);
            }
            {
            	// varyingData is stored the same way as stringsMap, with one field-8 sub-item per
            	// entry.
            	var dict = typedObj.varyingData;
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
            int num;
            while ((num = reader.ReadFieldHeader()) > 0)
            if (num != 1)
            {
                if (num != 2)
                {
                    if (num != 3)
                    {
                        if (num != 4)
                        {
                            if (num != 5)
                            {
                                if (num != 6)
                                {
                                    if (num != 7)
                                    {
                                        if (num != 8)
                                        {
                                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                            reader.SkipField();                                        }
                                        else
                                        {
                                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                            global::System.Collections.Generic.Dictionary<string, byte[]> oldValue3;
                                            // Creates a dictionary only when the object has none;
                                            // otherwise the pairs are added to the existing one.
                                            var dict = oldValue3 = obj.varyingData;
                                            if (oldValue3 == null)
                                            {
                                                dict = new global::System.Collections.Generic.Dictionary<string, byte[]>();
                                            }
                                            var field = reader.FieldNumber;
                                            // Reads consecutive field-8 pairs in one pass.
                                            // Dictionary's ICollection Add throws on a key that is
                                            // already present, whether the repeat comes from the
                                            // data or from reading into a filled object.
                                            do {
                                                var item3 = dict;
                                                global::System.Collections.Generic.KeyValuePair<string, byte[]> tmpItem3;
                                                // Each pair starts from a default value before its
                                                // sub-item is read.
                                                tmpItem3 = default(global::System.Collections.Generic.KeyValuePair<string, byte[]>);
                                                SubItemToken token = ProtoReader.StartSubItem(reader);
                                                var pair3 = Read(tmpItem3, reader);
                                                ProtoReader.EndSubItem(token, reader);
                                                ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, byte[]>>)item3).Add(pair3);
                                            } while (reader.TryReadFieldHeader(field));
                                            // Assigns the dictionary only when a new one was
                                            // created.
                                            if (oldValue3 != dict) obj.varyingData = dict;
                                        }
                                    }
                                    else
                                    {
                                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                        // A version number that is absent from the data leaves the
                                        // current value unchanged.
                                        var scalar = reader.ReadInt32();
                                        obj.playerStatsDataVersion = scalar;
                                        
                                    }
                                }
                                else
                                {
                                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                    global::System.Collections.Generic.Dictionary<string, string> oldValue;
                                    // stringsMap follows the same rules as varyingData: entries
                                    // are added to an existing map, and a repeated key throws.
                                    var dict0 = oldValue = obj.stringsMap;
                                    if (oldValue == null)
                                    {
                                        dict0 = new global::System.Collections.Generic.Dictionary<string, string>();
                                    }
                                    var field0 = reader.FieldNumber;
                                    // Stops when the next header is not field 6, leaving that
                                    // header to the outer loop.
                                    do {
                                        var item = dict0;
                                        global::System.Collections.Generic.KeyValuePair<string, string> tmpItem;
                                        tmpItem = default(global::System.Collections.Generic.KeyValuePair<string, string>);
                                        SubItemToken token0 = ProtoReader.StartSubItem(reader);
                                        var pair = Read(tmpItem, reader);
                                        ProtoReader.EndSubItem(token0, reader);
                                        ((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string, string>>)item).Add(pair);
                                    } while (reader.TryReadFieldHeader(field0));
                                    // Assigns the map only when a new one was created.
                                    if (oldValue != dict0) obj.stringsMap = dict0;
                                }
                            }
                            else
                            {
                                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                                var scalar0 = reader.ReadInt64();
                                obj.timeStamp = scalar0;
                                
                            }
                        }
                        else
                        {
                            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                            // Reads the four-byte float written under the fixed 32-bit wire type.
                            var scalar1 = reader.ReadSingle();
                            obj.totalCorrectPercentage = scalar1;
                            
                        }
                    }
                    else
                    {
                        if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                        var scalar2 = reader.ReadInt64();
                        obj.totalLevelTime = scalar2;
                        
                    }
                }
                else
                {
                    if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                    var scalar3 = reader.ReadInt64();
                    obj.totalPlayTime = scalar3;
                    
                }
            }
            else
            {
                if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
                // AppendBytes joins any new bytes to an existing picture, so reading into an
                // overview that already holds a picture lengthens it and does not replace it.
                var scalar4 = ProtoReader.AppendBytes(obj.playerPicture, reader);
                if (scalar4 != null) obj.playerPicture = scalar4;
                
            }
            // An empty message yields a new overview instead of null.
            if (obj == null) {obj = new global::QuateVia.Protobuf.Player.ProtoProgressOverview(); ProtoReader.NoteObject(obj, reader);}
            return obj;
        }
    }
#pragma warning restore CS1591, CS0612, CS3021, IDE1006
