/*
 * The stickers of a sticker book, each a sprite with its id, as an asset the sticker book scene
 * refers to.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Sticker collection")]
public class StickerCollection : ScriptableObject
{
    public List<StickerData> stickers = new List<StickerData>();
}
