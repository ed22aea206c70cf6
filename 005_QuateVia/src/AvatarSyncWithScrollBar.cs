/*
 * Links a shop ScrollRect to the avatar so that the avatar walks sideways as the list scrolls.
 * UpdatePosition moves targetTransform along x by scrollSize times the normalized scroll position.
 * Update passes that x, plus the offset recorded in Start, to the avatar's SetTargetX.
 * UpdatePosition does nothing until Init has run: Init converts the items panel width into world
 * units at the avatar's depth to get scrollSize and sets canScroll, which ShopButtonScroll reads.
 */
using UnityEngine;
using QuateVia;
using UnityEngine.UI;

public class AvatarSyncWithScrollBar : MonoBehaviour
{
	public AvatarAnimationAdjuster avatar;
	public Transform targetTransform;
	public ScrollRect scrollRect;
	public Vector3 initialTargetPos;
	private bool initialized = false;
	public RectTransform itemsPanel;
	private float scrollSize;
	private float targetDeltaX;

	public ShopButtonScroll scrollButtons;

	public Camera perspectiveCamera;
	private float screenWorldWidthAtPlayer;
	private float scrollPanelWidth;

	private float contentWidth;

	public bool canScroll { get; private set; }

	void Start () {
		avatar.targetPosition = avatar.positionTransform.position;
		initialTargetPos = targetTransform.position;
		// The avatar keeps this starting x distance from targetTransform while it follows.
		targetDeltaX = avatar.positionTransform.position.x - initialTargetPos.x;
		scrollPanelWidth = scrollRect.transform.GetComponent<RectTransform> ().rect.width;
	}

	public void AutoScrollToPos (int dir)
	{
		// The sign of dir picks the direction. Each unit adds twice the panel width to the current
		// horizontal velocity.
		scrollRect.velocity += new Vector2 (dir * scrollPanelWidth * 2, 0f);
	}

	void Update() {
		avatar.SetTargetX (targetTransform.position.x + targetDeltaX);
	}

	public void UpdatePosition ()
	{
		if (initialized && canScroll) {
			// For example, a normalized position of 0.5 shifts the target half of scrollSize to
			// the right.
			targetTransform.position = initialTargetPos + Vector3.right * scrollSize * scrollRect.horizontalNormalizedPosition;
			scrollButtons.UpdateButtons ();
		}
	}

	[ContextMenu ("ReInit")]
	internal void Init ()
	{
		Vector3[] corners = new Vector3[4];
		itemsPanel.GetWorldCorners(corners);

		float worldWidth = corners[2].x - corners[0].x;
		worldWidth /= Game.GetGUICamera().orthographicSize;

		float viewPointZ = avatar.transform.position.z - perspectiveCamera.transform.position.z;
		Vector3 left = perspectiveCamera.ViewportToWorldPoint (new Vector3(0f, 0.33f, viewPointZ));
		Vector3 right = perspectiveCamera.ViewportToWorldPoint (new Vector3(1f, 0.33f, viewPointZ));
		screenWorldWidthAtPlayer = right.x - left.x;

		// The width is measured again 1.5 units further from the camera. The ratio of the two
		// widths scales the panel width before the visible width at the avatar is subtracted.
		viewPointZ += 1.5f;
		left = perspectiveCamera.ViewportToWorldPoint (new Vector3(0f, 0.33f, viewPointZ));
		right = perspectiveCamera.ViewportToWorldPoint (new Vector3(1f, 0.33f, viewPointZ));
		float worldWidthFraction = (right.x - left.x) / screenWorldWidthAtPlayer;

		scrollSize = worldWidth * worldWidthFraction - screenWorldWidthAtPlayer;

		contentWidth = scrollRect.content.rect.width;

		scrollPanelWidth = scrollRect.transform.GetComponent<RectTransform> ().rect.width;

		// Scrolling and both buttons are enabled only when the content is wider than the viewport.
		canScroll = contentWidth > scrollPanelWidth;

		initialized = true;

		scrollButtons.UpdateButtons ();
	}
}
