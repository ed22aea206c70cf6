/*
 * Maps a runtime value to a DataType tag by testing its type in a fixed order, so a value matching
 * several tests gets the first match. byte[] comes before the collection tests, so byte arrays are
 * RAW_BYTES rather than ARRAY, and the two serialization interfaces come before the primitive and
 * collection tests. ItemCase values map to BYTE and are tested ahead of the Enum test, which would
 * otherwise take any enum. Collections split into array, list and dictionary, and any other
 * collection throws. Types the protobuf serializer accepts become PROTOBUF and the rest
 * OTHER_OBJECT. A null value fails every is-test and throws at GetType.
 */
using QuateVia.adaptation;
using System;

namespace QuateVia.GraphoTools.serialization
{
    public static class DataTypeExtensions
    {
        public static DataType GetDataType(this object val)
        {
            if (val is byte[])
            {
                return DataType.RAW_BYTES;
            }

            if (val is IGraphoSerializable)
            {
                return DataType.GRAPHO_SERIALIZABLE;
            }

            if (val is ICustomSerializable)
            {
                return DataType.CUSTOM;
            }

            if (val is byte)
            {
                return DataType.BYTE;
            }

            if (val is bool)
            {
                return DataType.BOOL;
            }

            if (val is int)
            {
                return DataType.INT;
            }

            if (val is short)
            {
                return DataType.SHORT;
            }

            if (val is long)
            {
                return DataType.LONG;
            }

            if (val is float)
            {
                return DataType.FLOAT;
            }

            if (val is double)
            {
                return DataType.DOUBLE;
            }

            if (val is string)
            {
                return DataType.STRING;
            }

            if (val is ItemCase)
            {
                return DataType.BYTE;
            }

            if (val is Enum)
            {
                return DataType.ENUM;
            }

            if (val is System.Collections.ICollection)
            {
                if (val.GetType().IsArray)
                {
                    return DataType.ARRAY;
                }

                if (val is System.Collections.IList)
                {
                    return DataType.LIST;
                }

                if (val is System.Collections.IDictionary)
                {
                    return DataType.DICTIONARY;
                }

                throw new NotImplementedException("Collection type " + val.GetType() + " not supported");
            }

            if (ProtoSerializer.Serializer.CanSerialize(val.GetType()))
            {
                return DataType.PROTOBUF;
            }

            return DataType.OTHER_OBJECT;
        }

        /// <summary>
        /// Signature for a function that rebuilds a T from its serialized bytes.
        /// </summary>
        public delegate T DeserializeDelegate<T>(byte[] data);
    }
}
