/*
 * Stand-in for the Camera Path Animator plug-in (global CameraPath, CameraPathAnimator): the path
 * and its animator hold their settings and playing state; nothing moves along the path.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraPath : MonoBehaviour
{
	public bool loop;

	/// <summary>The events placed along the path (the game only clears them).</summary>
	public List<object> eventList = new List<object>();
}

public class CameraPathAnimator : MonoBehaviour
{
	public enum animationModes { once, loop, reverse, reverseLoop, pingPong }

	public animationModes animationMode = animationModes.once;

	public bool isPlaying { get; private set; }

	public void Play()
	{
		isPlaying = true;
	}

	public void Pause()
	{
		isPlaying = false;
	}

	public void Stop()
	{
		isPlaying = false;
	}
}
