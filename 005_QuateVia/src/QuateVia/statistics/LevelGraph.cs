/*
 * Draws a player's results for one level as a line across all tries, with a slider to pick one
 * try. The picked try's time and percentage are written into the owning LevelStats. SetLevel loads
 * the results, builds the line points and dots, and selects the latest try. SetCurrentLevelIndex
 * reads one result and its minilog; it is called directly and through the slider listener added in
 * Start.
 */
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;

namespace QuateVia.statistics
{
	public class LevelGraph : MonoBehaviour
	{
		/// <summary>
		/// UILineRenderer prefab that is spawned with point locations.
		/// </summary>
		public GameObject graphPointPrefab;
		
		/// <summary>
		/// LevelStats this instance is attached to
		/// </summary>
		public LevelStats levelStats;
		/// <summary>
		/// Holder object for the graph points.
		/// </summary>
		public RectTransform graphPointsHolder;
		/// <summary>
		/// UILineRenderer that renders the actual level graph.
		/// </summary>
		public UILineRenderer lineRenderer;
		/// <summary>
		/// UI Slider to scroll to the level.
		/// </summary>
		public Slider slider;
		/// <summary>
		/// The text that contains the try numerical of the level.
		/// </summary>
		[SerializeField]
		private TextMeshProUGUI tryNum;
		/// <summary>
		/// The player the graph belongs to
		/// </summary>
		private Player player;
		/// <summary>
		/// The results of the level of this graph
		/// </summary>
		private List<ProtoPlayedLevelResult> levelResults;
		
		/// <summary>
		/// Sets the level.
		/// </summary>
		/// <param name="index">The index of the level this graph display.</param>
		public void SetCurrentLevelIndex(int index)
		{
			// The index is 0-based while the label is 1-based, so index 2 shows "T3".
			tryNum.text = "T" + (index + 1);
			
			ProtoPlayedLevelResult result = levelResults[index];
			
			// Retrieve the mini log for additional data.
			var miniLog = player.MiniLogs.FindMiniLog(result.timeStamp);
			// The minilog is looked up by the result's timestamp and may be absent, in which case
			// time shows as N/A and is stored as 0.
			if(miniLog != null)
			{
				
				// Set the level time and store it.
				float time = miniLog.GetLevelTime();
				
				// The time rounded to whole seconds, as minutes and seconds: 125.4 seconds shows
				// "2m 5s", and 119.6 shows "2m 0s".
				int seconds = Mathf.RoundToInt(time);
				levelStats.levelTime.text = string.Format("{0}m {1}s", seconds / 60, seconds % 60);
				levelStats.time = time;
			}
			else
			{
				levelStats.levelTime.text = "N/A";
				levelStats.time = 0;
			}
			
			// Set the level percentage and store it.
			int perc = Mathf.RoundToInt(100f * result.Percentage);
			// Percentage is a fraction, so 0.85 is stored and shown as 85.
			levelStats.percentage = perc;
			levelStats.levelPercentage.text = string.Format("{0}%", perc);
		}

    private void Start()
    {
      slider.onValueChanged.AddListener(delegate { SetCurrentLevelIndex((int)slider.value); });
    }

    /// <summary>
    /// Sets the player and level to be rendered on this graph
    /// </summary>
    public void SetLevel(Player player, GameLevel level)
		{
			this.player = player;
			slider.enabled = false;
			
			levelResults = player.playedLevels.GetLevelResults(level.FullName);
			// With no results, the graph is hidden and LevelStats keeps its N/A labels.
			if(levelResults == null || levelResults.Count == 0)
			{
				gameObject.SetActive(false);
			}
			else if (levelResults.Count == 1)
			{
				// There's only one level, the slider isn't needed
				SetCurrentLevelIndex(0);
				// With a single result, its values still go into LevelStats, but the graph and
				// slider are hidden.
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);
				int l = levelResults.Count;
				lineRenderer.Points = new Vector2[l];
				for(int i = 0; i < l; ++i)
				{
					ProtoPlayedLevelResult result = levelResults[i];
					// X runs from 0 to 1 across the tries; with 3 tries the points sit at 0, 0.5
					// and 1. Y is the raw percentage fraction.
					float xVal = (float)i / (l - 1);
					
					// Draw the point on the graph, add one if needed.
					lineRenderer.Points[i] = new Vector2(xVal, result.Percentage);
					// Dots are made only for the first l-1 points, so the holder keeps one dot
					// fewer than there are points.
					if(i < l - 1)
					{
						if(i < graphPointsHolder.childCount)
						{
							graphPointsHolder.GetChild(i).gameObject.SetActive(true);
						}
						else
						{
							RectTransform graphPoint = Instantiate(graphPointPrefab).transform as RectTransform;
							graphPoint.SetParent(graphPointsHolder, false);
						}
					}
				}
				
				// Hide the rest of the dots on the graph
				for(int i = levelResults.Count - 1; i < graphPointsHolder.childCount; ++i)
				{
					// Dots from index l-1 onward are hidden to match that count, including ones
					// left from an earlier level with more tries.
					graphPointsHolder.GetChild(i).gameObject.SetActive(false);
				}
				
				// Marks the renderer to rebuild its mesh, because Points was changed directly.
				lineRenderer.SetVerticesDirty();
				
				// The graph starts on the latest try, and the slider's range is 0 to that index.
				int index = levelResults.Count - 1;
				slider.maxValue = index;
				slider.value = index;
				SetCurrentLevelIndex(index);
				slider.enabled = true;
			}
		}
	}
}
