/*
 * Shows each scroll button only when the shop can scroll and the view is not already at that end,
 * allowing a 0.001 margin at each edge.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopButtonScroll : MonoBehaviour
{
	public ScrollRect scrollRect;
	public AvatarSyncWithScrollBar avatarSync;
	public GameObject leftButton;
	public GameObject rightButton;

	internal void UpdateButtons ()
	{
		if (avatarSync.canScroll == false) {
			leftButton.SetActive (false);
			rightButton.SetActive (false);
		} else {
			float horizNormPos = scrollRect.horizontalNormalizedPosition;
			leftButton.SetActive (horizNormPos > (0.001f));
			rightButton.SetActive (horizNormPos < (0.999f));
		}
	}
}
