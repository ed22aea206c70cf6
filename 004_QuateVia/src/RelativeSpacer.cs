/*
 * Keeps the scaler's serialized settings but never moves or scales, only drawing its bounds as a
 * yellow wire box in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(SpacerBoundsReader))]
public class RelativeSpacer : RelativeScaler
{
	protected override void OrderedUpdate () {}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Bounds bounds = OwnBounds;
		Gizmos.DrawWireCube(bounds.center, bounds.size);
	}
}
