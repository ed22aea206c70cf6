/*
 * Moves the object so a chosen anchor point of its own bounds sits at a fraction of its parent's
 * bounds, or of the camera's bounds when there is no parent, plus a world offset. Pixel margins
 * push the anchor outward from the bounds and are converted to world units through the
 * orthographic camera. Property setters flag a change through ApplyPropertyValue; the updater
 * calls OrderedUpdate, which repositions only when either bounds moved or resized or a property
 * changed. Z is always kept.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class RelativePositioner : RelativeTransformerBase
{
	[SerializeField]
	private Vector2 m_relativePosition = Vector2.zero;
	public Vector2 Position
	{
		get
		{
			return m_relativePosition;
		}
		set
		{
			ApplyPropertyValue(ref m_relativePosition, value);
		}
	}

	[SerializeField]
	private Vector2 m_absoluteOffset = Vector2.zero;
	public Vector2 Offset
	{
		get
		{
			return m_absoluteOffset;
		}
		set
		{
			ApplyPropertyValue(ref m_absoluteOffset, value);
		}
	}

	[SerializeField]
	private AnchorPoint m_anchor = AnchorPoint.BOTTOM_LEFT;
	public AnchorPoint Anchor
	{
		get
		{
			return m_anchor;
		}
		set
		{
			ApplyPropertyValue(ref m_anchor, value);
		}
	}

	public enum AnchorPoint
	{
		TOP_LEFT,
		TOP_CENTER,
		TOP_RIGHT,
		CENTER_LEFT,
		CENTER,
		CENTER_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT
	}

	[SerializeField]
	private RectOffset m_pixelMargins = new RectOffset();
	public RectOffset PixelMargins
	{
		get
		{
			return m_pixelMargins;
		}
		set
		{
			ApplyPropertyValue(ref m_pixelMargins, value);
		}
	}

	private Bounds old_ownBounds, old_parentBounds;

	/// <summary>
	/// Compared against squared differences, so this is a change of roughly 1e-4 units.
	/// </summary>
	private const float diffLimit = 9.999999e-9f;

	private void Awake ()
	{
		// GetAnchorPosition dereferences the margins, so they must never be null here.
		if(m_pixelMargins == null)
		{
			m_pixelMargins = new RectOffset();
		}
	}

	/// <summary>
	/// (0,0) is the bounds' min corner and (1,1) the max corner; e.g. min (-4,-3), size (8,6) and
	/// position (0.5,1) give (0,3).
	/// </summary>
	protected Vector3 GetRelativePosition(Vector2 relativePosition, Bounds targetBounds)
	{
		Vector3 target = new Vector3(targetBounds.min.x, targetBounds.min.y, 0);
		Vector3 diff = new Vector3(targetBounds.size.x * relativePosition.x, targetBounds.size.y * relativePosition.y);
		return target + diff;
	}

	private static Vector3 GetAnchorPosition(AnchorPoint anchor, Bounds targetBounds, Camera renderingCamera, RectOffset margins)
	{
		float marginLeft = 0;
		float marginRight = 0;
		float marginTop = 0;
		float marginBottom = 0;

		// With no camera the margins stay zero; a perspective camera throws.
		if(renderingCamera != null)
		{
			if(renderingCamera.orthographic)
			{
				// World units per pixel: orthographic size 5 on a 1000-pixel-high view gives 0.01,
				// so a 20-pixel margin is 0.2 units.
				float scale = renderingCamera.orthographicSize * 2 / renderingCamera.pixelHeight;

				marginLeft = margins.left * scale;
				marginRight = margins.right * scale;
				marginTop = margins.top * scale;
				marginBottom = margins.bottom * scale;
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		Vector3 position = Vector3.zero;
		switch(anchor)
		{
		case AnchorPoint.BOTTOM_LEFT:
			position = new Vector3(targetBounds.min.x, targetBounds.min.y) + new Vector3(-marginLeft, -marginBottom);
			break;
		case AnchorPoint.BOTTOM_CENTER:
			position = new Vector3(targetBounds.center.x, targetBounds.min.y) + new Vector3(0, -marginBottom);
			break;
		case AnchorPoint.BOTTOM_RIGHT:
			position = new Vector3(targetBounds.max.x, targetBounds.min.y) + new Vector3(marginRight, -marginBottom);

			break;
		case AnchorPoint.TOP_LEFT:
			position = new Vector3(targetBounds.min.x, targetBounds.max.y) + new Vector3(-marginLeft, marginTop);
			
			break;
		case AnchorPoint.TOP_CENTER:
			position = new Vector3(targetBounds.center.x, targetBounds.max.y) + new Vector3(0, marginTop);
			break;
		case AnchorPoint.TOP_RIGHT:
			position = new Vector3(targetBounds.max.x, targetBounds.max.y) + new Vector3(marginRight, marginTop);
			break;
		case AnchorPoint.CENTER_LEFT:
			position = new Vector3(targetBounds.min.x, targetBounds.center.y) + new Vector3(-marginLeft, 0);
			break;
		// The center anchor ignores all margins.
		case AnchorPoint.CENTER:
			position = new Vector3(targetBounds.center.x, targetBounds.center.y);
			break;
		case AnchorPoint.CENTER_RIGHT:
			position = new Vector3(targetBounds.max.x, targetBounds.center.y) + new Vector3(marginRight, 0);
			break;
		}

		return position;
	}
	protected override void OrderedUpdate ()
	{
		// Bounds of parent
		Bounds parentBounds = ParentBounds;
		Bounds ownBounds = OwnBounds;

		float parentSizeDiff = (parentBounds.size - old_parentBounds.size).sqrMagnitude;
		float parentCenterDiff = (parentBounds.center - old_parentBounds.center).sqrMagnitude;

		float ownSizeDiff = (ownBounds.size - old_ownBounds.size).sqrMagnitude;
		float ownCenterDiff = (ownBounds.center - old_ownBounds.center).sqrMagnitude;

		bool parentChanged = parentSizeDiff > diffLimit || parentCenterDiff > diffLimit;
		bool ownChanged = ownSizeDiff > diffLimit || ownCenterDiff > diffLimit;

		if(parentChanged || ownChanged || changedViaProperty)
		{
			// Update old
			if(parentChanged)
			{
				// Only the side that changed has its remembered bounds updated.
				old_parentBounds = parentBounds;
			}
			if(ownChanged)
			{
				old_ownBounds = ownBounds;
			}

			// Offset from the anchor point to the pivot; adding it to the target puts the anchor
			// on the target. Example: pivot (1,1), bounds min (0,0), bottom-left anchor gives
			// (1,1); target (0,3) yields position (1,4).
			Vector3 anchorPosition = (transform.position - GetAnchorPosition(m_anchor, ownBounds, RenderingCamera, m_pixelMargins));
			Vector3 newPosition = GetRelativePosition(m_relativePosition, parentBounds) + anchorPosition + new Vector3(m_absoluteOffset.x, m_absoluteOffset.y);

			transform.position = new Vector3(newPosition.x, newPosition.y, transform.position.z);

			// The object has moved, so its cached bounds no longer hold.
			OwnBoundsReader.Invalidate();
		}

		// Cleared on every pass, so a property change triggers at most one reposition.
		changedViaProperty = false;
	}
}
