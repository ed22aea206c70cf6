/*
 * A player manager row showing a graph: keeps the graph it was given, takes the row height asked
 * for, and hides its tooltip (shown over a point of the graph) when the view scrolls.
 */
using QuateVia.player.stats;
using UnityEngine;
using UnityEngine.UI;

public class GraphRowBehaviour : MonoBehaviour
{
	[SerializeField] private GameObject tooltip;

	public GraphData Graph { get; private set; }

	public void PopulateWithGraph(GraphData graph, float height)
	{
		Graph = graph;
		LayoutElement layout = GetComponent<LayoutElement>();
		if (layout != null)
		{
			layout.preferredHeight = height;
		}
	}

	public void HideTooltip()
	{
		if (tooltip != null)
		{
			tooltip.SetActive(false);
		}
	}
}
