/*
 * Click handler whose OnClick always throws a NotImplementedException.
 */
using System;
using UnityEngine;

public class StoryBook : MonoBehaviour
{
	void OnClick()
	{
		throw new NotImplementedException("Story book not implemented");
	}
}
