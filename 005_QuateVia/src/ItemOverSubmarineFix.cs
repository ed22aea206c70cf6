/*
 * Pushes an object away from any 2D trigger it overlaps and lets it drift back to its starting
 * position once nothing overlaps. FixedUpdate clears the flag and OnTriggerStay2D sets it again
 * during the same physics step, so the flag stays true only while the overlap lasts.
 */
using UnityEngine;

/// <summary>
/// Fix for the worm's observer object being under items.
/// </summary>
public class ItemOverSubmarineFix : MonoBehaviour
{
	bool colliding = false; // Is the item colliding something (or the observer?)
	Vector3 originalPosition; // Original position
	Vector3 collisionPosition; // Where the colliding object is located.

	Vector3 velocity = Vector3.zero;

	void Start()
	{
		// The home position is taken once, at Start; later drift always returns here.
		originalPosition = transform.position;
	}

	void OnTriggerStay2D(Collider2D col)
	{
		colliding = true;
		collisionPosition = col.transform.position;
	}

	public void FixedUpdate()
	{
		colliding = false;
	}

	public void Update()
	{
		// Smoothed position movement if collision, return to the original position if not colliding.
		Vector3 targetPosition = originalPosition;
		if(colliding)
			targetPosition = transform.position - (collisionPosition-transform.position);

		// A smoothTime of 10 seconds makes both the push and the return a slow drift.
		transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, 10f);
	}
}
