/*
 * The catalogue of the avatar's wearable item prefabs (hats, hair, clothes ...), made on first use
 * from the map resource "WearableItemsMap".
 */
namespace QuateVia.game
{
	public class WearableItems : PrefabsMap
	{
		public const string MAP_RESOURCE = "WearableItemsMap";

		private static WearableItems _instance;

		private WearableItems()
		{
		}

		public static WearableItems Instance
		{
			get
			{
				ForceInit();
				return _instance;
			}
		}

		/// <summary>
		/// Loads the map now; useful before the items are needed from other threads.
		/// </summary>
		public static void ForceInit()
		{
			if (_instance == null)
			{
				_instance = new WearableItems();
				_instance.Initialize(MAP_RESOURCE);
			}
		}
	}
}
