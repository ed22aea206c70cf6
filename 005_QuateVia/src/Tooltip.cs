/*
 * Places a tooltip at a target RectTransform's edge over several frames and keeps it inside the
 * canvas. ShowTooltip stores the target, offset and anchor, hides the tooltip through its
 * CanvasGroup, and activates it. Update then runs one phase per frame: the first sizes the text
 * and sets the position, the second shifts the tooltip back inside the canvas, and the third makes
 * it visible. A moved target restarts the phases. The static TooltipActive flag tells other
 * scripts whether a tooltip is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Tooltip : MonoBehaviour
{
	public enum TooltipAnchor {BelowTargetCenter, BelowTargetLeft, BelowTargetRight, AboveTargetCenter, AboveTargetLeft, AboveTargetRight};

	[SerializeField]
	private GameObject container;
	
	[Space]
	[SerializeField]
	private TMP_Text tooltipText;

	[SerializeField]
	private RectTransform upperArrow;
	[SerializeField]
	private RectTransform lowerArrow;

	/// <summary>
	/// Shared buffer, filled by GetWorldCorners as bottom-left, top-left, top-right, bottom-right.
	/// </summary>
	private static Vector3[] corners = new Vector3[4];

	public static bool TooltipActive { get; private set; }

	private enum LayoutPhase {NO_TOOLTIP, INITIAL_LAYOUT, ADJUST_LAYOUT, DONE}
	private LayoutPhase layoutPhase;
	private RectTransform rectTr;
	private RectTransform targetTransform;
	private Vector3 offset;
	private TooltipAnchor anchor;
	private Vector3 previousKnownPosition;

	void Awake() {
		rectTr = transform as RectTransform;
	}
	
	public void ShowTooltip(string tooltipText, RectTransform targetTransform, Vector3 offset, TooltipAnchor anchor, bool blockInputOnMobiles) {
		// The blocking graphic catches input under the tooltip only on mobile, and only when the
		// caller asks for it.
		container.GetComponent<EmptyBlockingGraphic>().raycastTarget = blockInputOnMobiles && Application.isMobilePlatform;
		layoutPhase = LayoutPhase.INITIAL_LAYOUT;
		this.targetTransform = targetTransform;
		previousKnownPosition = targetTransform.position;
		this.offset = offset;
		this.anchor = anchor;
		this.tooltipText.text = tooltipText;
		// Alpha stays at 0 during the two layout frames, so the tooltip never shows at an
		// unadjusted position.
		EnableRenderers(false);
		container.SetActive(true);
		gameObject.SetActive(true);
		enabled = true;

	}

	private void LayoutTooltip() {
		// Set text to get correct layout
		if (layoutPhase == LayoutPhase.INITIAL_LAYOUT) {
			TooltipActive = true;
			
			// My own script, goddamn LayoutSizeFitter doesn't WORK, resizes tooltip to text height and width way wrong but LayoutRebuilder still expands height to screen height
			tooltipText.GetComponent<TextRectFitter>().UpdateLayoutSize();
			// The text is fitted first and the layout rebuilt at once, so the rect size that
			// SetAnchors reads is correct in this same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTr);

			Camera cam = null;
			Canvas rootCanvas = targetTransform.GetComponentInParent<Canvas>();
			// Only a screen-space-camera canvas needs conversion; the corners are then turned into
			// screen pixels, matching the pixel coordinates the adjust phase works in.
			if (rootCanvas != null && rootCanvas.renderMode == RenderMode.ScreenSpaceCamera)
				cam = rootCanvas.rootCanvas.worldCamera;
			targetTransform.GetWorldCorners(corners);
			Debug.DrawLine(corners[0], corners[1], Color.black, 1f);
			Debug.DrawLine(corners[1], corners[2], Color.red, 1f);
			Debug.DrawLine(corners[2], corners[3], Color.blue, 1f);
			Debug.DrawLine(corners[3], corners[0], Color.green, 1f);
			Vector3 worldPos = targetTransform.position;
			if (cam != null) {
				for (int i = 0; i < corners.Length; i++)
					corners[i] = cam.WorldToScreenPoint(corners[i]);
				// Centre of the target: bottom-left (100,50), top-left (100,150) and top-right
				// (300,150) give (200,100). The y is then replaced by the bottom or top edge.
				worldPos = new Vector3(corners[0].x + (corners[2].x - corners[1].x)*0.5f, corners[0].y + (corners[1].y - corners[0].y) * 0.5f, corners[0].z);
				Debug.DrawLine(corners[0], corners[1], Color.black, 1f);
				Debug.DrawLine(corners[1], corners[2], Color.red, 1f);
				Debug.DrawLine(corners[2], corners[3], Color.blue, 1f);
				Debug.DrawLine(corners[3], corners[0], Color.green, 1f);
			}
			switch (anchor) {
			case TooltipAnchor.BelowTargetCenter:
			case TooltipAnchor.BelowTargetLeft:
			case TooltipAnchor.BelowTargetRight:
				worldPos.y = corners[0].y;
				break;
			case TooltipAnchor.AboveTargetLeft:
			case TooltipAnchor.AboveTargetCenter:
			case TooltipAnchor.AboveTargetRight:
				worldPos.y = corners[1].y;
				break;
			}
			// The pivot must be set before positioning, because the pivot is the point placed on
			// the target's edge; the offset is added after.
			SetAnchors(anchor);
			transform.position = worldPos + offset;


		} else if (layoutPhase == LayoutPhase.ADJUST_LAYOUT) {
			bool adjusted = false;
			Canvas canvas = container.GetComponentInParent<Canvas>();
			
			float canvasWidth = canvas.pixelRect.width;
			float canvasHeight = canvas.pixelRect.height;
			// Hotfix to complicated problem
			Vector3 worldPos = transform.position;

			// The tooltip's bottom-left and top-right are compared against the canvas pixel size.
			// If uc.x is 1100 on a 1024-wide canvas, the tooltip moves 76 left.
			Vector3 lc = rectTr.TransformPoint(rectTr.rect.min);
			Vector3 uc = rectTr.TransformPoint(rectTr.rect.max);
			Debug.DrawLine(lc, uc, Color.black, 1f);
			if (lc.x < 0) {	
				worldPos.x -= lc.x;
				adjusted = true;
			} else if (uc.x > canvasWidth) {
				worldPos.x -= (uc.x - canvasWidth);
				adjusted = true;
			}
			if (lc.y < 0) {
				worldPos.y -= lc.y;
				adjusted = true;
			} else if (uc.y > canvasHeight) {
				worldPos.y -= (uc.y - canvasHeight);
				adjusted = true;
			}

			// After a shift the arrows would no longer point at the target, so both are hidden.
			if (adjusted) {
				upperArrow.gameObject.SetActive(false);
				lowerArrow.gameObject.SetActive(false);
				transform.position = worldPos;
			}
		}
	}

	private void Update() {
		// Any movement of the target reruns the layout phases.
		if (targetTransform != null && previousKnownPosition != targetTransform.position) {
			previousKnownPosition = targetTransform.position;
			layoutPhase = LayoutPhase.INITIAL_LAYOUT;

		}
		// Each phase takes one frame, so adjustment reads the position and layout set in the
		// previous frame.
		if (layoutPhase == LayoutPhase.INITIAL_LAYOUT) {
			LayoutTooltip ();
			layoutPhase = LayoutPhase.ADJUST_LAYOUT;
		}
		else if (layoutPhase == LayoutPhase.ADJUST_LAYOUT) {
			LayoutTooltip ();
			layoutPhase = LayoutPhase.DONE;
		} else if (layoutPhase == LayoutPhase.DONE) {
			EnableRenderers(true);
			layoutPhase = LayoutPhase.NO_TOOLTIP;
		}
	}

	private void SetAnchors(TooltipAnchor anchor) {
		float width, arrowWidth;
		width = rectTr.rect.width;
		// The arrow inset is 10% of the tooltip width, capped at 75: a 400-wide tooltip gets 40
		// and a 1000-wide one gets 75.
		arrowWidth = Mathf.Min(75f, width*0.1f);
		switch (anchor) {
			case TooltipAnchor.AboveTargetCenter:
				// Center Tooltip Horizontally, don't fuck with its stretch
				upperArrow.gameObject.SetActive(false);
				lowerArrow.gameObject.SetActive(true);
				// Pivot y 0 puts the tooltip's bottom edge on the target's top edge; the Below
				// cases use 1, the other way round.
				rectTr.pivot = new Vector2(0.5f, 0f);
				lowerArrow.anchorMin = lowerArrow.anchorMax = new Vector2(0.5f, 0f);
				lowerArrow.anchoredPosition = new Vector2(0, lowerArrow.anchoredPosition.y);
				break;
			case TooltipAnchor.AboveTargetLeft:
				// Tooltip to left, arrow to left slightly
				upperArrow.gameObject.SetActive(false);
				lowerArrow.gameObject.SetActive(true);
				// Pivot x 0.175 leaves 17.5% of the width left of the target point, so the tooltip
				// extends mostly rightward; 0.825 mirrors this.
				rectTr.pivot = new Vector2(0.175f, 0f);
				lowerArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, arrowWidth, lowerArrow.rect.width);
				break;
			case TooltipAnchor.AboveTargetRight:
				// Tooltip to right, arrow to right slightly
				upperArrow.gameObject.SetActive(false);
				lowerArrow.gameObject.SetActive(true);
				rectTr.pivot = new Vector2(0.825f, 0f);
				lowerArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, arrowWidth, lowerArrow.rect.width);
				break;
			case TooltipAnchor.BelowTargetCenter:
				upperArrow.gameObject.SetActive(true);
				lowerArrow.gameObject.SetActive(false);
				rectTr.pivot = new Vector2(0.5f, 1f);
				upperArrow.anchorMin = upperArrow.anchorMax = new Vector2(0.5f, 1f);
				upperArrow.anchoredPosition = new Vector2(0, upperArrow.anchoredPosition.y);
				break;
			case TooltipAnchor.BelowTargetLeft:
				upperArrow.gameObject.SetActive(true);
				lowerArrow.gameObject.SetActive(false);
				rectTr.pivot = new Vector2(0.175f, 1f);
				upperArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, arrowWidth, upperArrow.rect.width);
				break;
			case TooltipAnchor.BelowTargetRight:
				upperArrow.gameObject.SetActive(true);
				lowerArrow.gameObject.SetActive(false);
				rectTr.pivot = new Vector2(0.825f, 1f);
				upperArrow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, arrowWidth, upperArrow.rect.width);
				break;
		}
	}

	public void HideTooltip() {
		container.SetActive(false);
		gameObject.SetActive(false);
		// Update stops through enabled being false, so layoutPhase needs no reset here.
		TooltipActive = false;
		enabled = false;
	}

	private void EnableRenderers(bool enabled) {
		// Alpha rather than deactivation keeps the objects active, so their layout can still be
		// measured while invisible.
		container.GetComponent<CanvasGroup>().alpha = enabled ? 1 : 0;
	}
}
