/*
 * Shows an idle texture on this mesh, then repeatedly waits 5 to 10 seconds and plays the
 * animation frames. Each pass runs forward and back twice and returns to idle. FixedUpdate starts
 * a new pass whenever the last one has finished.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
public class Pirate : MonoBehaviour
{
    public Texture2D idleTexture;
    public Texture2D[] animationTextures;

    private Coroutine animationRoutine;

    protected void Start()
    {
        SetTexture(idleTexture);
    }

    private void SetTexture(Texture2D t)
    {
        GetComponent<Renderer>().material.mainTexture = t;
    }

    private IEnumerator Animate()
    {
        yield return new WaitForSeconds(RandRange.RandFloat(5f, 10f));
        for (int i = 0; i < 2; ++i)
        {
            // The forward run stops before the last frame, and the backward run starts on it, so
            // the turning frame is shown only once. Each frame stays up for 0.15 s.
            for (int j = 0; j < animationTextures.Length - 1; ++j)
            {
                SetTexture(animationTextures[j]);
                yield return new WaitForSeconds(.15f);
            }
            for (int j = animationTextures.Length - 1; j >= 0; --j)
            {
                SetTexture(animationTextures[j]);
                yield return new WaitForSeconds(.15f);
            }
        }
        SetTexture(idleTexture);
        // Clearing the handle lets FixedUpdate start the next pass.
        animationRoutine = null;
    }

    protected void FixedUpdate()
    {
        if (animationRoutine == null)
        {
            animationRoutine = StartCoroutine(Animate());
        }
    }

    protected void OnDisable()
    {
        // Deactivation stops the coroutine, so clear the handle to let FixedUpdate start a new pass.
        animationRoutine = null;
        SetTexture(idleTexture);
    }
}
