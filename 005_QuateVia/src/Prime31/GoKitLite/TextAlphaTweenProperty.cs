/*
 * Tweens the alpha of a GameObject's text for GoKitLite, using getter and setter delegates taken
 * from the target at construction. prepareForUse must run before tick: it reads the start alpha
 * and works out the change that tick scales by the eased time.
 */
using UnityEngine;

namespace Prime31.GoKitLite
{
	/// <summary>
	/// TextAlpha go tween property
	/// </summary>
	public class TextAlphaTweenProperty : ITweenable
	{
		private System.Action<float> _setter;
		private System.Func<float> _getter;
		private bool _isRelative;
		private float _targetValue;

		private float _startValue;
		private float _diffValue;

		public TextAlphaTweenProperty(GameObject target, float endValue, bool isRelative = false)
		{
			_setter = target.GetTextAlphaSetter();
			_getter = target.GetTextAlphaGetter();
			_targetValue = endValue;
			_isRelative = isRelative;
		}
	
		
		public void prepareForUse()
		{
			_startValue = _getter();

			if (_isRelative) {
				_diffValue = _targetValue;
			} else {
				_diffValue = _targetValue - _startValue;
			}
		}


		public void tick(float easedTime)
		{
			_setter(_startValue + _diffValue * easedTime);
		}
	}
}
