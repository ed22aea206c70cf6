/*
 * Serializable set of prefab references for a floor's ladder, floor strip and four wall variants.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	[System.Serializable]
	public class FloorResources
	{
		public GameObject ladderResource;
		public GameObject floorResource;
		public GameObject wallLeftResource;
		public GameObject wallTopLeftResource;
		public GameObject wallRightResource;
		public GameObject wallTopRightResource;
	}
}
