/*
 * Stand-in for the GoKitLite tween plug-in (Prime31.GoKitLite): only the members the game calls.
 * One MonoBehaviour singleton keeps the running tweens and advances them in its Update, on scaled
 * or unscaled time, so positions, scales, rotations, colours and tweened properties really change
 * frame by frame. A tween waits out its delay, eases its progress, may chain a next tween, and
 * calls its completion handler when done. Ids identify tweens for stop, pause and isTweenActive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EaseFunction = System.Func<float, float, float>;

namespace Prime31.GoKitLite
{
	public class GoKitLite : MonoBehaviour
	{
		internal enum TweenType { Position, LocalPosition, Rotation, LocalRotation, Scale, AnchoredPosition, MaterialColor, GraphicColor, Action, Property }

		public class Tween
		{
			internal int id;
			internal Transform transform;
			internal TweenType tweenType;
			internal float duration;
			internal float delay;
			internal bool isRelative;
			internal bool isTimeScaleIndependent;
			internal bool isPaused;
			internal EaseFunction easeFunction;
			internal Action<Transform> onComplete;
			internal Tween nextTween;

			internal Vector3 targetVector;
			internal Color targetColor;
			internal string materialProperty;
			internal bool useSharedMaterial;
			internal Graphic graphic;
			internal Action<Transform, float> customAction;
			internal ITweenable propertyTween;

			private Vector3 _startVector, _diffVector;
			private Color _startColor, _diffColor;
			private Material _material;
			private float _elapsed;

			/// <summary>Reads the start value and works out the change; the delay counts as negative time.</summary>
			internal void prepareForUse()
			{
				if (easeFunction == null)
					easeFunction = defaultEaseFunction;
				_elapsed = -delay;

				switch (tweenType)
				{
					case TweenType.Position: _startVector = transform.position; break;
					case TweenType.LocalPosition: _startVector = transform.localPosition; break;
					case TweenType.Scale: _startVector = transform.localScale; break;
					case TweenType.AnchoredPosition: _startVector = ((RectTransform)transform).anchoredPosition3D; break;
					case TweenType.Rotation: _startVector = transform.eulerAngles; break;
					case TweenType.LocalRotation: _startVector = transform.localEulerAngles; break;
					case TweenType.MaterialColor:
						var renderer = transform.GetComponent<Renderer>();
						_material = useSharedMaterial ? renderer.sharedMaterial : renderer.material;
						_startColor = _material.GetColor(materialProperty);
						break;
					case TweenType.GraphicColor: _startColor = graphic.color; break;
					case TweenType.Property: propertyTween.prepareForUse(); break;
				}

				if (tweenType == TweenType.MaterialColor || tweenType == TweenType.GraphicColor)
					_diffColor = isRelative ? targetColor : targetColor - _startColor;
				else if (isRelative)
					_diffVector = targetVector;
				else if (tweenType == TweenType.Rotation || tweenType == TweenType.LocalRotation)
					// rotations take the shorter way round on each axis
					_diffVector = new Vector3(Mathf.DeltaAngle(_startVector.x, targetVector.x), Mathf.DeltaAngle(_startVector.y, targetVector.y), Mathf.DeltaAngle(_startVector.z, targetVector.z));
				else
					_diffVector = targetVector - _startVector;
			}

			/// <summary>Advances the tween by deltaTime and applies the eased value; true once it is complete.</summary>
			internal bool tick(float deltaTime)
			{
				_elapsed = Mathf.Min(_elapsed + deltaTime, duration);
				if (_elapsed < 0f)
					return false;

				float t = duration > 0f ? easeFunction(_elapsed, duration) : 1f;
				switch (tweenType)
				{
					case TweenType.Action: customAction(transform, t); break;
					case TweenType.Property: propertyTween.tick(t); break;
					case TweenType.MaterialColor: _material.SetColor(materialProperty, _startColor + _diffColor * t); break;
					case TweenType.GraphicColor: graphic.color = _startColor + _diffColor * t; break;
					default: setVector(_startVector + _diffVector * t); break;
				}
				return _elapsed >= duration;
			}

			private void setVector(Vector3 value)
			{
				switch (tweenType)
				{
					case TweenType.Position: transform.position = value; break;
					case TweenType.LocalPosition: transform.localPosition = value; break;
					case TweenType.Scale: transform.localScale = value; break;
					case TweenType.AnchoredPosition: ((RectTransform)transform).anchoredPosition3D = value; break;
					case TweenType.Rotation: transform.eulerAngles = value; break;
					case TweenType.LocalRotation: transform.localEulerAngles = value; break;
				}
			}

			/// <summary>chainable. Sets the ease function.</summary>
			public Tween setEaseFunction(EaseFunction easeFunction)
			{
				this.easeFunction = easeFunction;
				return this;
			}

			/// <summary>chainable. Sets the handler called with the tween's transform when it completes.</summary>
			public Tween setCompletionHandler(Action<Transform> onComplete)
			{
				this.onComplete = onComplete;
				return this;
			}

			/// <summary>chainable. Delays the start of the tween by the given seconds.</summary>
			public Tween setDelay(float delay)
			{
				_elapsed += this.delay - delay;
				this.delay = delay;
				return this;
			}

			/// <summary>chainable. Runs the tween on unscaled time, so it moves while Time.timeScale is 0.</summary>
			public Tween setTimeScaleIndependent()
			{
				isTimeScaleIndependent = true;
				return this;
			}

			public int getId()
			{
				return id;
			}

			/// <summary>Chains a tween of the same kind on the same transform to start when this one completes.</summary>
			public Tween next(float duration, Vector3 targetVector, float delay = 0f)
			{
				var tween = instance.createTween(transform, tweenType, duration);
				tween.targetVector = targetVector;
				tween.delay = delay;
				return nextTween = tween;
			}

			/// <summary>Chains a property tween, eased like this one, to start when this one completes.</summary>
			public Tween next(float duration, ITweenable propertyTween)
			{
				var tween = instance.createTween(transform, TweenType.Property, duration);
				tween.propertyTween = propertyTween;
				tween.easeFunction = easeFunction;
				return nextTween = tween;
			}
		}

		public static EaseFunction defaultEaseFunction = GoKitLiteEasing.Quartic.EaseIn;

		private readonly List<Tween> _activeTweens = new List<Tween>();
		private int _tweenIdCounter;

		private static GoKitLite _instance;

		/// <summary>The scene's GoKitLite, created on its own GameObject on first use.</summary>
		public static GoKitLite instance
		{
			get
			{
				if (!_instance)
				{
					_instance = FindObjectOfType<GoKitLite>();
					if (!_instance)
					{
						var obj = new GameObject("GoKitLite");
						_instance = obj.AddComponent<GoKitLite>();
						DontDestroyOnLoad(obj);
					}
				}
				return _instance;
			}
		}

		public static bool HasInstance
		{
			get { return _instance; }
		}

		private void OnApplicationQuit()
		{
			_instance = null;
			Destroy(gameObject);
		}

		private void OnDestroy()
		{
			if (_instance == this)
				_instance = null;
		}

		private void Update()
		{
			// over a copy: completion handlers may start or stop tweens
			foreach (var tween in _activeTweens.ToArray())
			{
				if (tween.isPaused || !_activeTweens.Contains(tween))
					continue;
				float deltaTime = tween.isTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;
				if (tween.transform == null || tween.tick(deltaTime))
				{
					_activeTweens.Remove(tween);
					if (tween.nextTween != null)
						start(tween.nextTween);
					if (tween.onComplete != null)
						tween.onComplete(tween.transform);
				}
			}
		}

		internal Tween createTween(Transform trans, TweenType tweenType, float duration)
		{
			return new Tween { id = ++_tweenIdCounter, transform = trans, tweenType = tweenType, duration = duration };
		}

		private Tween start(Tween tween)
		{
			tween.prepareForUse();
			_activeTweens.Add(tween);
			return tween;
		}

		private Tween vectorTween(Transform trans, TweenType tweenType, float duration, Vector3 target, bool isRelative)
		{
			var tween = createTween(trans, tweenType, duration);
			tween.targetVector = target;
			tween.isRelative = isRelative;
			return start(tween);
		}

		public Tween positionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
		{
			return vectorTween(trans, TweenType.Position, duration, targetPosition, isRelativeTween);
		}

		public Tween positionFrom(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
		{
			var current = trans.position;
			trans.position = targetPosition;
			return positionTo(trans, duration, current, isRelativeTween);
		}

		public Tween localPositionTo(Transform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
		{
			return vectorTween(trans, TweenType.LocalPosition, duration, targetPosition, isRelativeTween);
		}

		/// <summary>Tweens the anchoredPosition3D of a UI element.</summary>
		public Tween rectTransformPositionTo(RectTransform trans, float duration, Vector3 targetPosition, bool isRelativeTween = false)
		{
			return vectorTween(trans, TweenType.AnchoredPosition, duration, targetPosition, isRelativeTween);
		}

		public Tween scaleTo(Transform trans, float duration, Vector3 targetScale, bool isRelativeTween = false)
		{
			return vectorTween(trans, TweenType.Scale, duration, targetScale, isRelativeTween);
		}

		public Tween scaleFrom(Transform trans, float duration, Vector3 targetScale, bool isRelativeTween = false)
		{
			var current = trans.localScale;
			trans.localScale = targetScale;
			return scaleTo(trans, duration, current, isRelativeTween);
		}

		public Tween rotationTo(Transform trans, float duration, Vector3 targetEulers, bool isRelativeTween = false)
		{
			return vectorTween(trans, TweenType.Rotation, duration, targetEulers, isRelativeTween);
		}

		/// <summary>Tweens the local euler angles; with localSpace the angles are added to the current ones (a 360 turns a full circle).</summary>
		public Tween localRotationTo(Transform trans, float duration, Vector3 targetEulers, bool localSpace = false)
		{
			return vectorTween(trans, TweenType.LocalRotation, duration, targetEulers, localSpace);
		}

		/// <summary>Tweens a colour of the renderer's material (its own copy, or the shared one if asked).</summary>
		public Tween colorTo(Transform trans, float duration, Color targetColor, string materialProperty = "_Color", bool isRelativeTween = false, bool useSharedMaterial = false)
		{
			var tween = createTween(trans, TweenType.MaterialColor, duration);
			tween.targetColor = targetColor;
			tween.materialProperty = materialProperty;
			tween.isRelative = isRelativeTween;
			tween.useSharedMaterial = useSharedMaterial;
			return start(tween);
		}

		/// <summary>Tweens the colour of a UI Graphic (Image, Text ...).</summary>
		public Tween GraphicColorTo(Graphic graphic, float duration, Color targetColor, bool isRelativeTween = false)
		{
			var tween = createTween(graphic.transform, TweenType.GraphicColor, duration);
			tween.graphic = graphic;
			tween.targetColor = targetColor;
			tween.isRelative = isRelativeTween;
			return start(tween);
		}

		public Tween GraphicColorFrom(Graphic graphic, float duration, Color targetColor, bool isRelativeTween = false)
		{
			var current = graphic.color;
			graphic.color = targetColor;
			return GraphicColorTo(graphic, duration, current, isRelativeTween);
		}

		/// <summary>Calls the action every frame with the transform and the eased progress from 0 to 1.</summary>
		public Tween customAction(Transform trans, float duration, Action<Transform, float> action, float delay = 0f, EaseFunction easeFunction = null)
		{
			var tween = createTween(trans, TweenType.Action, duration);
			tween.customAction = action;
			tween.delay = delay;
			tween.easeFunction = easeFunction;
			return start(tween);
		}

		public Tween propertyTween(ITweenable property, float duration)
		{
			return propertyTween(transform, property, duration);
		}

		/// <summary>A property tween tied to trans: it ends early when trans is destroyed.</summary>
		public Tween propertyTween(Transform trans, ITweenable property, float duration = 0.5f)
		{
			var tween = createTween(trans, TweenType.Property, duration);
			tween.propertyTween = property;
			return start(tween);
		}

		/// <summary>Stops the tween, first bringing it to its end value if asked; false when no such tween runs.</summary>
		public bool stopTween(int id, bool bringToCompletion = false)
		{
			int i = _activeTweens.FindIndex(t => t.id == id);
			if (i < 0)
				return false;
			var tween = _activeTweens[i];
			_activeTweens.RemoveAt(i);
			if (bringToCompletion && tween.transform != null)
				tween.tick(float.MaxValue);
			return true;
		}

		public void stopAllTweens(bool bringToCompletion = false)
		{
			var tweens = _activeTweens.ToArray();
			_activeTweens.Clear();
			if (bringToCompletion)
				foreach (var tween in tweens)
					if (tween.transform != null)
						tween.tick(float.MaxValue);
		}

		public bool isTweenActive(int id)
		{
			return _activeTweens.Exists(t => t.id == id);
		}

		/// <summary>Pauses or resumes the tween; false when no such tween runs.</summary>
		public bool setTweenPauseState(int id, bool paused)
		{
			var tween = _activeTweens.Find(t => t.id == id);
			if (tween == null)
				return false;
			tween.isPaused = paused;
			return true;
		}
	}
}
