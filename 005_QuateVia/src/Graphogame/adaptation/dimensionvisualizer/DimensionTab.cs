/*
 * Holds one tab's groups: AddDimension creates a numbered DimensionInfo under the holder,
 * initialises it with this tab's visualizer and returns it so the caller can add item rows.
 */
using UnityEngine;

namespace graphogame.adaptation.dimensionvisualizer
{
	public class DimensionTab : MonoBehaviour
	{
		[SerializeField] private DimensionInfo dimensionPrefab = null;
		[SerializeField] private Transform dimensionsHolder = null;
		[SerializeField] private DimensionKnowledgeVisualizer visualizer = null;

		public DimensionInfo AddDimension(int dimensionNumber, float percentage)
		{
			DimensionInfo dim = Instantiate(dimensionPrefab);
			dim.transform.SetParent(dimensionsHolder, false);
			dim.Init(dimensionNumber, percentage, visualizer);
			return dim;
		}
	}
}
