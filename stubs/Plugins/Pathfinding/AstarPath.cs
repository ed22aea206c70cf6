/*
 * Stand-in for the A* Pathfinding Project's AstarPath (global): the scene's pathfinder holding
 * one grid graph. The stand-in has no colliders, so every node is walkable: Scan has nothing to
 * find, and paths are worked out at once when started, so WaitForPath returns straight away.
 */
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public AstarData astarData = new AstarData();

	private void Awake()
	{
		active = this;
		astarData.gridGraph.active = this;
	}

	private void OnDestroy()
	{
		if (active == this)
			active = null;
	}

	public void Scan()
	{
	}

	public static void WaitForPath(Path path)
	{
	}
}
