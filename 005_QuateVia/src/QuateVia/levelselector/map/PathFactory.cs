/*
 * Creates a path from the prefab. The grid is assigned before the coordinates because a step path
 * rebuilds its footsteps as soon as coordinates are set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	/// <summary>
	/// Factory used for creating paths between given level spots and positioning relative to in-level-spot footsteps.
	/// </summary>
	public class PathFactory : MonoBehaviour
	{
		public MapPath pathPrefab;

		public MapPath CreatePath(IList<MapScreenGrid.Coordinate> pathCoordinates, MapScreenGrid grid)
		{
			MapPath path = Instantiate(pathPrefab);
			path.grid = grid;
			path.PathCoordinates = pathCoordinates;

			return path;
		}
	}
}
