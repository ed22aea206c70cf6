/*
 * What an avatar is dressed and coloured by: the player's saved avatar settings or an NPC's own.
 */
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.avatar
{
	public interface IAvatarCustomization
	{
		Gender Gender { get; }
		Color SkinColor { get; }
		int NewSkinColorPrefabID { get; }
		Color HairColor { get; }
		Color EyeColor { get; }
		Color ClothesColor { get; }
		Color PantsColor { get; }
		Color HatColor { get; }
		Color ShoeColor { get; }
		HeadModel HeadModel { get; }
		EarModel EarsModel { get; }
		EyeBrowModel EyeBrowsModel { get; }
		List<int> GetEquippedItems();
		event BaseAvatar.AvatarChangedListener genderChangedListener;
		event BaseAvatar.AvatarChangedListener colorChangedListener;
	}
}
