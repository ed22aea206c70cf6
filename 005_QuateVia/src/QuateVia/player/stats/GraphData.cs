/*
 * Holds the time series and axis settings for a progress graph and converts it to and from bytes.
 * Serialize always writes format 2: a version byte, yMax, the point count as a short, each point's
 * ticks, y, z and extraInfo, then start and end ticks. Deserialize also reads formats 0 and 1.
 * Before format 2 it takes the date range from the first and last point, and before format 1 z
 * stays 0. zMax, zMin, zName, yName and graphType are never stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.player.stats
{
	public class GraphData
	{
		public enum GraphType
		{
			dots,
			bars
        }

		public class GraphPoint
		{
			public DateTime date;
			public float y;
			public float z;
			public string extraInfo = "";
		}

		public List<GraphPoint> graphPoints = new List<GraphPoint>();
		public float yMax;
		public float zMax;
		public float zMin;
		public string zName;
        public GraphType graphType;
        internal string yName;
		internal DateTime startDate;
		internal DateTime endDate;

		public byte[] Serialize()
		{
			using(MemoryStream memoryStream = new MemoryStream())
			{
				using(BinaryWriter writer = new BinaryWriter(memoryStream))
				{
					writer.Write((byte)2);
					writer.Write(yMax);
					// The count is stored as a 16-bit value, so the format holds at most 32767
					// points.
					writer.Write((short)graphPoints.Count);
					for (int i=0; i<graphPoints.Count; i++)
					{
						GraphPoint gp = graphPoints[i];
						writer.Write(gp.date.Ticks);
						writer.Write(gp.y);
						writer.Write(gp.z);
						// The string is written with a length prefix; extraInfo defaults to empty.
						writer.Write(gp.extraInfo);
					}

					writer.Write(startDate.Ticks);
					writer.Write(endDate.Ticks);
					
					writer.Flush();
					return memoryStream.ToArray();
				}
			}
		}

		public static GraphData Deserialize(byte[] data)
		{
			GraphData graphData = new GraphData();
			using(MemoryStream memoryStream = new MemoryStream(data, 0, data.Length))
			{
				using(BinaryReader reader = new BinaryReader(memoryStream))
				{
					byte version = reader.ReadByte();
					graphData.yMax = reader.ReadSingle();
					short count = reader.ReadInt16();
					
					for (int i=0; i<count; i++)
					{
						GraphPoint gp = new GraphPoint();
						gp.date = new DateTime(reader.ReadInt64());
						// For format 0 and 1 data the range comes from the first and last point;
						// format 2 replaces it with the stored dates below.
						if (i == 0)
							graphData.startDate = gp.date;
						if (i == count-1)
							graphData.endDate = gp.date;
						gp.y = reader.ReadSingle();
						if (version >= 1)
							gp.z = reader.ReadSingle();
						gp.extraInfo = reader.ReadString();
                        graphData.graphPoints.Add(gp);
					}

					if (version >= 2)
                    {
						graphData.startDate = new DateTime(reader.ReadInt64());
						graphData.endDate = new DateTime(reader.ReadInt64());
					}
				}
			}
			return graphData;
		}

		internal void feedDate(DateTime date)
		{
			// update start and end dates
			// we use time zero as some kind of NaN/null information, for performance (no need to check null)
			if (startDate.IsUnixZeroOrLess() || date < startDate)
				startDate = date;
			if (endDate.IsUnixZeroOrLess() || date > endDate)
				endDate = date;
		}
	}
}
