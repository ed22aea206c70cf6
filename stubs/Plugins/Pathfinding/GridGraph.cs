/*
 * Stand-in for the A* Pathfinding Project's graph types (namespace Pathfinding): the grid graph's
 * settings, its nodes, the nearest-node answer and a found path. The stand-in has no colliders,
 * so every node is walkable.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class AstarData
	{
		public GridGraph gridGraph = new GridGraph();
	}

	public class GridGraph
	{
		public AstarPath active;
		public int width;
		public int depth;
		public float nodeSize = 1f;
		public Vector3 center;
		public Vector2 unclampedSize;

		/// <summary>Sets the graph's size in world units from its node counts and node size.</summary>
		public void UpdateSizeFromWidthDepth()
		{
			unclampedSize = new Vector2(width, depth) * nodeSize;
		}

		public NNInfo GetNearest(Vector3 position)
		{
			return new NNInfo { node = new GraphNode { position = (Int3)position } };
		}
	}

	public class GraphNode
	{
		public Int3 position;
		public bool Walkable = true;
	}

	public struct NNInfo
	{
		public GraphNode node;
	}

	public class Path
	{
		public List<GraphNode> path;
		public List<Vector3> vectorPath;
	}

	/// <summary>A position in whole thousandths of a world unit, as the graphs store it.</summary>
	public struct Int3
	{
		public int x, y, z;

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3 { x = Mathf.RoundToInt(v.x * 1000f), y = Mathf.RoundToInt(v.y * 1000f), z = Mathf.RoundToInt(v.z * 1000f) };
		}

		public static explicit operator Vector3(Int3 v)
		{
			return new Vector3(v.x * 0.001f, v.y * 0.001f, v.z * 0.001f);
		}
	}
}
