/*
 * Scrolls the renderer's main texture offset at a constant speed per second, which makes the
 * texture appear to move. Reset fills in the renderer in the editor when none is assigned.
 */
using UnityEngine;

public class ScrollingOffset : MonoBehaviour
{
    [SerializeField]
    private Vector2 speed = new Vector2(-0.025f, 0);
    [SerializeField]
    private MeshRenderer meshRenderer;

    private void Reset()
    {
        if(meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
        }
    }

    private void Update()
    {
        if(meshRenderer != null)
        {
            // Reading material gives this renderer its own material instance.
            var offset = meshRenderer.material.mainTextureOffset;
            offset += speed * Time.deltaTime;
            // Each axis is wrapped back into -1..1; for example, -1.01 becomes -0.01.
            if (offset.x < -1) offset.x += 1;
            else if (offset.x > 1) offset.x -= 1;
            if (offset.y < -1) offset.y += 1;
            else if (offset.y > 1) offset.y -= 1;
            meshRenderer.material.mainTextureOffset = offset;
        }
    }
}
