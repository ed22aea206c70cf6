/*
 * After an optional delay, clicks a random clickable every 0 to 0.5 seconds while enabled. One
 * time in ten it clicks again on the next frame.
 */
using System.Collections;
using UnityEngine;

using QuateVia;

public class ClickingRobot : Robot
{
	public float delay = 0f;

	public void OnEnable()
	{
		StartCoroutine(RunRobot());
	}

	public IEnumerator RunRobot()
	{
		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		while(enabled)
		{
			ClickRandomClickable();

			if(Random.Range(0f, 1f) < 0.1f)
			{
				yield return null;
				ClickRandomClickable();
			}

			yield return new WaitForSeconds( Random.Range(0f, 0.5f) );
		}
	}
}
