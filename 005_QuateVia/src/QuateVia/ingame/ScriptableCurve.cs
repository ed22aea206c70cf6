/*
 * An animation curve kept as an asset, so that several objects (and Resources) can share it.
 */
using UnityEngine;

namespace QuateVia.ingame
{
	public class ScriptableCurve : ScriptableObject
	{
		public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public float Evaluate(float time)
		{
			return curve.Evaluate(time);
		}
	}
}
