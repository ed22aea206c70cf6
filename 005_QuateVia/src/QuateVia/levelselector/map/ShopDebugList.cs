/*
 * Debug panel that loads a fixed list of shop pawn prefabs from Resources at start and adds one
 * button per shop, labelled with its inventory's name. Each button opens the shop screen directly,
 * without the map pawn's visit bookkeeping.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.map
{
	public class ShopDebugList : MonoBehaviour
	{
		public GameObject buttonPrefab;
		
		private void Start()
		{
			// These should match the shops defined under "Assets/Resources/Map/Shop Pawns".
			string[] shopFileNames = new[]
			{
				"Shop Pawn - Accessories",
				"Shop Pawn - Barber",
				"Shop Pawn - Clothes",
				"Shop Pawn - Gameplay",
				"Shop Pawn - Shoes"
			};

			foreach (string shopFileName in shopFileNames)
			{
				print(shopFileName);

				var mapShopPawn = Resources.Load<GameObject>("Map/Shop Pawns/" + shopFileName).GetComponent<MapShopPawn>();
				AddButton(mapShopPawn);
			}
		}

		private void AddButton(MapShopPawn mapShopPawn)
		{
			var buttonObject = Instantiate(buttonPrefab);
			// worldPositionStays is false so the button takes its layout from the parent UI.
			buttonObject.transform.SetParent(transform, false);
			var button = buttonObject.GetComponent<Button>();
			var buttonText = button.GetComponentInChildren<Text>();
			buttonText.text = mapShopPawn.shopInventoryPrefab.name;

			button.onClick.AddListener
				(
					() =>
					{
						ShopScreen.shopInventory = mapShopPawn.shopInventoryPrefab;
						Game.Instance.ActivateModule(SceneName.ShopScreen);
					}
				);
		}
	}
}
