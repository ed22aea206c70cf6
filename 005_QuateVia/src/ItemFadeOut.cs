/*
 * Lets callers fade or set alpha on any fading component type.
 */
using UnityEngine;

public abstract class ItemFadeOut : MonoBehaviour
{
	internal abstract void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true);

	internal abstract void SetAlpha(float alpha);
}
