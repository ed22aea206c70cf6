/*
 * Arrow projectile that keeps only the five most recent arrows in the scene and turns to face
 * along its flight. On landing it puts out its flame, plays a hit sound and runs a wiggle
 * animation. Each new arrow is grouped under an "Arrows" object and plays the bow sound when it is
 * created.
 */
using UnityEngine;

public class Arrow : BaseProjectile
{
    const string WIGGLE_ANIMATION_NAME = "Arrow Wiggle";

    Vector3 lastPosition;

    /// <summary>
    /// A ring buffer shared by all arrows, with arrowPoolIndex pointing at the oldest slot.
    /// </summary>
    static Arrow[] arrowPool;
    static int arrowPoolIndex;
    const int arrowPoolCount = 5;

    public AudioClip bowFireSound;
    public AudioClip arrowHitSound;

    public ParticleSystem flamingEffect;

    void Awake()
    {
        if (flamingEffect == null)
        {
            flamingEffect = transform.Find("Fire Effect").GetComponent<ParticleSystem>();
        }

        if (arrowPool == null)
        {
            arrowPool = new Arrow[arrowPoolCount];
        }

        GameObject arrowCollection = GameObject.Find("Arrows");

        if (arrowCollection == null)
        {
            arrowCollection = new GameObject("Arrows");
        }
        transform.parent = arrowCollection.transform;

        // replace the least recent arrow by this new one
        if (arrowPool[arrowPoolIndex] != null)
        {
            // With five slots, the sixth arrow takes slot 0 and the first arrow is destroyed five
            // seconds later.
            Destroy(arrowPool[arrowPoolIndex].gameObject, 5f);
        }
        arrowPool[arrowPoolIndex] = this;
        arrowPoolIndex = (arrowPoolIndex + 1) % arrowPoolCount;

        QuateVia.sound.SoundEngine.Instance.Play(bowFireSound);
    }

    public override void ShootProjectile(Vector3 startPos, Vector3 endPos, float flightDuration, AnimationCurve trajectory, float trajectoryHeightMul, bool adjustForElevation)
    {
        base.ShootProjectile(startPos, endPos, flightDuration, trajectory, trajectoryHeightMul, adjustForElevation);
        // Seeds the previous position so the first frame's direction is measured from the launch
        // point.
        lastPosition = startPos;
    }

    void HandleArrowHit()
    {
        flamingEffect.Stop();
        QuateVia.sound.SoundEngine.Instance.Play(arrowHitSound);
        GetComponent<Animation>().Play(WIGGLE_ANIMATION_NAME);
    }

    protected override void Update()
    {
        base.Update();

        if (IsFlying)
        {
            var delta = (transform.position - lastPosition);
            if (delta.magnitude > 0)
            {
                // The forward axis is set against the direction of travel. A frame with no
                // movement keeps the last facing.
                transform.forward = -delta.normalized;
            }
            lastPosition = transform.position;
        }
    }

    protected override void FlightFinished()
    {
        base.FlightFinished();

        HandleArrowHit();
    }

}
