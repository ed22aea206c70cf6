/*
 * Fills one level row on the statistics screen: the level name, a times-tried badge, and a tint
 * chosen by whether the player passed the level. It then hands the row to its LevelGraph, which
 * replaces the N/A time and percentage labels when results exist.
 */
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.UI.Extensions;

namespace QuateVia.statistics
{
	public class LevelStats : MonoBehaviour
	{
		[HideInInspector]
		public int index;
		
		/// <summary>
		/// The statistics graph.
		/// </summary>
		public LevelGraph graph;
		/// <summary>
		/// The level item name
		/// </summary>
		public TextMeshProUGUI levelName;
		/// <summary>
		/// The times level has been played/tried
		/// </summary>
		public TextMeshProUGUI timesPlayed;
		/// <summary>
		/// The level time.
		/// </summary>
		public TextMeshProUGUI levelTime;
		/// <summary>
		/// The level percentage.
		/// </summary>
		public TextMeshProUGUI levelPercentage;
		/// <summary>
		/// The level tint color when it has been passed
		/// </summary>
		public Color passedTint;
		/// <summary>
		/// The level tint color when it hasn't been passed yet
		/// </summary>
		public Color notPassedTint;
		/// <summary>
		/// The times played.
		/// </summary>
		internal int played;
		/// <summary>
		/// The level percentage value.
		/// </summary>
		internal int percentage;
		/// <summary>
		/// The level time value.
		/// </summary>
		internal float time;
		
		/// <summary>
		/// Sets the level.
		/// </summary>
		/// <param name="player">The player to display the statistics for.</param>
		/// <param name="level">The level to be displayed.</param>
		public void SetLevel(Player player, GameLevel level)
		{
			levelName.text = level.LevelName;
			levelTime.text = "N/A";
			levelPercentage.text = "N/A";
			
			// Just set it to N/A in the case there's nothing to display
			// so that the user knows they haven't tried it, something is probably wrong.
			played = player.playedLevels.GetTimesTried(level.FullName);
			// With zero tries the badge is hidden instead of showing "x0".
			if(played > 0)
			{
				timesPlayed.text = "x" + played;
				timesPlayed.gameObject.SetActive(true);
			}
			else
			{
				timesPlayed.gameObject.SetActive(false);
			}
			
			// If the level has been passed, set it to passed color.
			// Otherwise set it to the not passed color.
			if(player.playedLevels.IsPassed(level))
			{
				// The tint is applied to the Image on this same object.
				GetComponent<Image>().color = passedTint;
			}
			else
			{
				GetComponent<Image>().color = notPassedTint;
			}
			
			// Called last because the graph overwrites the N/A labels and writes this object's
			// time and percentage fields.
			graph.SetLevel(player, level);
		}
	}
}
