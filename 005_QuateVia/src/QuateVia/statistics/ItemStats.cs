/*
 * Shows one practised item's trials as a row of coloured blocks, one per trial in list order, with
 * labels for the correct percentage and the number of times the item was shown. SetItem reuses
 * blocks already under graph and creates missing ones through GetImage. Blocks left over from an
 * earlier, longer fill are hidden. Each block's ItemTrialTooltip receives its trial and a 1-based
 * try number, so pressing the block can show that trial in the shared tooltip.
 */
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;

namespace QuateVia.statistics
{
	public class ItemStats : MonoBehaviour
	{
		/// <summary>
		/// The color of a correct answer square
		/// </summary>
		public Color correctTrialColor = Color.green;
		/// <summary>
		/// The color of a wrong answer square
		/// </summary>
		public Color wrongTrialColor = Color.red;
		/// <summary>
		/// LevelStats this instance is attached to
		/// </summary>
		public LevelStats levelStats;
		/// <summary>
		/// The item graph holder object
		/// </summary>
		public RectTransform graph;
		/// <summary>
		/// The item name object
		/// </summary>
		public TextMeshProUGUI itemNameObj;
		/// <summary>
		/// The times shown object
		/// </summary>
		public TextMeshProUGUI timesShownObj;
		/// <summary>
		/// The correct percentage object
		/// </summary>
		public TextMeshProUGUI correctPercentageObj;
		/// <summary>
		/// The correct percentage value
		/// </summary>
		internal int percentage;
		/// <summary>
		/// The times this item was shown
		/// </summary>
		internal int timesShown;
		/// <summary>
		/// The sprite that this items trials are using
		/// </summary>
		public Sprite blockSprite;
		
		/// <summary>
		/// Sets the item.
		/// </summary>
		/// <param name="player">The player this item belongs to</param>
		/// <param name="item">The item name</param>
		/// <param name="trials">The item trials</param>
		/// <param name="tooltipObj">The tooltip object that displays the item information</param>
		/// <param name="percentageGradient">The gradient that defines the item color in various percentage points</param>
		public void SetItem(Player player, string item, List<ProtoMiniLogTrial> trials, ItemStatsTooltip tooltipObj, Gradient percentageGradient)
		{
			// Set the item name and done trials
			itemNameObj.text = item;
			// Counts the correct trials; the percentage is derived from this count after the loop.
			int rights = 0;
			for(int i = 0; i < trials.Count; ++i)
			{
				ProtoMiniLogTrial trial = trials[i];
				// Block i is either reused or created here.
				Image img = GetImage(i);
				if(trial.answerWasCorrect)
				{
					rights ++;
					img.color = correctTrialColor;
				}
				else
				{
					img.color = wrongTrialColor;
				}
				ItemTrialTooltip tt = img.GetComponent<ItemTrialTooltip>();
				tt.trial = trial;
				// Try numbers shown to the user start at 1.
				tt.tryNumber = i + 1;
				tt.tooltipObj = tooltipObj;
			}
			
			// Example: 3 correct of 4 trials gives 75, and 2 of 3 gives 66.67, which rounds to 67.
			percentage = Mathf.RoundToInt(100f * rights / trials.Count);
			correctPercentageObj.text = string.Format("{0}%", percentage);
			
			// Both stored values (percentage and timesShown) are kept in fields for use beyond
			// this method.
			timesShown = trials.Count;
			timesShownObj.text = "x" + trials.Count;
			itemNameObj.transform.parent.GetComponent<Image>().color = percentageGradient.Evaluate(percentage / 100f);
			
			// Set any unnecessary graphs objects to inactive state
			for(int i = trials.Count; i < graph.childCount; ++i)
			{
				// Example: with 5 existing blocks and 3 trials, blocks 3 and 4 are hidden.
				graph.GetChild(i).gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Gets the next trial image in the chain. If it doesn't exist
		/// a new object is created.
		/// </summary>
		/// <returns>The trial image</returns>
		/// <param name="index">The index of the trial</param>
		private Image GetImage(int index)
		{
			Image img = null;
			
			// SetItem asks for indices in ascending order, so when a block is created here the
			// index equals childCount and the new block lands exactly at that position.
			if(index >= graph.childCount)
			{
				GameObject imgHolder = new GameObject("ColorBlock");
				img = imgHolder.AddComponent<Image>();
				img.type = Image.Type.Sliced;
				img.sprite = blockSprite;
				Transform t = imgHolder.transform;
				// The tooltip component is added so SetItem can fetch it from every block, new or
				// reused.
				imgHolder.AddComponent<ItemTrialTooltip>();
				t.SetParent(graph, false);
			}
			else
			{
				var child = graph.GetChild(index);
				// The block is reactivated because an earlier, longer fill may have hidden it.
				child.gameObject.SetActive(true);
				img = child.GetComponent<Image>();
			}
			
			return img;
		}
		
		/// <summary>
		/// Sorts the item list by name.
		/// </summary>
		public void SortByName()
		{
			
		}
		
		/// <summary>
		/// Sorts the item list by correct percentage.
		/// </summary>
		public void SortByPercentage()
		{
			
		}
		
		/// <summary>
		/// Sorts the item list by time.
		/// </summary>
		public void SortByTime()
		{
			
		}
	}
}
