/*
 * Map pawn that opens a shop screen for its configured inventory. Before opening it, it records in
 * the player's progress how many levels had been passed at the time of this visit.
 */
using QuateVia.player;

namespace QuateVia.levelselector.map
{
public class MapShopPawn : MapSpritePawn
{
	public ShopInventory shopInventoryPrefab;

	public override void Activate()
	{
		UnityEngine.Debug.Log("Starting shop \"" + name + "\"");

		if (shopInventoryPrefab == null)
		{
			UnityEngine.Debug.LogError("Unable to start shop \"" + name + "\" since shop inventory isn't set.");
			return;
		}

		Player currentPlayer = PlayerHandler.CurrentPlayer;
		int timesPassed = currentPlayer.playedLevels.GetTimesPassed();
		// The stored value only grows. Because the default is -1, a first visit records any
		// non-negative count.
		if (currentPlayer.progress.GetSetting(ProgressID.levelsPlayedWhenVisitedShopScreen, -1) < timesPassed)
		{
			currentPlayer.progress.SetSetting(ProgressID.levelsPlayedWhenVisitedShopScreen, timesPassed);
		}

		ShopScreen.shopInventory = shopInventoryPrefab;
		Game.Instance.ActivateModule(SceneName.ShopScreen);
	}
}
}
