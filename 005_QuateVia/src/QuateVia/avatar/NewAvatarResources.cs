/*
 * Puts materials on the avatar model. A new copy of skinMaterial goes to every head, every ear and
 * the body, so tinting that one copy recolours all the skin without changing the asset. Eyes,
 * mouth and brows get the asset materials directly.
 */
using QuateVia.avatar;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.avatar
{
	[CreateAssetMenu(menuName = "Avatar/New avatar resources")]
	public class NewAvatarResources : BaseAvatarResources
	{
		[Header("New avatar")]
		public Material skinMaterial;
		public Material eyeMaterial;
		public Material mouthMaterial;
		public Material browMaterial;
		public Mesh headColliderMesh;

		public void ApplyMaterials(GameObject avatarModel, out Material skinMat)
		{
			skinMat = Object.Instantiate(skinMaterial);
			var customization = avatarModel.GetComponentInChildren<NewAvatarCustomization>();
			foreach (var head in customization.heads)
			{
				var r = head.GetComponent<Renderer>();
				var mats = r.sharedMaterials;
				// Each head renderer needs at least two material slots: slot 0 takes the skin copy
				// and slot 1 the mouth.
				mats[0] = skinMat;
				mats[1] = mouthMaterial;
				r.sharedMaterials = mats;
			}
			foreach (var eye in customization.eyes)
			{
				eye.GetComponent<Renderer>().sharedMaterial = eyeMaterial;
			}
			foreach (var ear in customization.ears)
			{
				ear.GetComponent<Renderer>().sharedMaterial = skinMat;
			}
			foreach (var brow in customization.brows)
			{
				brow.GetComponent<Renderer>().sharedMaterial = browMaterial;
			}
			customization.body.GetComponent<Renderer>().sharedMaterial = skinMat;
		}
	}
}
