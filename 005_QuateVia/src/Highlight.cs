/*
 * Shows a one-shot answer highlight. Each Emit places two particles: a colored one for the answer
 * type and a smaller white core. It can then call a listener back through EventScheduler once the
 * particles have died out.
 */
using UnityEngine;
using QuateVia;

/// <summary>
/// Emits a colored highlight particle with a white core.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class Highlight : MonoBehaviour {

    /// <summary>
    /// Holds the callback until CallListener runs; it is cleared afterwards.
    /// </summary>
    private DefaultGameObjectDelegate listener;

    public enum HighlightType
    {
        CORRECT = 0,
        WRONG = 1,
        UNDEFINED = 2
    }

    private Color32 GetColor(HighlightType type)
    {
        switch (type)
        {
            case HighlightType.CORRECT:
                return Color.green;
            case HighlightType.WRONG:
                return Color.red;
            // UNDEFINED and any other value fall back to white.
            default:
                return Color.white;
        }
    }

    public void Emit(Transform followTransform, Vector3 offset, HighlightType type, DefaultGameObjectDelegate listener = null)
    {
        // Stays at zero when a FollowTransform component moves the object itself.
        Vector3 position = Vector3.zero;
        if (followTransform != null)
        {
            FollowTransform followComponent = GetComponent<FollowTransform>();
            if (followComponent != null)
            {
                followComponent.followTarget = followTransform;
                followComponent.offset = offset;
                followComponent.UpdatePosition();
            }
            else
            {
                // Without FollowTransform the position is fixed at emit time and does not track
                // later movement.
                position = followTransform.position + offset;
            }
        }
        else
        {
            // With no target, offset is used as the position itself.
            position = offset;
        }

        //Lifetime is constant
        float lifetime = GetComponent<ParticleSystem>().main.startLifetime.constant;
        Color32 color = GetColor(type);
        ParticleSystem particleSys = GetComponent<ParticleSystem>();

        ParticleSystem.EmitParams param = new ParticleSystem.EmitParams();
        param.position = position;
        param.velocity = Vector3.zero;

        // Start size and lifetime come from the constant values of the main module, so the
        // particle settings are expected to use constant mode.
        param.startSize = particleSys.main.startSize.constant;

        param.startLifetime = lifetime;
        param.startColor = color;
        particleSys.Emit(param, 1);

        //White Core
        param.startSize = particleSys.main.startSize.constant * 0.4f;
        // The core reuses position and lifetime at 40% of the size; for example, a start size of 2
        // gives a core of 0.8.
        param.startColor = Color.white;
        particleSys.Emit(param, 1);

        particleSys.Play();

        if (listener != null)
        {
            this.listener = listener;
            // Fires 0.1 s after the particle lifetime, so a lifetime of 1.0 calls back at 1.1 on
            // the scheduler's clock, after both particles are gone.
            EventScheduler.Instance.ScheduleEvent(CallListener, lifetime + 0.1f); 
        }
    }

    private void CallListener()
    {
        listener(gameObject);
        // Cleared after the call so the callback reference is not kept.
        listener = null;
    }

}
