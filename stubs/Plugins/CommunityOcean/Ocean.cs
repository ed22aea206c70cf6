/*
 * Stand-in for the community ocean plug-in's Ocean (namespace CommunityOcean): a calm, flat sea
 * at the height of the ocean object, with no choppiness. Singleton is the ocean of the scene.
 */
using UnityEngine;

namespace CommunityOcean
{
	public class Ocean : MonoBehaviour
	{
		public static Ocean Singleton;

		public float choppy_scale;

		/// <summary>Element 0 is 1 while the water can be sampled.</summary>
		public int[] canCheckBuoyancyNow = new int[] { 1 };

		private void Awake()
		{
			Singleton = this;
		}

		public float GetWaterHeightAtLocation2(float x, float y)
		{
			return transform.position.y;
		}

		public float GetChoppyAtLocation2(float x, float y)
		{
			return 0f;
		}
	}
}
