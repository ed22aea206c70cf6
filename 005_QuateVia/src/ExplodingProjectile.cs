/*
 * A projectile that stops short of its target and, on landing, plays an explosion effect and then
 * removes itself.
 */
using UnityEngine;

public class ExplodingProjectile : BaseProjectile
{
    [SerializeField] float endPointOffset = 1f;
    [SerializeField] GameObject effectPrefab;

    public override void ShootProjectile(Vector3 startPos, Vector3 endPos, float flightDuration, AnimationCurve trajectory, float trajectoryHeightMul, bool adjustForElevation)
	{
        var launchDir = (endPos - startPos).normalized;
        // Pulls the end point back towards the start. A flight from (0,0,0) to (0,0,10) with
        // offset 1 ends at (0,0,9), and the elevation adjustment uses that shortened end.
        endPos -= launchDir * endPointOffset;

        base.ShootProjectile(startPos, endPos, flightDuration, trajectory, trajectoryHeightMul, adjustForElevation);
	}
    
	protected override void FlightFinished()
	{
        base.FlightFinished();

        HandleCollision();
	}

    void HandleCollision()
    {
        if (effectPrefab != null)
        {
            // The effect is made a child at the projectile's centre, so it is destroyed along with
            // the projectile.
            var explosionEffect = Instantiate(effectPrefab);
            explosionEffect.transform.parent = transform;
            explosionEffect.transform.localPosition = Vector3.zero;

            GetComponent<Renderer>().enabled = false;

            gameObject.SetActive(false);   // reset particle system
            gameObject.SetActive(true);

            explosionEffect.GetComponent<ParticleSystem>().Play();

            var main = explosionEffect.GetComponent<ParticleSystem>().main;
            // Keeps the projectile alive for the effect's constant start delay plus lifetime, for
            // example 0.2 + 1.5 = 1.7 seconds.
            Destroy(gameObject, main.startDelay.constant + main.startLifetime.constant);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
