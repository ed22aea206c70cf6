/*
 * Bounds of an invisible spacer used by RelativeSpacer: it has no renderer, so its box is its
 * world position with its world scale as size.
 */
using UnityEngine;

public class SpacerBoundsReader : BoundsReader
{
	protected override Bounds GetBounds()
	{
		return new Bounds(transform.position, transform.lossyScale);
	}
}
