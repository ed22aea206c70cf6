/*
 * Shakes the camera by offsetting its local position and roll around the values recorded when
 * Shake starts. Update advances the phases and counts the timer down, and OnPreCull applies the
 * offset just before the camera renders. A new Shake is refused while one is still running.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraShake : MonoBehaviour
{
	public bool shakeX = true;

	public bool shakeY = true;

	public float displacement = 0.2f;

	public float shakeSpeed = 25f;

	public bool rotateCamera = true;

	private float shakeTimer;

	private Camera shakeCam;

	private float angleX;

	private float angleY;

	private float rotation;

	private Vector3 originalPos;

	private Vector3 originalRotation;

	public float ShakeTimer
	{
		get
		{
			return shakeTimer;
		}
		set
		{
			shakeTimer = value;
		}
	}

	private void Start()
	{
		shakeCam = GetComponent<Camera>();
		if (!shakeCam)
		{
			UnityEngine.Debug.LogError("No camera found on this game object: " + base.gameObject.name);
			base.enabled = false;
		}
		else
		{
			ResetCamera();
		}
	}

	private void ResetCamera()
	{
		originalPos = base.transform.localPosition;
		originalRotation = base.transform.localEulerAngles;
	}

	public void Shake(float duration, bool additive = true)
	{
		// The timer is still above zero here, so the request is dropped rather than extended.
		if (ShakeTimer > 0f)
		{
			UnityEngine.Debug.Log("Already shaking!");
			return;
		}
		// The pose is recaptured so offsets are measured from wherever the camera now sits.
		ResetCamera();
		if (additive)
		{
			ShakeTimer += duration;
		}
		else
		{
			ShakeTimer = duration;
		}
		// Random phases in 0..2π make each shake start at a different point on its sine and
		// cosine.
		angleX = UnityEngine.Random.value * 2f * (float)Math.PI;
		angleY = UnityEngine.Random.value * 2f * (float)Math.PI;
		rotation = 0f;
	}

	private void Update()
	{
		if (ShakeTimer > 0f)
		{
			angleX += Time.deltaTime * shakeSpeed;
			angleY += Time.deltaTime * shakeSpeed;
			rotation += Time.deltaTime * shakeSpeed * 0.5f;
			ShakeTimer -= Time.deltaTime;
			if (ShakeTimer <= 0f)
			{
				ShakeTimer = 0f;
				if (rotateCamera)
				{
					base.transform.localEulerAngles = originalRotation;
				}
				base.transform.localPosition = originalPos;
			}
		}
	}

	private void OnPreCull()
	{
		if (!(ShakeTimer <= 0f))
		{
			// Amplitude follows the remaining time capped at 2. With displacement 0.2 it peaks at
			// 0.4 and shrinks to zero during the last two seconds.
			float amplitude = Mathf.Min(ShakeTimer, 2f);
			float offsetX = Mathf.Sin(angleX) * displacement * amplitude;
			float offsetY = Mathf.Cos(angleY) * displacement * amplitude;
			if (!shakeX)
			{
				offsetX = 0f;
			}
			if (!shakeY)
			{
				offsetY = 0f;
			}
			float rollFactor = 0.5729578f;
			if (rotateCamera)
			{
				base.transform.localEulerAngles = originalRotation + new Vector3(0f, 0f, Mathf.Sin(rotation) * rollFactor * amplitude);
			}
			base.transform.localPosition = originalPos + new Vector3(offsetX, offsetY, 0f);
		}
	}
}
