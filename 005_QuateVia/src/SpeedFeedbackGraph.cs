/*
 * Draws one syllable's reading speeds as a line in its panel, but only when SpeedFeedbackScreen
 * asks for it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI.Extensions;
using UnityEngine;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.player;

public class SpeedFeedbackGraph : MonoBehaviour
{
	public SpeedFeedbackScreen.Speed datapoint = null;
	public string word = null;
	public float maxValue = 0;
	public int maxDataPoints = 0;
	public Sprite lineTexture;
	bool ready = false;
	
	public void MakeReadyForDrawing() {
		// The ready flag also stops data.Reverse, which changes the Speed list in place, from
		// running a second time.
		if (ready) return;
		ready = true;
		
		(GetComponentInChildren<TMP_Text>()).text = AdaptationBase.HandleCase(word, PlayerHandler.CurrentPlayer.progress.GetLetterCase());
		List<float> data = datapoint.data;
		data.Reverse();
		GameObject lineObject = transform.FindTransformInChildren("Line").gameObject;
		float graphAreaWidth = lineObject.transform.parent.GetComponent<RectTransform>().rect.width;
		float graphAreaHeight = lineObject.transform.parent.GetComponent<RectTransform>().rect.height;
		
		// Leaves a margin of 25 units or 10 percent, whichever is smaller: an area 400 wide gives
		// 375, one 100 wide gives 90.
		graphAreaWidth = Mathf.Max(graphAreaWidth - 25f, graphAreaWidth * 0.9f);
		graphAreaHeight = Mathf.Max(graphAreaHeight - 25f, graphAreaHeight * 0.9f);
		
		UILineRenderer renderer = lineObject.GetComponent<UILineRenderer>();
		Vector2[] vertices = new Vector2[data.Count];
		for (int i = 0; i < data.Count; i++)
		{
			// x spreads maxDataPoints slots across the width and y scales by maxValue: with 5
			// slots and a width of 375, point 2 lands at 187.5, and a speed of 3 with maxValue 6
			// sits at half the height.
			vertices[i] = new Vector2(i / (maxDataPoints - 1f) * graphAreaWidth, 
				data[i] / maxValue * graphAreaHeight);
		}
		
		renderer.sprite = lineTexture;
		renderer.Points = vertices;
	}
}
