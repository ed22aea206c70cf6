/*
 * Stand-in for the GoKitLite plug-in's property tweens (Prime31.GoKitLite): ITweenable and the
 * float, Vector2, Vector3 and Color tweens of a named property or field, found by reflection on
 * the target object (or, when the target is a System.Type, a static one of that type).
 * prepareForUse reads the start value and the change; tick sets start + change * eased time.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Prime31.GoKitLite
{
	public interface ITweenable
	{
		void prepareForUse();
		void tick(float easedTime);
	}

	/// <summary>The getter and setter of a named property or field, shared by the property tweens.</summary>
	public abstract class MemberTweenProperty<T> : ITweenable
	{
		private readonly Func<T> _getter;
		private readonly Action<T> _setter;
		private readonly T _targetValue;
		private readonly bool _isRelative;
		private T _startValue;
		private T _diffValue;
		private readonly Func<T, T, T> _subtract;
		private readonly Func<T, T, float, T> _interpolate;

		protected MemberTweenProperty(object target, string propertyName, T endValue, bool isRelative, Func<T, T, T> subtract, Func<T, T, float, T> interpolate)
		{
			_subtract = subtract;
			_interpolate = interpolate;
			_targetValue = endValue;
			_isRelative = isRelative;

			var type = target as Type ?? target.GetType();
			var instance = target is Type ? null : target;
			var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | (instance == null ? BindingFlags.Static : BindingFlags.Instance);
			PropertyInfo property = null;
			FieldInfo field = null;
			// the most derived declaration wins, so a member hidden with 'new' is not ambiguous
			for (var t = type; t != null && property == null && field == null; t = t.BaseType)
			{
				property = t.GetProperty(propertyName, flags);
				field = property == null ? t.GetField(propertyName, flags) : null;
			}
			if (property != null)
			{
				_getter = () => (T)property.GetValue(instance);
				_setter = value => property.SetValue(instance, value);
			}
			else if (field != null)
			{
				_getter = () => (T)field.GetValue(instance);
				_setter = value => field.SetValue(instance, value);
			}
			else
			{
				Debug.LogError("either the property (" + propertyName + ") setter or getter could not be found on the object " + target);
			}
		}

		public void prepareForUse()
		{
			if (_getter == null)
				return;
			_startValue = _getter();
			_diffValue = _isRelative ? _targetValue : _subtract(_targetValue, _startValue);
		}

		public void tick(float easedTime)
		{
			if (_setter != null)
				_setter(_interpolate(_startValue, _diffValue, easedTime));
		}
	}

	public class FloatTweenProperty : MemberTweenProperty<float>
	{
		public FloatTweenProperty(object target, string propertyName, float endValue, bool isRelative = false)
			: base(target, propertyName, endValue, isRelative, (a, b) => a - b, (start, diff, t) => start + diff * t) { }
	}

	public class Vector2TweenProperty : MemberTweenProperty<Vector2>
	{
		public Vector2TweenProperty(object target, string propertyName, Vector2 endValue, bool isRelative = false)
			: base(target, propertyName, endValue, isRelative, (a, b) => a - b, (start, diff, t) => start + diff * t) { }
	}

	public class Vector3TweenProperty : MemberTweenProperty<Vector3>
	{
		public Vector3TweenProperty(object target, string propertyName, Vector3 endValue, bool isRelative = false)
			: base(target, propertyName, endValue, isRelative, (a, b) => a - b, (start, diff, t) => start + diff * t) { }
	}

	public class ColorTweenProperty : MemberTweenProperty<Color>
	{
		public ColorTweenProperty(object target, string propertyName, Color endValue, bool isRelative = false)
			: base(target, propertyName, endValue, isRelative, (a, b) => a - b, (start, diff, t) => start + diff * t) { }
	}
}
