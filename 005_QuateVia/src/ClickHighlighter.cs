/*
 * Shows a highlight through this object's renderer and plays a burst of particles in the highlight
 * colour when the highlight is switched off. Reparent and SetHighlightOffset place the highlight
 * on a surface, HighlightColor tints it, and Highlighting shows or hides it. The renderer is
 * looked up in Awake, so these members only work after Awake has run.
 */
using UnityEngine;

public class ClickHighlighter : MonoBehaviour
{
    Color _highlightColor;
    public Color HighlightColor
    {
        set
        {
            // The material is only touched when the colour really changes, because reading
            // Renderer.material gives this renderer its own material instance.
            if (value != _highlightColor)
            {
                _renderer.material.color = value;
                _highlightColor = value;
            }
        }
    }

    public bool Highlighting
    {
        get
        {
            return _renderer.enabled;
        }
        set
        {
            if (value != Highlighting)
            {
                if (value == false)
                {
                    // The burst only plays when the highlight turns off, the object still has a
                    // parent and the object is active.
                    if(transform.parent != null && gameObject.activeSelf)
                        DoHighlightingEffect();
                }
                _renderer.enabled = value;
            }
        }
    }
    Renderer _renderer;

    public void Reparent(Transform newParent)
    {
        transform.parent = newParent;
    }

    public void SetHighlightOffset(Vector3 offset, Vector3 offsetNormal)
    {
        // The highlight faces into the surface along the negative normal and is then lifted 0.025
        // world units off the surface along the normal.
        transform.forward = -offsetNormal;
        transform.localPosition = offset;
        transform.position += offsetNormal.normalized * 0.025f;
    }

    public void DoHighlightingEffect()
    {
        if(effectPrefab != null)
        {
            ParticleSystem effect = Instantiate(effectPrefab);
            effect.transform.parent = transform.parent;
            effect.transform.localPosition = transform.localPosition;
            effect.transform.rotation = transform.rotation;
            
            var main = effect.main;
            // The particles take the last colour passed to HighlightColor, or the default all-zero
            // colour if it was never set.
            main.startColor = _highlightColor;
            effect.Play();
            // The effect destroys itself after its lifetime; for example, a constant start
            // lifetime of 1 with a multiplier of 2 removes it after 2 seconds.
            Destroy(effect.gameObject, effect.main.startLifetime.constant * effect.main.startLifetimeMultiplier);
        }
    }

    #region MonoBehaviour
    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }
    #endregion

    public ParticleSystem effectPrefab;
}
