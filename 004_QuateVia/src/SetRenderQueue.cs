/*
 * On Start sets the first shared material's render queue, then gives each slot its queue from
 * queues for as many entries as both arrays hold; nothing changes when queues is null. Shared
 * materials affect every renderer using them.
 */
using UnityEngine;

[AddComponentMenu ("Effects/SetRenderQueue")]
[RequireComponent(typeof(Renderer))]
public class SetRenderQueue : MonoBehaviour
{
	public int queue = 1;
	public int[] queues = null;

	protected void Start ()
	{
		Renderer component = GetComponent<Renderer>();
		if (!component || !component.sharedMaterial || queues == null)
			return;

		component.sharedMaterial.renderQueue = queue;
		for(int i = 0; i < queues.Length && i < component.sharedMaterials.Length; ++i)
			component.sharedMaterials[i].renderQueue = queues[i];
	}
}
