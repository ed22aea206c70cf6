/*
 * Destroys its own GameObject a set number of seconds (default 5) after Start.
 */
using System;
using CommunityOcean;
using UnityEngine;

namespace CommunityOcean
{
	public class DestroyTimed : MonoBehaviour
	{
		private void Start()
		{
			UnityEngine.Object.Destroy(base.gameObject, this.time);
		}

		public float time = 5f;
	}
}
