/*
 * Destroys its object after a left click that both starts and ends while the pointer is outside
 * it. Pointer enter and exit events track whether the pointer is over the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickedOutsideGuiDestroy : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	private bool mouseOn;
	private bool wasMouseOnWhenClicked = false;

	// Update is called once per frame
	void Update () 
	{
		if (Input.GetMouseButtonDown(0))
		{
				// mouse was on thing while clicked. lets assume it was 
				// a button or something
				wasMouseOnWhenClicked = mouseOn;
		}

		// A press that began over the object keeps it alive even if released outside, and a
		// release over it never destroys it.
		if (!mouseOn && !wasMouseOnWhenClicked &&
		    Input.GetMouseButtonUp(0))
		{
			Destroy(gameObject);
		}	
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		mouseOn = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		mouseOn = false;
	}
}
