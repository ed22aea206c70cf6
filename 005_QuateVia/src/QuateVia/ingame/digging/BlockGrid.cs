/*
 * Maps (row, column) coordinates to child transforms that hold a cell's blocks. Group objects are
 * created on demand and placed in local space, with rows growing downward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.digging
{
	public class BlockGrid : MonoBehaviour
	{
		public Vector2 BlockSize
		{
			get
			{
				return this.blockSize;
			}
		}

		public List<BlockGrid.Coordinate> UsedCoordinates
		{
			get
			{
				// Returns a new list on each call, so callers can change it without affecting the
				// map.
				return new List<BlockGrid.Coordinate>(this.blockGroups.Keys);
			}
		}

		public bool TryGetCoordinate(Transform blockGroup, out BlockGrid.Coordinate coordinate)
		{
			// When nothing is found this still writes (0, 0), which is a real cell, so only the
			// return value tells success. The search is linear over all groups.
			coordinate = BlockGrid.Coordinate.zero;
			foreach (KeyValuePair<BlockGrid.Coordinate, Transform> keyValuePair in this.blockGroups)
			{
				if (keyValuePair.Value == blockGroup)
				{
					coordinate = keyValuePair.Key;
					return true;
				}
			}
			return false;
		}

		public Transform GetBlockGroup(int row, int column)
		{
			Transform blockGroup = null;
			if (this.blockGroups.TryGetValue(new BlockGrid.Coordinate(row, column), out blockGroup))
			{
				return blockGroup;
			}
			return null;
		}

		public bool RemoveBlockGroup(Transform blockGroup)
		{
			BlockGrid.Coordinate key = BlockGrid.Coordinate.zero;
			// Removes only the map entry. The group's GameObject stays in the scene.
			return this.TryGetCoordinate(blockGroup, out key) && this.blockGroups.Remove(key);
		}

		public Transform AddOrGetBlockGroup(int row, int column)
		{
			Transform blockGroup = this.GetBlockGroup(row, column);
			if (blockGroup == null)
			{
				GameObject blockGroupObject = new GameObject(string.Format("Block group (row {0}, column {1})", row, column));
				blockGroup = blockGroupObject.transform;
				blockGroup.SetParent(base.transform);
				// Positioned from the same row and column it is stored under, so its place and key
				// agree.
				blockGroup.localPosition = this.GetCoordinatePosition(row, column);
				this.blockGroups.Add(new BlockGrid.Coordinate(row, column), blockGroup);
			}
			return blockGroup;
		}

		public Vector2 GetCoordinatePosition(int row, int column)
		{
			// Column sets x and row sets negative y: row 2, column 3 with BlockSize (1, 0.5) gives
			// (3, -1).
			return new Vector2(column * this.BlockSize.x, -1 * row * this.BlockSize.y);
		}

		private Dictionary<BlockGrid.Coordinate, Transform> blockGroups = new Dictionary<BlockGrid.Coordinate, Transform>();

		[SerializeField]
		private Vector2 blockSize = Vector2.one;

		public struct Coordinate : IEquatable<Coordinate>
		{
			public Coordinate(int row, int column)
			{
				this.row = row;
				this.column = column;
			}

			public override bool Equals(object obj)
			{
				return obj is BlockGrid.Coordinate && this.Equals((BlockGrid.Coordinate)obj);
			}

			public override int GetHashCode()
			{
				// Example: row 1, column 2 gives (13·7 + 1)·7 + 2 = 646.
				int hash = 13;
				hash = hash * 7 + this.row.GetHashCode();
				return hash * 7 + this.column.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format("[r: {0}, c: {1}]", this.row, this.column);
			}

			public bool Equals(BlockGrid.Coordinate other)
			{
				return this.row == other.row && this.column == other.column;
			}

			public static readonly BlockGrid.Coordinate zero = new BlockGrid.Coordinate(0, 0);

			public int row;

			public int column;
		}
	}
}
