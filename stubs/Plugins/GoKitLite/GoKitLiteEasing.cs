/*
 * Stand-in for the GoKitLite plug-in's easing functions (Prime31.GoKitLite.GoKitLiteEasing): the
 * usual Penner curves, each taking the elapsed time t and the duration d and returning the eased
 * progress, 0 at t = 0 and 1 at t = d (Back, Elastic and Bounce overshoot on the way).
 */
using System;

namespace Prime31.GoKitLite
{
	public static class GoKitLiteEasing
	{
		// the ease-out and ease-in-out forms mirror an ease-in curve given on 0..1
		private static float Out(Func<float, float> easeIn, float x)
		{
			return 1f - easeIn(1f - x);
		}

		private static float InOut(Func<float, float> easeIn, float x)
		{
			return x < 0.5f ? easeIn(2f * x) * 0.5f : 1f - easeIn(2f - 2f * x) * 0.5f;
		}

		public static class Linear
		{
			public static float EaseNone(float t, float d) { return t / d; }
		}

		public static class Quadratic
		{
			private static float In(float x) { return x * x; }
			public static float EaseIn(float t, float d) { return In(t / d); }
			public static float EaseOut(float t, float d) { return Out(In, t / d); }
			public static float EaseInOut(float t, float d) { return InOut(In, t / d); }
		}

		public static class Cubic
		{
			private static float In(float x) { return x * x * x; }
			public static float EaseIn(float t, float d) { return In(t / d); }
			public static float EaseOut(float t, float d) { return Out(In, t / d); }
			public static float EaseInOut(float t, float d) { return InOut(In, t / d); }
		}

		public static class Quartic
		{
			private static float In(float x) { return x * x * x * x; }
			public static float EaseIn(float t, float d) { return In(t / d); }
			public static float EaseInOut(float t, float d) { return InOut(In, t / d); }
		}

		public static class Quintic
		{
			private static float In(float x) { return x * x * x * x * x; }
			public static float EaseIn(float t, float d) { return In(t / d); }
			public static float EaseOut(float t, float d) { return Out(In, t / d); }
			public static float EaseInOut(float t, float d) { return InOut(In, t / d); }
		}

		public static class Sinusoidal
		{
			public static float EaseInOut(float t, float d) { return -0.5f * ((float)Math.Cos(Math.PI * t / d) - 1f); }
		}

		public static class Exponential
		{
			private static float In(float x) { return x <= 0f ? 0f : (float)Math.Pow(2, 10 * (x - 1f)); }
			public static float EaseIn(float t, float d) { return In(t / d); }
			public static float EaseOut(float t, float d) { return Out(In, t / d); }
		}

		public static class Circular
		{
			private static float In(float x) { return 1f - (float)Math.Sqrt(1f - x * x); }
			public static float EaseInOut(float t, float d) { return InOut(In, t / d); }
		}

		public static class Back
		{
			private const float S = 1.70158f;
			private static float In(float x) { return x * x * ((S + 1f) * x - S); }
			// the in-out form overshoots less: its constant is S * 1.525
			private static float InOutHalf(float x) { const float s = S * 1.525f; return x * x * ((s + 1f) * x - s); }
			public static float EaseIn(float t, float d) { return In(t / d); }
			public static float EaseOut(float t, float d) { return Out(In, t / d); }
			public static float EaseInOut(float t, float d) { return InOut(InOutHalf, t / d); }
		}

		public static class Elastic
		{
			// a decaying sine wave of the given period (as a fraction of the duration)
			private static float In(float x, float period)
			{
				if (x <= 0f || x >= 1f)
					return x <= 0f ? 0f : 1f;
				float s = period / 4f;
				return -(float)(Math.Pow(2, 10 * (x - 1f)) * Math.Sin((x - 1f - s) * (2 * Math.PI) / period));
			}
			public static float EaseOut(float t, float d) { return Out(x => In(x, 0.3f), t / d); }
			public static float EaseInOut(float t, float d) { return InOut(x => In(x, 0.45f), t / d); }
		}

		public static class Bounce
		{
			public static float EaseOut(float t, float d)
			{
				float x = t / d;
				if (x < 1f / 2.75f)
					return 7.5625f * x * x;
				if (x < 2f / 2.75f)
					return 7.5625f * (x -= 1.5f / 2.75f) * x + 0.75f;
				if (x < 2.5f / 2.75f)
					return 7.5625f * (x -= 2.25f / 2.75f) * x + 0.9375f;
				return 7.5625f * (x -= 2.625f / 2.75f) * x + 0.984375f;
			}
		}
	}
}
