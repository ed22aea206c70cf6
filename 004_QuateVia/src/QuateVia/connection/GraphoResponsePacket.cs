/*
 * Parses a server reply frame back into typed values. The constructor reads a one-byte protocol
 * version, a flags byte and a status byte, decompresses the rest if the gzip flag is set, and
 * decodes parameters until the payload ends. It uses the same type codes and big-endian layout
 * that GraphoRequestPacket writes. Callers check IsValid, read serverResult, and then take the
 * values in order with GetNextParameter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using QuateVia.compression;

namespace QuateVia.connection {
	public class GraphoResponsePacket {
		private List<System.Object> parameters = new List<System.Object>();
		public GraphoStatusCode serverResult;
		private int parameterReadIndex = 0;
		private GraphoServerCommands command;
		private bool dataHasNoErrors;

		/// <summary>
		/// False for empty input, a version mismatch or an unknown parameter type; the values that
		/// did decode stay readable either way.
		/// </summary>
		public bool IsValid { get; private set; }


		public GraphoResponsePacket(byte[] bytes, GraphoServerCommands command, int expectedProtocolVersion) {
			this.command = command;
			IsValid = false;
			dataHasNoErrors = true;
			if(bytes == null || bytes.Length == 0) {
				Debug.LogError("No data in response! Command: " + command);
				return;
			}

			using(MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length)) {
				using(BinaryReader readerTest = new BinaryReader(ms)) {
					byte protocolVersion = readerTest.ReadByte();
					if(expectedProtocolVersion != protocolVersion) {
						Debug.LogWarning("Local protocol version " + expectedProtocolVersion + " greater than server " + protocolVersion + ". This may indicate that the server is really messed up, or that the user has hit a firewall.");
						dataHasNoErrors = false;
					}

					bool gzip = (readerTest.ReadByte() & GraphoRequestPacket.GZIP_FLAG) == GraphoRequestPacket.GZIP_FLAG;
					serverResult = (GraphoStatusCode)readerTest.ReadByte();
					// Everything after the three header bytes is the payload.
					int len = (int)(bytes.Length - readerTest.BaseStream.Position);
					byte[] payload = readerTest.ReadBytes(len);
					
					if(gzip)
						payload = GZipTool.UncompressBytesGZip(payload);
					
					using(MemoryStream ms2 = new MemoryStream(payload, 0, payload.Length)) {
						using(BinaryReader reader = new BinaryReader(ms2)) {
							while(reader.BaseStream.Position < reader.BaseStream.Length)
								readParameter(reader);
						}
					}
				}
			}
			IsValid = dataHasNoErrors;
		}

		private void readParameter(BinaryReader parameterData) {
			byte type = parameterData.ReadByte();
			switch(type) {
			case 1: // integer
				// HostToNetworkOrder swaps the bytes the same way in either direction, so here it
				// turns big-endian wire data into host order.
				parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));
				break;
			case 2: {
					byte[] data = parameterData.ReadBytes(4);
					Array.Reverse(data); // data became to be in the incorrect order :) we need to reverse it back!
					float f = BitConverter.ToSingle(data, 0);
					parameters.Add(f);
					break;
				}
			case 3:{ // UTF-8 string here
					int len = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
					byte[] strData = parameterData.ReadBytes(len);
					string strDecoded = Encoding.UTF8.GetString(strData);
					parameters.Add(strDecoded);
					break;
				}
			case 5: {
					int len = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
					byte[] bytedata = parameterData.ReadBytes(len);
					parameters.Add(bytedata);
					break;
				}
			case 6:
				byte bt = parameterData.ReadByte();
				// Any non-zero byte reads as true.
				if(bt == 0x00)
					parameters.Add(false);
				else
					parameters.Add(true);
				break;
			case 7:
				parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt64()));
				break;
			case 8:
				// Time is received here
				DateTime time = ConvertJavaMilliSecondToDateTime(IPAddress.HostToNetworkOrder(parameterData.ReadInt64()));
				parameters.Add(time);
				break;
			case 9: {
					byte ib = parameterData.ReadByte();
					parameters.Add(ib);
					break;
				}
			default:
				Debug.LogError("Unknown parameter type in server response: " + type + " - parameters: " + parameters.Count + " serverResult: " + serverResult + " command: " + command);
				dataHasNoErrors = false;
				parameterData.BaseStream.Position = parameterData.BaseStream.Length;
				break;
			}
		}

		public static DateTime ConvertJavaMilliSecondToDateTime(long javaMS) {
			DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Example: 1000 gives 1970-01-01 00:00:01 UTC.
			return jan1st1970.Add(new TimeSpan(javaMS * System.TimeSpan.TicksPerMillisecond));
		}

		public static long ConvertDateTimeToJavaMilliSecond(DateTime time)
		{
			DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			TimeSpan span = time.Subtract(jan1st1970);
			// Integer division drops sub-millisecond ticks.
			return span.Ticks / System.TimeSpan.TicksPerMillisecond;
		}

		public bool HasMoreParameters { get { return parameterReadIndex < parameters.Count; } }

		/// <summary>
		/// Returns default(T) once the values run out, so 0 or null can mean either exhaustion or a
		/// real value. The cast throws InvalidCastException if T is not the stored type, for
		/// instance int for a long.
		/// </summary>
		public T GetNextParameter<T>() {
			if(HasMoreParameters) {
				System.Object parameter = parameters[parameterReadIndex];
				parameterReadIndex++;
				return (T)parameter;
			} else
				return default(T);
		}
	}
}
