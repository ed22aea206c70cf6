/*
 * Scales the object so its bounds become a set fraction of its parent's bounds, or of the camera's
 * bounds when there is no parent, optionally keeping proportions from one axis. OrderedUpdate,
 * called by the updater, falls back to unit scale for empty bounds or a rotated object, and
 * otherwise multiplies the current local scale by the ratio GetRelativeScale finds.
 */
using UnityEngine;

public class RelativeScaler : RelativeTransformerBase
{
	[SerializeField]
	private Vector2 m_relativeSize = Vector2.one;
	public Vector2 Size
	{
		get
		{
			return m_relativeSize;
		}
		set
		{
			ApplyPropertyValue(ref m_relativeSize, value);
		}
	}

	public enum AspectScaling
	{
		NO,
		FROM_VERTICAL,
		FROM_HORIZONTAL
	}

	[SerializeField]
	private AspectScaling m_aspectScaling = AspectScaling.NO;
	public AspectScaling Aspect
	{
		get
		{
			return m_aspectScaling;
		}
		set
		{
			ApplyPropertyValue(ref m_aspectScaling, value);
		}
	}

	private Vector3 GetRelativeScale(Bounds own, Bounds parent)
	{
		// A zero fraction yields a ratio of one, which leaves the scale untouched.
		if(m_relativeSize.x == 0 || m_relativeSize.y == 0)
			return Vector3.one;

		// Example: parent width 10, fraction 0.5, own width 2.5 gives an X factor of 2.
		return new Vector3(
			parent.size.x * m_relativeSize.x / own.size.x,
			parent.size.y * m_relativeSize.y / own.size.y,
			1
		);
	}

	protected override void OrderedUpdate ()
	{
		Bounds parentBounds = ParentBounds;

		Bounds ownBounds = OwnBounds;

		if(parentBounds.size.x == 0 || parentBounds.size.y == 0 || ownBounds.size.x == 0 || ownBounds.size.y == 0)
		{
			transform.localScale = Vector3.one;
			return;
		}

		if(transform.eulerAngles != Vector3.zero)
		{
			Debug.LogWarning("Unable to scale a rotated item " + name);
			transform.localScale = Vector3.one;
			return;
		}

		Vector3 relativeScale = GetRelativeScale(ownBounds, parentBounds);

		bool needsToScale = false;

		if(m_aspectScaling == AspectScaling.FROM_VERTICAL ||
		   m_aspectScaling == AspectScaling.NO)
		{
			// A 0.01 tolerance stops tiny bounds jitter from rescaling; with NO either axis may
			// trigger.
			needsToScale = Mathf.Abs(relativeScale.y - 1) > 0.01f;
		}
		if(!needsToScale 
		   && (m_aspectScaling == AspectScaling.FROM_HORIZONTAL || 
		      m_aspectScaling == AspectScaling.NO))
		{
			needsToScale = Mathf.Abs(relativeScale.x - 1) > 0.01f;
		}

		if(needsToScale)
		{
			float xScale = transform.localScale.x * relativeScale.x;
			float yScale = transform.localScale.y * relativeScale.y;

			// One axis's result is copied to the others, e.g. FROM_VERTICAL uses the Y scale for X
			// and Z; NO keeps Z.
			float x = m_aspectScaling == AspectScaling.FROM_VERTICAL ? yScale : xScale;
			float y = m_aspectScaling == AspectScaling.FROM_HORIZONTAL ? xScale : yScale;

			float z = m_aspectScaling == AspectScaling.NO ? transform.localScale.z : x;

			transform.localScale = new Vector3(
				x,
				y,
				z
			);

			OwnBoundsReader.Invalidate();
		}
	}
}
