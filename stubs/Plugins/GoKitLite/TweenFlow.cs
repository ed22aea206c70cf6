/*
 * Stand-in for the GoKitLite plug-in's TweenFlow (Prime31.GoKitLite): a timeline of tweens. Each
 * added factory is called at its start time (seconds after start, on scaled time); the flow ends
 * when every tween it started has finished, and then calls its completion handler. start() is a
 * coroutine for the caller's StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31.GoKitLite
{
	public class TweenFlow
	{
		private readonly List<KeyValuePair<float, Func<GoKitLite.Tween>>> _items = new List<KeyValuePair<float, Func<GoKitLite.Tween>>>();
		private Action _onComplete;

		public TweenFlow add(float startTime, Func<GoKitLite.Tween> tweenFactory)
		{
			_items.Add(new KeyValuePair<float, Func<GoKitLite.Tween>>(startTime, tweenFactory));
			return this;
		}

		public TweenFlow setCompletionHandler(Action onComplete)
		{
			_onComplete = onComplete;
			return this;
		}

		public IEnumerator start()
		{
			var items = _items.OrderBy(item => item.Key).ToList();
			var ids = new List<int>();
			float elapsed = 0f;
			foreach (var item in items)
			{
				while (elapsed < item.Key)
				{
					yield return null;
					elapsed += Time.deltaTime;
				}
				ids.Add(item.Value().getId());
			}
			while (ids.Exists(id => GoKitLite.instance.isTweenActive(id)))
				yield return null;
			if (_onComplete != null)
				_onComplete();
		}
	}
}
