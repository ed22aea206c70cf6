/*
 * Conversions of millisecond times for reports: to seconds, and to a "minutes:seconds" text.
 */
namespace QuateVia.GraphoTools
{
	public static class TimeUnits
	{
		public static float MSToSec(long milliseconds)
		{
			return milliseconds * 0.001f;
		}

		/// <summary>
		/// 125400 ms gives "2:05"; seconds are whole, rounded down.
		/// </summary>
		public static string MSToMinSecStr(long milliseconds)
		{
			long seconds = milliseconds / 1000;
			return (seconds / 60) + ":" + (seconds % 60).ToString("00");
		}
	}
}
