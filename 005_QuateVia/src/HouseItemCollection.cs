/*
 * An asset, creatable from the Unity Create menu, that holds a list of house items.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class HouseItemCollection : ScriptableObject {
	public List<HouseItem> items;
}
