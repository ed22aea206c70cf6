/*
 * Creatable asset pairing a TextMeshPro font with a plain and an overlay material.
 */
using UnityEngine;
using TMPro;

namespace QuateVia.ingame.lettertracing
{
	[CreateAssetMenu]
	public class LetterTracingFont : ScriptableObject
	{
		public Material fontMaterialPlain;
		public Material fontMaterialOverlay;
		public TMP_FontAsset fontAsset;
	}
}
