/*
 * One row of the knowledge menu: it shows an item's name, a slider filled to its known fraction
 * and a fill colour taken from the visualizer's gradient at that fraction.
 */
using QuateVia.adaptation.generaldimension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace graphogame.adaptation.dimensionvisualizer
{
	public class ContentItem : MonoBehaviour
	{
		[SerializeField] private Slider slider = null;
		[SerializeField] private Image fillImage = null;
		[SerializeField] private TMP_Text text = null;

		public void SetItem(string itemName, float knownPercentage, DimensionKnowledgeVisualizer visualizer)
		{
			text.text = itemName;
			// Clamped to 0–1, so values past the limit fill the bar and use the gradient's end
			// colour.
			knownPercentage = Mathf.Clamp(knownPercentage, 0f, 1f);
			slider.value = knownPercentage;
			fillImage.color = visualizer.knowledgeGradient.Evaluate(knownPercentage);
		}

		void Reset()
		{
			slider = GetComponentInChildren<Slider>();
			fillImage = transform.FindTransformInChildren("Fill").GetComponent<Image>();
			text = GetComponent<TMP_Text>();
		}
	}
}
