/*
 * Stand-in for the GoKitLite plug-in's Transform shortcut (Prime31.GoKitLite): LocalMoveTo starts
 * a localPosition tween of the transform on the GoKitLite instance.
 */
using UnityEngine;

namespace Prime31.GoKitLite
{
	public static class GoKitLiteExtensions
	{
		public static GoKitLite.Tween LocalMoveTo(this Transform trans, Vector3 targetPosition, float duration, bool isRelativeTween = false)
		{
			return GoKitLite.instance.localPositionTo(trans, duration, targetPosition, isRelativeTween);
		}
	}
}
