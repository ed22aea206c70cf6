/*
 * Options of research editions: a time limit on extra activities, exporting the profiles on exit,
 * and hiding the descriptions of items. All off by default.
 */
namespace QuateVia.game
{
	public class ResearchSettings
	{
		/// <summary>
		/// Seconds of extra activities (shop, map ...) allowed a session; 0 or less for no limit.
		/// </summary>
		public float limitExtraActivitySeconds;
		public bool automaticProfileExport;
		public bool hideItemDescription;
	}
}
