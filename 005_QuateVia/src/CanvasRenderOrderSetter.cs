/*
 * Turns on overrideSorting for this object's Canvas in Awake, so it uses its own sort order.
 */
using UnityEngine;

public class CanvasRenderOrderSetter : MonoBehaviour
{
    void Awake()
    {
		GetComponent<Canvas>().overrideSorting = true;
	}
}
