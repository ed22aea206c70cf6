/*
 * A set of interchangeable sounds, an asset set in the inspector (or made at run time with
 * ScriptableObject.CreateInstance); one of them is played at random.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundSet : ScriptableObject
{
	public AudioClip[] sounds;

	/// <summary>
	/// One of the sounds, each as likely; null when the set is empty.
	/// </summary>
	public AudioClip GetRandomClip()
	{
		if (sounds == null || sounds.Length == 0)
		{
			return null;
		}
		return sounds[UnityEngine.Random.Range(0, sounds.Length)];
	}
}
