/*
 * Serialises a client request into the binary frame the server expects. Values queued with the
 * public AddParameter overloads are kept in two parallel lists, one holding the value and one its
 * one-byte type code. GetPacket then writes each value through the matching private overload, as a
 * type byte followed by big-endian data. It wraps the result in a three-byte header of protocol
 * version, flags and command. The payload is gzip-compressed when it exceeds 50 bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using System.IO;
using System.Text;
using QuateVia.compression;

namespace QuateVia.connection {
	public class GraphoRequestPacket {
		/// <summary>
		/// Parallel to parameterTypes: entry i of each list describes the same parameter, and both
		/// lists must always have the same length.
		/// </summary>
		private List<System.Object> parameters = new List<System.Object>();

		/// <summary>
		/// Bit in the header flags byte marking a gzip payload; GraphoResponsePacket tests the same
		/// bit when reading replies.
		/// </summary>
		public const byte GZIP_FLAG = 1;
		private const byte dataTypeInteger = 1;
		private const byte dataTypeFloat = 2;
		private const byte dataTypeString = 3;
		private const byte dataTypeBinary = 5;
		private const byte dataTypeBoolean = 6;
		private const byte dataTypeLong = 7;
		private const byte dataTypeDate = 8;
		private const byte dataTypeByte = 9;

		private List<byte> parameterTypes = new List<byte>();
		/// <summary>
		/// Holds the version passed to the most recent GetPacket call and stays 0 until the packet
		/// is first built.
		/// </summary>
		public int protocolVersion { get; private set; }
		private readonly GraphoServerCommands commandType;

		public GraphoRequestPacket(GraphoServerCommands commandType)
			: base() {
			this.commandType = commandType;
		}
 
//---------------------------------------------------------------------------------------------------------
	    public GraphoServerCommands GetCommand(){ 
			return commandType; }
//---------------------------------------------------------------------------------------------------------
		public byte[] GetPacket(int protocolVersion) {
			MemoryStream ms = new MemoryStream();
			BinaryWriter parameterStream = new BinaryWriter(ms);
			for(int i = 0; i < parameters.Count; i++) {
				object parameter = parameters[i];
				// Each cast matches the type code stored with the value, so the list's object is
				// unboxed back to the exact type that was added.
				switch(parameterTypes[i]) {
				case dataTypeInteger: AddParameter(parameterStream, (int)parameter); break;
				case dataTypeFloat: AddParameter(parameterStream, (float)parameter); break;
				case dataTypeString: AddParameter(parameterStream, (String)parameter); break;
				case dataTypeBinary: AddParameter(parameterStream, (byte[])parameter); break;
				case dataTypeBoolean: AddParameter(parameterStream, (bool)parameter); break;
				case dataTypeLong: AddParameter(parameterStream, (long)parameter); break;
				case dataTypeDate: AddParameter(parameterStream, (DateTime)parameter); break;
				case dataTypeByte: AddParameter(parameterStream, (byte)parameter); break;
				default:
					Debug.LogError("Unknown packet data type " + parameter.GetType());
					break;
				}
			}
			this.protocolVersion = protocolVersion;
			// Closing the writer leaves the stream's contents readable through ms.ToArray.
			parameterStream.Close();
			using(MemoryStream rms = new MemoryStream()) {
				using(BinaryWriter writer = new BinaryWriter(rms)) {
					// The cast keeps only the low 8 bits, so for example version 300 is sent as
					// 44.
					writer.Write((byte)protocolVersion);
					byte[] payload = ms.ToArray();
					// Example: a single int parameter is 5 bytes (type plus four data bytes) and
					// is sent raw, while a 60-byte string becomes 65 bytes and is compressed.
					bool contentGZipped = payload.Length > 50; 
					byte flags = 0;
					if(contentGZipped)
						flags |= GZIP_FLAG; 
					writer.Write(flags);
					// The command byte is written uncompressed, ahead of the payload; the
					// compression decision only ever affects the bytes after the header.
					writer.Write((byte)commandType);
					if(contentGZipped)
						payload = GZipTool.CompressGZip(payload);
					writer.Write(payload);
					writer.Flush();
					return rms.ToArray();
				}
			}
		}

		/// <summary>
		/// Declared with params so a single type-code constant can be passed without building an
		/// array.
		/// </summary>
		private void AddDataBytes(BinaryWriter parameterStream, params byte[] bytes) {
			parameterStream.Write(bytes);
		}

		/// <summary>
		/// Serialize a string to be a part of the socket payload.
		/// </summary>
		private void AddParameter(BinaryWriter parameterStream, string value) {
			if(value == null)
				value = "";

			// Layout is type 3, a four-byte big-endian length, then the UTF-8 bytes. The length
			// counts bytes rather than characters, so "é" is sent with length 2.
			try {
				byte[] b = null;
				AddDataBytes(parameterStream, dataTypeString);
				b = Encoding.UTF8.GetBytes(value);
				parameterStream.Write(IPAddress.HostToNetworkOrder(b.Length));
				AddDataBytes(parameterStream, b);
			} catch(Exception e) {
				Debug.LogException(e);
			}
		}

		private void AddParameter(BinaryWriter parameterStream, long value) {
			AddDataBytes(parameterStream, dataTypeLong);
			parameterStream.Write(IPAddress.HostToNetworkOrder(value));
		}

		private void AddParameter(BinaryWriter parameterStream, DateTime value) {
			AddDataBytes(parameterStream, dataTypeDate);
			// Example: 1970-01-01 00:00:01 UTC is sent as 1000.
			long l = GraphoResponsePacket.ConvertDateTimeToJavaMilliSecond(value);
			parameterStream.Write(IPAddress.HostToNetworkOrder(l));
		}

		private void AddParameter(BinaryWriter parameterStream, int value) {
			AddDataBytes(parameterStream, dataTypeInteger);
			parameterStream.Write(IPAddress.HostToNetworkOrder(value));
		}

		private void AddParameter(BinaryWriter parameterStream, float value) {
			AddDataBytes(parameterStream, dataTypeFloat);
			// BitConverter gives the bytes in host order; reversing them yields the big-endian
			// order used for the other numeric types.
			byte[] bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			AddDataBytes(parameterStream, bytes);
		}

		private void AddParameter(BinaryWriter parameterStream, Byte[] value)
		{
			// Null and empty arrays both produce a zero length with no data bytes, so the receiver
			// cannot tell them apart.
			if(value == null || value.Length == 0) 
			{
				AddDataBytes(parameterStream, dataTypeBinary);
				parameterStream.Write(IPAddress.HostToNetworkOrder(0));
				return;
			}
			AddDataBytes(parameterStream, dataTypeBinary);
			parameterStream.Write(IPAddress.HostToNetworkOrder(value.Length));
			parameterStream.Write(value);
		}

		private void AddParameter(BinaryWriter parameterStream, bool value) {
			AddDataBytes(parameterStream, dataTypeBoolean);
			// Always exactly one data byte, 1 or 0.
			if(value) AddDataBytes(parameterStream, 1);
			else AddDataBytes(parameterStream, 0x00);
		}

		private void AddParameter(BinaryWriter parameterStream, byte value) {
			AddDataBytes(parameterStream, dataTypeByte);
			AddDataBytes(parameterStream, value);
		}

		/// <summary>
		/// Replace the parameter at the specified index.
		/// </summary>
		/// <param name="index">Index in the parameter list, first parameter has index 0.</param>
		public void SetParameter(int index, string value) {
			// Throws if index is not an existing position; the type code is overwritten too, so
			// any parameter can be replaced by a string.
			parameters[index] = value;
			parameterTypes[index] = dataTypeString;
		}

		/// <summary>
		/// Add a string to the end of the parameter list.
		/// </summary>
		public void AddParameter(string value) {
			parameterTypes.Add(dataTypeString);
			parameters.Add(value);
		}

		/// <summary>
		/// Add a long int to the end of the parameter list.
		/// </summary>
		public void AddParameter(long value) {
			parameterTypes.Add(dataTypeLong);
			parameters.Add(value);
		}

		/// <summary>
		/// Add a datetime to the end of the parameter list.
		/// </summary>
		public void AddParameter(DateTime value) {
			parameterTypes.Add(dataTypeDate);
			parameters.Add(value);
		}

		/// <summary>
		/// Add an int to the end of the parameter list.
		/// </summary>
		public void AddParameter(int value) {
			parameterTypes.Add(dataTypeInteger);
			parameters.Add(value);
		}

		/// <summary>
		/// Add a float to the end of the parameter list.
		/// </summary>
		public void AddParameter(float value) {
			parameterTypes.Add(dataTypeFloat);
			parameters.Add(value);
		}


		/// <summary>
		/// Add a byte array to the end of the parameter list.
		/// </summary>
		public void AddParameter(byte[] value) {
			parameterTypes.Add(dataTypeBinary);
			parameters.Add(value);
		}
		
		/// <summary>
		/// Add a boolean to the end of the parameter list.
		/// </summary>
		public void AddParameter(bool value) {
			parameterTypes.Add(dataTypeBoolean);
			parameters.Add(value);
		}

		/// <summary>
		/// Add a byte to the end of the parameter list.
		/// </summary>
		public void AddParameter(byte value) {
			parameterTypes.Add(dataTypeByte);
			parameters.Add(value);
		}
	}
}
