/*
 * One numbered group of items with its overall known percentage. Init must run before AddItem,
 * since AddItem passes the stored visualizer to each row.
 */
using TMPro;
using UnityEngine;

namespace graphogame.adaptation.dimensionvisualizer
{
	public class DimensionInfo : MonoBehaviour
	{
		[SerializeField] private ContentItem itemPrefab = null;
		[SerializeField] private Transform itemsHolder = null;
		[SerializeField] private TMP_Text dimensionPercentage = null;
		[SerializeField] private TMP_Text dimensionNum = null;

		private DimensionKnowledgeVisualizer visualizer;

		public void Init(int dimensionNumber, float percentage, DimensionKnowledgeVisualizer visualizer)
		{
			this.visualizer = visualizer;
			dimensionNum.text = dimensionNumber.ToString();
			// The fraction is shown as a whole percentage, e.g. 0.456 becomes 46%.
			dimensionPercentage.SetText("{0}%", Mathf.RoundToInt(percentage * 100));
		}

		public void AddItem(string itemName, float knowledgePercentage)
		{
			ContentItem item = Instantiate(itemPrefab);
			// False keeps the prefab's local layout under the holder.
			item.transform.SetParent(itemsHolder, false);
			item.SetItem(itemName, knowledgePercentage, visualizer);
		}
	}
}
