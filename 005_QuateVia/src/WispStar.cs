/*
 * Moves an object around its parent's origin on a random looping path while pulsing its size and
 * spinning. Start picks a random radius, per-axis speeds, phases, spin direction and starting
 * angle. Update advances all of them each frame.
 */
using System;
using UnityEngine;

public class WispStar : MonoBehaviour
{
	public float hoverMinDistance = 50 * 0.001f;
	public float hoverMaxDistance = 200 * 0.001f;
	public float hoverMaxSpeed = 5;
	public float rotationSpeed = 10;

	private float hoverDistance;
	private float hoverSpeedX, hoverSpeedY;
	private float hoverCounterX, hoverCounterY;
	private float scaleCounter;

	private Transform _transform;

	private void Start()
	{
		_transform = transform;
		hoverDistance = UnityEngine.Random.Range(hoverMinDistance, hoverMaxDistance);
		hoverSpeedX = UnityEngine.Random.Range(-hoverMaxSpeed, hoverMaxSpeed);
		hoverSpeedY = UnityEngine.Random.Range(-hoverMaxSpeed, hoverMaxSpeed);
		hoverCounterX = UnityEngine.Random.value;
		hoverCounterY = UnityEngine.Random.value;
		scaleCounter = UnityEngine.Random.value;
		if (UnityEngine.Random.value < 0.5f)
		{
			rotationSpeed = -rotationSpeed;
		}
		_transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.value*360);
	}

	private void Update()
	{
		// X follows a cosine and Y a sine, each with its own speed. Unequal speeds give a
		// wandering path that stays within hoverDistance on each axis.
		float x = hoverDistance * Mathf.Cos(hoverCounterX);
		float y = hoverDistance * Mathf.Sin(hoverCounterY);
		hoverCounterX += Time.deltaTime * hoverSpeedX;
		hoverCounterY += Time.deltaTime * hoverSpeedY;

		// Scale swings between 0.75 and 1.25 as the sine goes from -1 to 1.
		float scaleVal = 1 + 0.25f * Mathf.Sin(scaleCounter += Time.deltaTime * 7.5f);
		_transform.localPosition = new Vector3(x, y, 0);
		_transform.localScale = new Vector3(scaleVal, scaleVal, scaleVal);
		_transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
	}
}
