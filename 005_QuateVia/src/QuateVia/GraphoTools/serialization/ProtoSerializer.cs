/*
 * Reads and writes the save data records (players, users, progress, logs ...) as protobuf bytes
 * through the precompiled model SaveDataSerializer. Lists and primitives, which the model has no
 * key for, go through protobuf-net's own handling of such types.
 */
using System;
using System.IO;
using ProtoBuf.Meta;

namespace QuateVia.GraphoTools.serialization
{
	public static class ProtoSerializer
	{
		public static readonly TypeModel Serializer = new SaveDataSerializer();

		public static byte[] SerializeProtoObject<T>(T obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				Serializer.Serialize(stream, obj);
				return stream.ToArray();
			}
		}

		public static T DeserializeProtoObject<T>(byte[] bytes)
		{
			return (T)DeserializeProtoObject(bytes, typeof(T));
		}

		public static object DeserializeProtoObject(byte[] bytes, Type type)
		{
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				return Serializer.Deserialize(stream, null, type);
			}
		}
	}
}
