/*
 * Stand-in for the A* Pathfinding Project's Seeker (global): finds a path on the active grid
 * graph. With no obstacles in the stand-in, the shortest grid path goes in node-size steps,
 * diagonally first, from the start to the grid point nearest the end.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class Seeker : MonoBehaviour
{
	public Path StartPath(Vector3 start, Vector3 end)
	{
		var graph = AstarPath.active != null ? AstarPath.active.astarData.gridGraph : null;
		float nodeSize = graph != null && graph.nodeSize > 0f ? graph.nodeSize : 1f;
		var delta = end - start;
		int sx = Mathf.RoundToInt(delta.x / nodeSize), sy = Mathf.RoundToInt(delta.y / nodeSize), sz = Mathf.RoundToInt(delta.z / nodeSize);
		int steps = Math.Max(Math.Abs(sx), Math.Max(Math.Abs(sy), Math.Abs(sz)));

		var result = new Path { path = new List<GraphNode>(), vectorPath = new List<Vector3>() };
		for (int i = 0; i <= steps; i++)
		{
			var point = start + new Vector3(Step(sx, i), Step(sy, i), Step(sz, i)) * nodeSize;
			result.vectorPath.Add(point);
			result.path.Add(new GraphNode { position = (Int3)point });
		}
		return result;
	}

	private static float Step(int total, int i)
	{
		return Math.Sign(total) * Math.Min(i, Math.Abs(total));
	}
}
