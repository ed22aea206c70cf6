/*
 * A Graphic that builds no vertices, so it draws nothing while still taking part in raycasts as a
 * Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Empty Blocker Graphic")]
public class EmptyBlockingGraphic : Graphic
{
	/// <summary>
	/// leaves canvas mesh empty, use this to block raycasts
	/// </summary>
	/// <param name="vh"></param>
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
