/*
 * On Start, looks up each named bone under root by name, ignoring case, and multiplies its local
 * scale component by component, e.g. (1,2,1) by (2,0.5,1) gives (2,1,1); names not found are
 * skipped.
 */
using System;
using UnityEngine;

public class ScaleBones : MonoBehaviour
{
	[Serializable]
	public struct BoneScale
	{
		public string bone;
		public Vector3 scale;
	}
	public Transform root;
	public BoneScale[] boneScales;

	private void Start()
	{
		if(root != null && boneScales != null && boneScales.Length > 0)
		{
			foreach(BoneScale boneScale in boneScales)
			{
				Transform bone = root.FindTransformInChildrenIgnoreCase(boneScale.bone);
				if(bone != null)
				{
					Vector3 originalScale = bone.localScale;
					bone.localScale = Vector3.Scale(originalScale, boneScale.scale);
				}
			}
		}
	}
}
