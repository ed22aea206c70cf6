/*
 * Two static ballistic helpers. Each splits a target offset into a horizontal xz part and a
 * vertical y part, then solves the constant-gravity projectile equations on each part.
 * CalculateBestThrowSpeed returns a full launch velocity that reaches the offset in a chosen time.
 * CalculateAngle returns a unit launch direction for a fixed speed, taking the high or the low
 * arc. Neither keeps state, and both read gravity from Physics.gravity.
 */
using UnityEngine;

/// <summary>
/// Helper class for performing trajectory calculations. Useful for throwing objects.
/// </summary>
public class Trajectory
{
    /// <summary>
    /// Finds the best (i.e. shortest distance) speed to hit target at a given distance
    /// </summary>
    /// <param name="toTarget">Vector to distance-to-target</param>
    /// <param name="timeToTarget">The time it takes to reach the target</param>
    /// <returns>Velocity vector to hit target</returns>
    public static Vector3 CalculateBestThrowSpeed(Vector3 toTarget, float timeToTarget)
    {
        // calculate vectors
        Vector3 toTargetXZ = toTarget;
        toTargetXZ.y = 0;

        // calculate xz and y
        float y = toTarget.y;
        float xz = toTargetXZ.magnitude;

        // calculate starting speeds for xz and y. Physics forumulase deltaX = v0 * t + 1/2 * a * t * t
        // where a is "unknown" gravity==0 so x and z is just constant velocity deltaXZ = vXZ * t
        float t = timeToTarget;
        // Solves y = v0y*t - g*t*t/2 for v0y. Example: y = 0, t = 1 and g = 9.81 give v0y = 4.905,
        // a throw that lands back at launch height after one second. t must be above zero, since
        // both speeds divide by it.
        float v0y = y / t + 0.5f * Physics.gravity.magnitude * t;
        float v0xz = xz / t;

        // create result vector for calculated starting speeds
        Vector3 result = toTargetXZ.normalized;        // get direction of xz but with magnitude 1
        // When the target is straight above or below, the xz direction normalizes to zero and the
        // result is purely vertical.
        result *= v0xz;                                // set magnitude of xz to v0xz (starting speed in xz plane)
        result.y = v0y;                                // set y to v0y (starting speed of y plane)

        return result;
    }

    /// <summary>
    /// Returns a <see cref="Vector3"/> containing the direction vector needed to reach the target position with the given velocity,
    /// taking the time of flight into account.
    /// </summary>
    /// <param name="startPoint">Start point.</param>
    /// <param name="targetPoint">Target point.</param>
    /// <param name="v">Target vector magnitude</param>
    /// <param name="preferredTrajectory">Preferred trajectory.</param>
    public static Vector3 CalculateAngle(Vector3 startPoint, Vector3 targetPoint, float v, PreferredTrajectory preferredTrajectory)
    {
        float v2 = v * v;
        float v4 = v2 * v2;
        float gravityAcceleration = Mathf.Abs(Physics.gravity.y);

        float y = targetPoint.y - startPoint.y;

        Vector3 xz = targetPoint - startPoint;
        xz.y = 0.0f;
        float xzMag = xz.magnitude;
        float xzMag2 = xzMag * xzMag;

        // This is the discriminant of tan(angle) = (v*v ± sqrt(v^4 - g(g*x*x + 2*y*v*v))) / (g*x).
        // It is negative when speed v cannot reach the target, and Mathf.Sqrt then gives NaN.
        float underTheSqrRoot = v4 - gravityAcceleration * (gravityAcceleration * xzMag2 + 2 * y * v2);
        float denominator = gravityAcceleration * xzMag;
        float tanCannon1 = (v2 + Mathf.Sqrt(underTheSqrRoot)) / denominator;
        float tanCannon2 = (v2 - Mathf.Sqrt(underTheSqrRoot)) / denominator;
        float cannonAngle1 = Mathf.Atan(tanCannon1);
        float cannonAngle2 = Mathf.Atan(tanCannon2);

        // A NaN angle falls back to 45 degrees, the angle of longest reach on level ground.
        if (float.IsNaN(cannonAngle1))
            cannonAngle1 = Mathf.Deg2Rad * 45f;

        if (float.IsNaN(cannonAngle2))
            cannonAngle2 = Mathf.Deg2Rad * 45f;

        float finalAngle;
        // HIGH takes the steeper of the two arcs; any other value takes the flatter one.
        if (preferredTrajectory == PreferredTrajectory.HIGH)
            finalAngle = Mathf.Max(cannonAngle1, cannonAngle2);
        else
            finalAngle = Mathf.Min(cannonAngle1, cannonAngle2);

        Vector3 xzDir = xz / xzMag;
        float t = Mathf.Tan(finalAngle);
        Vector3 velDir = xzDir;
        // Giving a unit horizontal vector a y of tan(angle) tilts it up by that angle; after
        // Normalize the result has length 1, not v.
        velDir.y = t;
        velDir.Normalize();
        
        return velDir;
    }
}
