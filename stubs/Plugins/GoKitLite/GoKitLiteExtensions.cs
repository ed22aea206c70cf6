/*
 * Stand-in for the GoKitLite plug-in's Transform shortcuts (Prime31.GoKitLite): LocalMoveTo and
 * LocalRotateTo start a localPosition / local euler angles tween of the transform on the GoKitLite
 * instance.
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

		public static GoKitLite.Tween LocalRotateTo(this Transform trans, Vector3 targetEulers, float duration, bool isRelativeTween = false)
		{
			return GoKitLite.instance.localRotationTo(trans, duration, targetEulers, isRelativeTween);
		}
	}
}
