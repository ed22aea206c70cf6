/*
 * Keeps an object riding the shared ocean surface. Each frame it samples the water height at its
 * x/z position and adds a fixed buoyancy offset.
 */
using CommunityOcean;
using UnityEngine;

namespace CommunityOcean
{
	public class Boyant : MonoBehaviour
	{
		private void Start()
		{
			this.ocean = Ocean.Singleton;
			if (this.ocean.choppy_scale > 0f)
			{
				this.hasChoppy = true;
			}
			this.oldPos = base.transform.position;
		}

		private void Update()
		{
			if (this.ocean.canCheckBuoyancyNow[0] == 1)
			{
				float choppyOffset = 0f;
				if (this.hasChoppy)
				{
					choppyOffset = this.ocean.GetChoppyAtLocation2(base.transform.position.x, base.transform.position.z);
				}
				// When choppiness is on, the sample point is moved back along x by the choppy
				// offset.
				float waterHeightAtLocation = this.ocean.GetWaterHeightAtLocation2(base.transform.position.x - choppyOffset, base.transform.position.z);
				waterHeightAtLocation += this.buoyancy;
				base.transform.position = new Vector3(base.transform.position.x, waterHeightAtLocation, base.transform.position.z);
				this.oldPos = base.transform.position;
				return;
			}
			// While the ocean's first flag is not 1, the last floated position is held.
			base.transform.position = this.oldPos;
		}

		private Ocean ocean;

		private bool hasChoppy;

		private Vector3 oldPos;

		public float buoyancy;
	}
}
