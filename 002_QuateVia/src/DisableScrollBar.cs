/*
 * Hides the scrollbar at Start when its handle size is 1, meaning the content fits and there is
 * nothing to scroll.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for disabling scroll bar if it can't be scroll.
/// </summary>
public class DisableScrollBar : MonoBehaviour
{
	public Scrollbar scrollBar;

	#region MonoBehaviour functions
	void Awake()
	{
		if (scrollBar == null)
		{
			scrollBar = GetComponent<Scrollbar>();
		}
	}

	void Start()
	{
		CheckScrollBarVisibility();
	}
	#endregion

	private void CheckScrollBarVisibility()
	{
		const float minSize = 1f;
		
		// A size below 1 means the content is larger than the view. The check runs only once, so
		// the bar does not reappear later if content grows.
		scrollBar.gameObject.SetActive(scrollBar.size < minSize);
	}
}
