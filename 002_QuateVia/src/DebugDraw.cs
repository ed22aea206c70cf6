/*
 * Draws debug outlines of rectangles and axis-aligned boxes with Debug.DrawLine. Because both
 * methods carry Conditional attributes, their call sites are compiled out unless UNITY_EDITOR or
 * DEBUG is defined, so no arguments are evaluated in other builds. A duration of zero shows the
 * lines for a single frame.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Helper class for debug related drawing stuffs.
/// 
/// This script MUST be put in a global scope.
/// </summary>
public static class DebugDraw
{
	#region Public functions
	/// <summary>
	/// <para>Draws a rectangle.</para>
	/// </summary>
	/// <param name="rect">A rectangle.</param>
	/// <param name="color">Color of the rectangle.</param>
	/// <param name="duration">How long should the rectangle be shown.</param>
	/// <param name="z">Z position of the rectangle.</param>
	[Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
	public static void DrawRect(Rect rect, Color color, float duration, float z = 0)
	{
		// Edges run min-x side bottom to top, then the top, then the max-x side down, then the
		// bottom, all at the same z. For example, Rect(0,0,2,1) gives corners (0,0), (0,1), (2,1)
		// and (2,0).
		Debug.DrawLine(new Vector3(rect.min.x, rect.min.y, z), new Vector3(rect.min.x, rect.max.y, z), color, duration);
		Debug.DrawLine(new Vector3(rect.min.x, rect.max.y, z), new Vector3(rect.max.x, rect.max.y, z), color, duration);
		Debug.DrawLine(new Vector3(rect.max.x, rect.max.y, z), new Vector3(rect.max.x, rect.min.y, z), color, duration);
		Debug.DrawLine(new Vector3(rect.max.x, rect.min.y, z), new Vector3(rect.min.x, rect.min.y, z), color, duration);
	}

	/// <summary>
	/// Draws the bounds.
	/// </summary>
	/// <param name="b">The Bounds</param>
	/// <param name="color">Color.</param>
	/// <param name="duration">Duration.</param>
	[Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
	public static void DrawBounds(Bounds b, Color color, float duration = 0)
	{
		// The first four lines outline the rectangle on the +z face of the box, found by
		// offsetting the center by the extents.
		Debug.DrawLine(b.center + new Vector3(-b.extents.x, b.extents.y, b.extents.z), b.center + new Vector3(b.extents.x, b.extents.y, b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(b.extents.x, b.extents.y, b.extents.z), b.center + new Vector3(b.extents.x, -b.extents.y, b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(b.extents.x, -b.extents.y, b.extents.z), b.center + new Vector3(-b.extents.x, -b.extents.y, b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(-b.extents.x, -b.extents.y, b.extents.z), b.center + new Vector3(-b.extents.x, b.extents.y, b.extents.z), color, duration);
		
		// The same rectangle again on the -z face.
		Debug.DrawLine(b.center + new Vector3(-b.extents.x, b.extents.y, -b.extents.z), b.center + new Vector3(b.extents.x, b.extents.y, -b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(b.extents.x, b.extents.y, -b.extents.z), b.center + new Vector3(b.extents.x, -b.extents.y, -b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(b.extents.x, -b.extents.y, -b.extents.z), b.center + new Vector3(-b.extents.x, -b.extents.y, -b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(-b.extents.x, -b.extents.y, -b.extents.z), b.center + new Vector3(-b.extents.x, b.extents.y, -b.extents.z), color, duration);
		
		// These four lines join matching corners of the two faces, making twelve edges in all.
		Debug.DrawLine(b.center + new Vector3(-b.extents.x, b.extents.y, b.extents.z), b.center + new Vector3(-b.extents.x, b.extents.y, -b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(b.extents.x, b.extents.y, b.extents.z), b.center + new Vector3(b.extents.x, b.extents.y, -b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(b.extents.x, -b.extents.y, b.extents.z), b.center + new Vector3(b.extents.x, -b.extents.y, -b.extents.z), color, duration);
		Debug.DrawLine(b.center + new Vector3(-b.extents.x, -b.extents.y, b.extents.z), b.center + new Vector3(-b.extents.x, -b.extents.y, -b.extents.z), color, duration);
	}
	#endregion
}
