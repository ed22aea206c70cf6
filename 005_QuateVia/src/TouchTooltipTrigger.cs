/*
 * Shows the menu tooltip for this element through MenuManager. On desktop it opens on pointer
 * enter and closes on exit; on mobile it opens on tap unless a tooltip is already shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchTooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
{
	[Multiline]
	public string tooltipText;

	public Tooltip.TooltipAnchor anchor = Tooltip.TooltipAnchor.AboveTargetCenter;

	[SerializeField]
	private RectTransform targetTransform;

	[SerializeField]
	private Vector3 tooltipOffset = Vector3.zero;

	void Awake ()
	{
		if (targetTransform == null)
			targetTransform = transform as RectTransform;
	}

	void OnDisable() {
		// Hides the tooltip when this element disappears, checking first that MenuManager is
		// initialized.
		if (MenuManager.IsInitialized())
			MenuManager.Instance.HideTooltip();
	}

	public void ShowTooltip() {
		// Empty text shows nothing.
		if (!string.IsNullOrEmpty(tooltipText))
			MenuManager.Instance.ShowTooltip(tooltipText, targetTransform, anchor, tooltipOffset, true);
	}

	#region IPointerEnterHandler implementation
	public void OnPointerEnter (PointerEventData eventData) {
		if (!(Application.isMobilePlatform))
			ShowTooltip ();
	}
	#endregion
	#region IPointerClickHandler implementation
	public void OnPointerClick(PointerEventData eventData) {
		// Taps never replace a tooltip that is already shown.
		if (Application.isMobilePlatform && !Tooltip.TooltipActive)
			ShowTooltip();
	}
	#endregion
	#region IPointerDownHandler implementation
	public void OnPointerDown(PointerEventData eventData) {
	}
	#endregion

	#region IPointerExitHandler implementation

	public void OnPointerExit (PointerEventData eventData)
	{
		if (!(Application.isMobilePlatform))
			MenuManager.Instance.HideTooltip ();
	}

	#endregion
}
