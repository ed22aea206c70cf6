/*
 * Base for projectiles that fly from a start point to an end point over a fixed time, moving in a
 * straight line plus a height offset read from an animation curve. ShootProjectile stores the
 * flight and enables the component. Update then steps it each frame until the time runs out, when
 * StopFlight disables it and FlightFinished notifies the listener.
 */
using UnityEngine;

using QuateVia;

public abstract class BaseProjectile : MonoBehaviour
{
    public bool IsFlying { get; private set; }

    protected AnimationCurve trajectory;
    protected float trajectoryHeightMultiplier;
    protected float flightDuration;

    protected float time;

    protected Vector3 startPos, endPos;

    public DefaultDelegate ProjectileFlightFinishedListener;

    public virtual void ShootProjectile(Vector3 startPos, Vector3 endPos, float flightDuration, AnimationCurve trajectory, float trajectoryHeightMul, bool adjustForElevation)
    {
        this.startPos = startPos;
        this.endPos = endPos;
        this.flightDuration = flightDuration;
        this.trajectory = trajectory;
        this.trajectoryHeightMultiplier = trajectoryHeightMul;

        time = 0f;

        IsFlying = true;
        enabled = true;

        if (adjustForElevation)
        {
            const float maxYDiff = 2.5f;
            const float elevationTrajectoryHeightTweenPow = 1.5f;

            // Scales height and duration by how far the target rises, clamped to 0..1. A rise of
            // 1.25 gives a factor of 0.5, so height is multiplied by 0.5^1.5 ≈ 0.35 and the
            // duration is halved.
            var elevationFactor = Mathf.Clamp01((endPos - startPos).y / maxYDiff);
            trajectoryHeightMultiplier *= Mathf.Pow(elevationFactor, elevationTrajectoryHeightTweenPow);
            this.flightDuration *= elevationFactor;
        }
    }

    protected virtual void FollowTrajectory()
    {
        time += Time.deltaTime;

        if (time > flightDuration)
        {
            time = flightDuration;
            StopFlight();
            FlightFinished();
        }

        // This also runs after the finishing branch, so the last frame lands exactly on endPos.
        // The listener has already run by then and sees the previous frame's position.
        var percent = flightDuration > 0f ? time / flightDuration : 1f;
        var forward = (startPos + (endPos - startPos) * percent);
        if (trajectory != null)
        {
            forward.y += trajectory.Evaluate(percent) * trajectoryHeightMultiplier;
        }
        transform.position = forward;
    }

    public void StopFlight()
    {
        IsFlying = false;
        enabled = false;
    }

    protected virtual void FlightFinished()
    {
        if (ProjectileFlightFinishedListener != null)
        {
            ProjectileFlightFinishedListener();
        }
    }

    protected virtual void Update()
    {
        if (IsFlying)
        {
            FollowTrajectory();
        }
    }

}
