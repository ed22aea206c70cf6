/*
 * Converts objects to and from a tagged binary format: every value is preceded by a DataType tag,
 * and Write and Read switch on that tag to pick the encoding. Lists, dictionaries and arrays are
 * written as length-prefixed blocks whose elements are written through Write, and read back
 * through Read, so nesting works recursively. Grapho-serializable, custom and protobuf objects
 * carry a type marker beside their bytes so Read can rebuild the right class. Enums and other
 * objects go through BinaryFormatter, whose reads are restricted by a binder. The public entry
 * points Serialize and Deserialize add one leading tag byte around a single Write or Read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using QuateVia.adventuremap.serialization;
using QuateVia.Analysis;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.player.alerts;
using UnityEngine;

namespace QuateVia.ZalnenorTools.serialization
{
    /**
	 * Serialization and deserialization methods for Zalnenor data. Also provides
	 * the different data types available.
	 */
	public static class ZalnenorSerializer
    {
        /// <summary>
        /// Get the class type of a serializable Zalnenor object.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public static System.Type GetSerializableType(GraphoSerializableID id)
        {
            // Maps the id byte stored before a grapho-serializable payload to the class Read
            // instantiates with Activator.CreateInstance, so every returned type needs a public
            // parameterless constructor and must implement IGraphoSerializable.
            switch (id)
            {
                // Returning null marks this id as obsolete; Read then skips the payload, whose
                // bytes it has already consumed, and yields null instead of throwing.
                case GraphoSerializableID.ShopInventoryProgress:
                    return null;
                case GraphoSerializableID.PlayerInventory:
                    return typeof(PlayerInventory);
                case GraphoSerializableID.Player:
                    return typeof(Player);
                case GraphoSerializableID.PlayerProgress:
                    return typeof(PlayerProgress);
                case GraphoSerializableID.PlayedLevels:
                    return typeof(PlayedLevels);
                case GraphoSerializableID.AnalysisData:
                    return typeof(AnalysisData);
                case GraphoSerializableID.AvatarSettings:
                    return typeof(PlayerAvatarSettings);
                case GraphoSerializableID.StickerBook:
                    return typeof(StickerBook);
                case GraphoSerializableID.PlayerGroup:
                    return typeof(PlayerGroup);
                case GraphoSerializableID.PlayerProgressOverview:
                    return typeof(ProgressOverview);
                case GraphoSerializableID.PlayerAlerts:
                    return typeof(PlayerAlerts);
                case GraphoSerializableID.AdventureState:
                    return typeof(AdventureState);
                // An id with no case here throws, so adding a new IGraphoSerializable type
                // requires a new case before its saved data can be read.
                default:
                    throw new System.NotImplementedException(id + " not implemented");
            }
        }

        public static byte[] Serialize(object o)
		{
			// The tag comes from the GetDataType extension on the value, so the caller never
			// chooses the encoding.
			return Serialize(o.GetDataType(), o);
		}

		/// <summary>
		/// Produces the top-level layout: one tag byte, then the value as Write encodes it. For the
		/// int 5 that is the INT tag byte followed by four little-endian bytes, five bytes in all.
		/// </summary>
		private static byte[] Serialize(DataType dataType, object val)
		{
			using (var stream = new MemoryStream())
			{
			    using (var writer = new BinaryWriter(stream))
			    {
			        writer.Write((byte) dataType);
                    Write(writer, dataType, val);
                }
				
				// ToArray is read only after the writer's using block has ended, so all buffered
				// data has been flushed into the stream; MemoryStream.ToArray still works after
				// the stream is closed.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Reverses Serialize: the first byte is taken as the tag and the rest is decoded by Read,
		/// so data must come from Serialize and not from a bare Write call.
		/// </summary>
		public static T Deserialize<T>(byte[] data)
		{
			using (var stream = new MemoryStream(data, 0, data.Length))
			{
			    using (var reader = new BinaryReader(stream))
			    {
			        DataType type = (DataType) reader.ReadByte();
			        object val = Read(reader, type);
			        // Read yields null for empty payloads, zero-length blocks and obsolete types;
			        // those all become default(T) here, while a non-null value of the wrong type
			        // throws InvalidCastException at the cast.
			        if (val == null)
			        {
			            return default(T);
			        }
                    return (T) val;
                }
			}
		}

		/// <summary>
		/// Returns null for a null or empty list, and callers turn that into a length of 0, so an
		/// empty list reads back as null or the caller's default, not as an empty list.
		/// </summary>
		private static byte[] SerializeList(IList list)
		{
			if (list == null || list.Count <= 0)
			{
				return null;
			}

            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(list.Count);

                    // The tag is taken from the first element only and written once; every later
                    // element is encoded with this tag, so mixed lists fail at the casts in Write.
                    DataType firstType = list[0].GetDataType(); //Only one type allowed in a list

                    // Block layout: element count as Int32, one tag byte, then each element
                    // without its own tag. A list of "a" and "b" gives 4 + 1 + 2 + 2 = 9 bytes,
                    // each string being a one-byte length prefix and one character.
                    writer.Write((byte) firstType);

                    foreach (object obj in list)
                    {
                        Serialize(obj);
                        Write(writer, firstType, obj);
                    }

                    writer.Flush();
                }
                return stream.ToArray();
            }
        }

		/// <summary>
		/// Rebuilds a block made by SerializeList; returns null when the count is 0 or every
		/// element reads as null.
		/// </summary>
		private static IList DeserializeList(byte[] bytes)
		{
			IList list = null;
		    using (var stream = new MemoryStream(bytes, 0, bytes.Length))
		    {
		        using (var reader = new BinaryReader(stream))
		        {
                    int count = reader.ReadInt32();
		            DataType typeOfList = (DataType) reader.ReadByte();

		            for (int i = 0; i < count; i++)
		            {
		                try
		                {
		                    // Each element is read with the single tag stored after the count.
		                    object value = Read(reader, typeOfList);

		                    if (value == null)
		                    {
		                        continue;
		                    }

		                    if (list == null)
		                    {
		                        // The list's element type is the runtime type of the first
		                        // non-null value, so a block of ints becomes a List<int>.
		                        list = Activator.CreateInstance(typeof(List<>).MakeGenericType(value.GetType())) as
		                            IList;
		                    }

		                    if (list != null)
		                    {
		                        // An element of a different runtime type makes IList.Add throw
		                        // ArgumentException; the catch below logs it and continues with
		                        // the next element.
		                        list.Add(value);
		                    }
		                }
		                catch (System.Exception e)
		                {
		                    Debug.LogException(e);
		                }
		            }
		        }
		    }

		    return list;
		}

		/// <summary>
		/// Like SerializeList, returns null for a null or empty dictionary so it is written as a
		/// zero length.
		/// </summary>
		private static byte[] SerializeDictionary(IDictionary dict)
		{
			if (dict == null || dict.Count <= 0)
			{
				return null;
			}

            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(dict.Count);

                    // Both tags come from the first key returned by the enumerator and that key's
                    // value, and are written once for the whole block.
                    IEnumerator enumerator = dict.Keys.GetEnumerator();
                    enumerator.MoveNext();

                    object key = enumerator.Current;
                    object value = dict[key];

                    DataType first = key.GetDataType(); //Assumption: all keys have the same type
                    DataType second = value.GetDataType(); //Assumption: all values have the same type

                    // Block layout: entry count as Int32, key tag byte, value tag byte, then
                    // alternating key and value encodings without tags.
                    writer.Write((byte) first);
                    writer.Write((byte) second);

                    foreach (object entryKey in dict.Keys)
                    {
                        object entryValue = dict[entryKey];

                        Write(writer, first, entryKey);
                        Write(writer, second, entryValue);
                    }

                    writer.Flush();
                }
                return stream.ToArray();
            }
        }

		/// <summary>
		/// Rebuilds a block made by SerializeDictionary; returns null when the count is 0 or no
		/// entry has both a non-null key and value.
		/// </summary>
		private static IDictionary DeserializeDictionary(byte[] bytes)
		{
			IDictionary dict = null;
		    using (var stream = new MemoryStream(bytes, 0, bytes.Length))
		    {
		        using (var reader = new BinaryReader(stream))
		        {
		            int count = reader.ReadInt32();

		            var keyType = (DataType) reader.ReadByte();
		            var valueType = (DataType) reader.ReadByte();

		            for (int i = 0; i < count; i++)
		            {
		                try
		                {
		                    object bytesKey = Read(reader, keyType);
		                    object bytesValue = Read(reader, valueType);

		                    // An entry whose key or value decodes to null is dropped rather than
		                    // stored.
		                    if (bytesKey == null || bytesValue == null)
		                    {
		                        continue;
		                    }

		                    if (dict == null)
		                    {
		                        // The dictionary's generic arguments are the runtime types of the
		                        // first complete entry, for example Dictionary<string, int> for a
		                        // string key and int value.
		                        dict =
		                            Activator.CreateInstance(
		                                typeof(Dictionary<,>).MakeGenericType(bytesKey.GetType(),
		                                    bytesValue.GetType())) as IDictionary;
		                    }

		                    if (dict != null)
		                    {
		                        // The indexer overwrites an earlier entry with an equal key; a key
		                        // or value of a different type throws ArgumentException, which the
		                        // catch logs before continuing.
		                        dict[bytesKey] = bytesValue;
		                    }
		                }
		                catch (System.Exception e)
		                {
		                    Debug.LogException(e);
		                }
		            }
		        }
		    }

		    return dict;
		}

		/// <summary>
		/// Reads the Int32 length written by WriteList or WriteBytes; a length of 0 or less reads
		/// nothing more and returns defaultValue.
		/// </summary>
		public static IList ReadList(BinaryReader reader, IList defaultValue = null)
		{

		    int length = reader.ReadInt32();
		    if (length > 0)
		    {
		        return DeserializeList(reader.ReadBytes(length));
		    }

		    return defaultValue;
		}

        /// <summary>
        /// Same framing as ReadList for blocks written by WriteDictionary or WriteBytes.
        /// </summary>
        public static IDictionary ReadDictionary(BinaryReader reader, IDictionary defaultValue = null)
        {
            int length = reader.ReadInt32();
            if (length > 0)
            {
                return DeserializeDictionary(reader.ReadBytes(length));
            }

            return defaultValue;
        }

        /**
         * Serializes and writes the contents of a list to the writer. If the list is null, assumes an empty list.
         * 
         * @param writer
         *      writer to write to
         * @param list
         *      list to serialize and write, if null an empty list
         */
        public static void WriteList(BinaryWriter writer, IList list)
        {
            // Frames the block as an Int32 byte length followed by the block, so readers can take
            // the whole block with one ReadBytes call; the 9-byte block above is written as 9 then
            // those 9 bytes.
            int length = 0; //Default length 0
            byte[] bytes = SerializeList(list);

            if (bytes != null && bytes.Length > 0)
                length = bytes.Length;

            writer.Write(length);

            if (length > 0)
                writer.Write(bytes);
        }

        /// <summary>
        /// Same framing as WriteList; a null or empty dictionary is written as just a zero length.
        /// </summary>
        public static void WriteDictionary(BinaryWriter writer, IDictionary dict)
        {
            int length = 0; //Default length 0

            byte[] bytes = SerializeDictionary(dict);

            if (bytes != null && bytes.Length > 0)
                length = bytes.Length;

            writer.Write(length);

            if (length > 0)
                writer.Write(bytes);
        }

		/// <summary>
		/// Decodes one value whose tag is already known; the reader must be positioned exactly
		/// where Write left it for that tag, since no case checks the bytes it reads.
		/// </summary>
		public static object Read(BinaryReader reader, DataType dataType)
		{
			object value = null;

			switch (dataType)
			{
				case DataType.RAW_BYTES:
					{
						// Raw bytes with a length of 0 read back as null, not as an empty array.
						int length = reader.ReadInt32();
						if (length > 0)
						{
							value = reader.ReadBytes(length);
						}
						break;
					}
				case DataType.BOOL:
					value = reader.ReadBoolean();
					break;
				case DataType.BYTE:
					value = reader.ReadByte();
					break;
				case DataType.FLOAT:
					value = reader.ReadSingle();
					break;
				case DataType.DOUBLE:
					value = reader.ReadDouble();
					break;
				case DataType.INT:
					int intValue = reader.ReadInt32();
					value = intValue;
					break;
				case DataType.SHORT:
					value = reader.ReadInt16();
					break;
				case DataType.LONG:
				    value = reader.ReadInt64();
					break;
				case DataType.STRING:
					value = reader.ReadString();
					break;
				case DataType.LIST:
					value = ReadList(reader);
					break;
				case DataType.DICTIONARY:
					value = ReadDictionary(reader);
					break;
				case DataType.ARRAY:
					{
						// Arrays are stored as list blocks; the array's element type is the
						// runtime type of the first element, so an int[] of 1 and 2 comes back as
						// Int32[] of length 2.
						IList list = ReadList(reader);
						if (list != null && list.Count > 0)
						{
							Array toReturn = Array.CreateInstance(list[0].GetType(), list.Count);
							list.CopyTo(toReturn, 0);
							value = toReturn;
						}
						break;
					}
                case DataType.GRAPHO_SERIALIZABLE:
                    {
                        int length = reader.ReadInt32();

                        if (length > 0)
                        {
                            // The stored length counts only the payload, so the id byte is read
                            // before ReadBytes takes exactly that many bytes.
                            GraphoSerializableID id = (GraphoSerializableID)reader.ReadByte();
                            byte[] bytes = reader.ReadBytes(length);
                            System.Type type = GetSerializableType(id);
                            if (type == null)
                            {
                                // This is an old type that's no longer used, skip this value
                                Debug.Log("Read obsolete serialized data, skipping..");
                                // The payload has already been read, so returning here leaves the
                                // reader aligned at the next value.
                                return null;
                            }
                            var serializable = (IGraphoSerializable)Activator.CreateInstance(type);
                            serializable.Deserialize(bytes);
                            value = serializable;
                        }

                        break;
                    }
                case DataType.PROTOBUF:
                    {
                        int length = reader.ReadInt32();
                        if (length > 0)
                        {
                            // The assembly-qualified type name written by Write precedes the
                            // payload; if it cannot be resolved the payload is still consumed and
                            // the value stays null.
                            string typeName = reader.ReadString();
                            byte[] bytes = reader.ReadBytes(length);
                            System.Type type = System.Type.GetType(typeName);
                            if (type == null)
                            {
                                Debug.LogError("Could not load protobuf type " + typeName);
                            } else
                            {
                                value = ProtoSerializer.DeserializeProtoObject(bytes, type);
                            }
                        }

                        break;
                    }
                case DataType.CUSTOM:
                    {
                        int length = reader.ReadInt32();
                        
                        if (length > 0)
                        {
                            // As with grapho-serializable data, the type byte sits between the
                            // length and the payload; GetClass throws NotImplementedException for
                            // an unsupported type byte.
                            var customType = (CustomSerializationType)reader.ReadByte();
                            byte[] bytes = reader.ReadBytes(length);
                            var obj = (ICustomSerializable)Activator.CreateInstance(customType.GetClass());
                            obj.Deserialize(bytes);
                            value = obj;
                        }

                        break;
                    }
                case DataType.ENUM:
					{
						// Enum payloads use a single-byte length, matching Write, which refuses
						// payloads longer than 255 bytes.
						int length = reader.ReadByte();
						if (length > 0)
						{
							byte[] bytes = reader.ReadBytes(length);
							value = DeserializeBinaryFormatter(bytes);
						}

						break;
					}
				case DataType.OTHER_OBJECT:
					{
						int length = reader.ReadInt32();
						if (length > 0)
						{
							byte[] bytes = reader.ReadBytes(length);
                            value = DeserializeBinaryFormatter(bytes);
						}

						break;
					}
				default:
					throw new IOException("Unrecognized data type " + dataType);
			}

			return value;
		}

		/// <summary>
		/// Encodes a value for a known tag without writing the tag itself; each case must match its
		/// counterpart in Read byte for byte. A DataType with no case here writes nothing, while
		/// Read throws IOException for an unrecognized one.
		/// </summary>
		public static void Write(BinaryWriter writer, DataType dataType, object val)
		{
			switch (dataType)
			{
				case DataType.RAW_BYTES:
					{
						// Unlike Read, which returns null for a zero length, an empty array is
						// written here as length 0 and nothing more.
						byte[] bytes = (byte[]) val;

						writer.Write(bytes.Length);
						writer.Write(bytes);

						return;
					}
				case DataType.BOOL:
					writer.Write((bool) val);
					break;
				case DataType.BYTE:
					writer.Write((byte) val);
					break;
				case DataType.FLOAT:
					writer.Write((float) val);
					break;
				case DataType.DOUBLE:
					writer.Write((double) val);
					break;
				case DataType.INT:
					writer.Write((int) val);
					break;
				case DataType.SHORT:
					writer.Write((short) val);
					break;
				case DataType.LONG:
					writer.Write((long) val);
					break;
				case DataType.STRING:
					writer.Write((string) val);
					break;
                case DataType.GRAPHO_SERIALIZABLE:
                    {
                        var serializable = (IGraphoSerializable)val;
                        byte[] bytes = serializable.Serialize();
                        // A null or empty payload is written as length 0 with no id byte, which
                        // Read turns into null.
                        int length = 0; //Default length 0

                        if (bytes != null)
                            length = bytes.Length;

                        writer.Write(length);

                        if (length > 0)
                        {
                            GraphoSerializableID id = serializable.GetSerializableID();
                            writer.Write((byte) id);
                            writer.Write(bytes);
                        }
                        break;
                    }
                case DataType.PROTOBUF:
                    {
                        byte[] bytes = ProtoSerializer.SerializeProtoObject(val);
                        int length = 0; //Default length 0

                        if (bytes != null)
                            length = bytes.Length;

                        writer.Write(length);

                        if (length > 0)
                        {
                            // The assembly-qualified name lets Read resolve the type with
                            // Type.GetType without knowing it in advance.
                            string typeName = val.GetType().AssemblyQualifiedName;
                            writer.Write(typeName);
                            writer.Write(bytes);
                        }
                        break;
                    }
                case DataType.CUSTOM:
                    {
                        var serializable = (ICustomSerializable)val;
                        byte[] bytes = serializable.Serialize();
                        int length = 0; //Default length 0

                        if (bytes != null)
                            length = bytes.Length;

                        writer.Write(length);

                        if (length > 0)
                        {
                            // Written after the length and before the payload, the order Read
                            // expects.
                            writer.Write((byte)serializable.GetCustomSerializationType());
                            writer.Write(bytes);
                        }
                        break;
                    }
                case DataType.LIST:
					// WriteBytes adds the Int32 length that ReadList and ReadDictionary read
					// first; a null block from an empty collection becomes length 0.
					WriteBytes(writer, SerializeList((IList) val));
					break;
				case DataType.DICTIONARY:
					WriteBytes(writer, SerializeDictionary((IDictionary) val));
					break;
				case DataType.ARRAY:
					WriteBytes(writer, SerializeList((IList) val));
					break;
				case DataType.ENUM:
					byte[] bytesEnum = SerializeBinaryFormatter(val);

					int enumLength = 0; //Default length 0
					if (bytesEnum != null)
						enumLength = bytesEnum.Length;

					// Read takes this length from one byte, so a longer payload would not
					// round-trip and is rejected with IOException.
					if (enumLength > byte.MaxValue)
						throw new IOException("Serialized enum too long: " + enumLength + " bytes");

					writer.Write((byte)enumLength);

					if (enumLength > 0)
						writer.Write(bytesEnum);
                    break;
				case DataType.OTHER_OBJECT:
					WriteBytes(writer, SerializeBinaryFormatter(val));
					break;
			}
		}

		/// <summary>
		/// Writes an Int32 length and then the bytes; null or empty input writes only 0.
		/// </summary>
		private static void WriteBytes(BinaryWriter writer, byte[] bytes)
		{
			int length = 0; //Default length 0

			if (bytes != null)
				length = bytes.Length;

			writer.Write(length);

			if (length > 0)
				writer.Write(bytes);
		}

        /// <summary>
        /// Used for ENUM and OTHER_OBJECT values, so such values must be types BinaryFormatter can
        /// serialize and that OwnTypesBinder admits on the way back.
        /// </summary>
        private static byte[] SerializeBinaryFormatter(object val)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, val);
                return stream.ToArray();
            }
        }

        private static object DeserializeBinaryFormatter(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes, 0, bytes.Length))
            {
                // The binder admits only the types this program writes here, so data altered
                // outside it can't make the formatter build any other type.
                var formatter = new BinaryFormatter { Binder = new OwnTypesBinder() };
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Admits enums, the game's own types, and the primitives, text, arrays and List,
        /// Dictionary and HashSet collections (with their pairs and equality comparers) they hold;
        /// any other type stops the read with a SerializationException.
        /// </summary>
        private sealed class OwnTypesBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                // BinaryFormatter reports assembly and type names separately; they are joined into
                // an assembly-qualified name for Type.GetType, and an unresolved type is rejected
                // like a disallowed one.
                System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAdmitted(type))
                    throw new SerializationException("Type not allowed in saved data: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks nested types recursively: arrays by element type and generic types by
            /// definition and every argument. Dictionary&lt;string, List&lt;int&gt;&gt; passes
            /// because Dictionary&lt;,&gt; and List&lt;&gt; are listed, string is admitted and int
            /// is primitive.
            /// </summary>
            private static bool IsAdmitted(System.Type type)
            {
                if (type.IsArray)
                    return IsAdmitted(type.GetElementType());
                if (type.IsGenericType)
                {
                    System.Type definition = type.GetGenericTypeDefinition();
                    // The comparer clause covers generic types from the core library in
                    // System.Collections.Generic whose names end in EqualityComparer`1, such as
                    // the comparer a serialized Dictionary or HashSet carries.
                    bool known = definition.Assembly == typeof(ZalnenorSerializer).Assembly
                        || definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>) || definition == typeof(KeyValuePair<,>)
                        || definition.Assembly == typeof(object).Assembly && definition.Namespace == "System.Collections.Generic" && definition.Name.EndsWith("EqualityComparer`1");
                    return known && Array.TrueForAll(type.GetGenericArguments(), IsAdmitted);
                }
                // Non-generic types from this program's assembly are admitted, as are enums from
                // any assembly.
                return type.IsEnum || type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan)
                    || type.Assembly == typeof(ZalnenorSerializer).Assembly;
            }
        }

        #region Convenience functions

        /// <summary>
        /// Serialize an object and write it to a file. (uses global file settings)        
        /// </summary>
        public static void SerializeToBinaryFileAuto(object obj, FileInfo file)
        {
            // Uses FileOperations.DefaultFileFlags for the write.
            SerializeToBinaryFileAuto(obj, file, FileOperations.DefaultFileFlags);
        }

        /// <summary>
        /// Serialize an object and write it to a file.
        /// </summary>
        public static void SerializeToBinaryFileAuto(object obj, FileInfo file, FileFlags flags)
        {
            // The file receives exactly the bytes from Serialize, starting with the tag byte that
            // DeserializeBinaryFileAuto expects.
            FileOperations.WriteBinaryFileAuto(Serialize(obj), file, flags);
        }

        /// <summary>
        /// Deserialize an object from a file. (uses global file settings)        
        /// </summary>
        public static T DeserializeBinaryFileAuto<T>(FileInfo file)
        {
            // Reads the whole file's bytes and decodes them as one tagged value, so the file must
            // have been written by SerializeToBinaryFileAuto or hold the same layout.
            return Deserialize<T>(FileOperations.ReadBinaryFileBytesAuto(file));
        }

        #endregion
    }
}
