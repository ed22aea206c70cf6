/*
 * Blinks a set of objects. On enable, all of them are shown and the timer restarts. After that,
 * every interval seconds each object's active state flips. On disable they are hidden unless
 * Game.Exited is set.
 */
using UnityEngine;

namespace QuateVia.ui
{
	public class Blink : MonoBehaviour
	{
		private void OnEnable()
		{
			this.SetObjectsActive(true);
			this.timer = 0f;
		}

		private void OnDisable()
		{
			if (!Game.Exited)
			{
				this.SetObjectsActive(false);
			}
		}

		private void Update()
		{
			this.timer += Time.deltaTime;
			if (this.timer >= this.interval)
			{
				this.ToggleObjects();
				this.timer = 0f;
			}
		}

		private void SetObjectsActive(bool value)
		{
			foreach (GameObject blinkingObject in this.objects)
			{
				blinkingObject.SetActive(value);
			}
		}

		private void ToggleObjects()
		{
			foreach (GameObject blinkingObject in this.objects)
			{
				// Each object flips on its own activeSelf, so an object switched by other code
				// stays out of step with the rest.
				blinkingObject.SetActive(!blinkingObject.activeSelf);
			}
		}

		public float interval = 1f;

		public GameObject[] objects;

		private float timer;
	}
}
