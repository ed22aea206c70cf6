/*
 * Component that needs a MapScreenGrid on the same object and holds a grid reference and a grid
 * colour, red by default.
 */
using UnityEngine;

/// <summary>
/// Use this component to draw lines for the grid boundaries.
/// </summary>
[RequireComponent(typeof(MapScreenGrid))]
public class GridDebugDraw : MonoBehaviour
{
	private MapScreenGrid m_grid;

	public Color gridColor = Color.red;
}
