/*
 * Deactivates every active shop pawn in the scene and the first active sticker book pawn found.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
	public class RemoveExtraPawns : MonoBehaviour
	{
		public void HideExtraPawns()
		{
			MapShopPawn[] shops = FindObjectsOfType<MapShopPawn>();
			if (shops != null)
			{
				foreach (var shop in shops)
				{
					shop.gameObject.SetActive(false);
				}
			}

			var sticker = FindObjectOfType<StickerBookPawn>();
			if (sticker != null)
			{
				sticker.gameObject.SetActive(false);
			}
		}
	}
}
