/*
 * Keeps tool entries in an asset and finds one by id with a linear scan.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.cookinggame
{
	[System.Serializable]
	public class CookingTool 
	{
		public string id;
		public Sprite buttonSprite;
		public QuateVia.avatar.items.WearableItem wearableItem;
		public AudioClip audio;

	}


	[CreateAssetMenu(menuName = "CookingGame/Toolset")]
	public class CookingTools : ScriptableObject
	{
		public List<CookingTool> tools;

		public CookingTool Get(string id)
		{

			
			foreach(var b in tools)
			{
				// The first match in list order wins; an unknown id logs an error and returns
				// null.
				if(b.id.EqualsIgnoreCase(id)) return b;
			}
			Debug.LogError("Unknown tool '" + id + "'!");
			return null;
		}
	}

}
