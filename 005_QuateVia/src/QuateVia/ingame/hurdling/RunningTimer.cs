/*
 * The race clock of the hurdling game: once started it adds the game's own time step
 * (CustomDeltaTime) each frame and shows the elapsed time as seconds with hundredths. StopTimer
 * freezes the shown time by disabling the component.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.hurdling
{
	public class RunningTimer : MonoBehaviour
	{
		public TextMeshProUGUI timeText;

		public float CustomDeltaTime { get; set; }

		public float ElapsedTime { get; private set; }

		public void StartTimer()
		{
			ElapsedTime = 0f;
			enabled = true;
			ShowTime();
		}

		public void StopTimer()
		{
			enabled = false;
			ShowTime();
		}

		private void Update()
		{
			ElapsedTime += CustomDeltaTime;
			ShowTime();
		}

		private void ShowTime()
		{
			if (timeText != null)
			{
				timeText.text = ElapsedTime.ToString("0.00");
			}
		}
	}
}
