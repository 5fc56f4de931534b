/*
 * Provides easing curves for animation. A static registry maps integer ids to IEasingFunction
 * implementations, and each public helper looks a curve up by id, or by the EasingFunction enum
 * cast to int, before evaluating it. The static constructor fills the registry with twelve
 * built-in curves; callers may add or remove entries later, and an unknown id throws at lookup.
 * The built-in curves take elapsed time t, start b, change c and duration d, starting at or near b
 * at t = 0 and ending at b + c at t = d. The combination helpers run a curve over each half of the
 * duration, and Ease blends a curve with linear progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace TaldaRio
{
	public static class Tweener
	{
		/// <summary>
		/// Each built-in curve is keyed by its enum value cast to int, so the enum overloads and
		/// the int overloads reach the same entries.
		/// </summary>
		static Tweener()
		{
			easingFuctions = new Dictionary<int, IEasingFunction>();
			easingFuctions.Add((int)EasingFunction.Step, new StepEasingFunction());
			easingFuctions.Add((int)EasingFunction.Linear, new LinearEasingFunction());
			easingFuctions.Add((int)EasingFunction.Sine, new SineEasingFunction());
			easingFuctions.Add((int)EasingFunction.Expo, new ExpoEasingFunction());
			easingFuctions.Add((int)EasingFunction.Circ, new CircEasingFunction());
			easingFuctions.Add((int)EasingFunction.Quad, new QuadEasingFunction());
			easingFuctions.Add((int)EasingFunction.Cubic, new CubicEasingFunction());
			easingFuctions.Add((int)EasingFunction.Quart, new QuartEasingFunction());
			easingFuctions.Add((int)EasingFunction.Quint, new QuintEasingFunction());
			easingFuctions.Add((int)EasingFunction.Elastic, new ElasticEasingFunction());
			easingFuctions.Add((int)EasingFunction.Bounce, new BounceEasingFunction());
			easingFuctions.Add((int)EasingFunction.Back, new BackEasingFunction());
		}
		
		/// <summary>
		/// Shared by every helper in the class; lookups by any id not present here throw.
		/// </summary>
		private static Dictionary<int, IEasingFunction> easingFuctions;
		
		public enum EasingFunction
		{
			Step,
			Linear,
			Sine,
			Expo,
			Circ,
			Quad,
			Cubic,
			Quart,
			Quint,
			Elastic,
			Bounce,
			Back
		}
		
		/// <summary>
		/// Interface defining an easing function that can be registered with the tweener.
		/// </summary>
		public interface IEasingFunction
		{
			/// <summary>
			/// Both methods follow the same contract: b is the value at t = 0, c is the total
			/// change, and d is the time at which the value reaches b + c.
			/// </summary>
			float EaseIn(float t, float b, float c, float d, params float[] data);
			float EaseOut(float t, float b, float c, float d, params float[] data);
		}

		/// <summary>
		/// Register a new easing function with the tweener.
		/// </summary>
		/// <param name="funcId">A unique id for this function.</param>
		/// <param name="func">A class defining the easing function.</param>
		/// <returns>True if the function was successfully registered, otherwise false (an existing function with the same id is kept).</returns>
		public static bool RegisterEasingFunction(int funcId, IEasingFunction func)
		{
			// A duplicate id leaves the existing curve in place and returns false, so replacing a
			// curve means unregistering it first.
			if(!easingFuctions.ContainsKey(funcId))
			{
				easingFuctions.Add(funcId, func);
				return true;
			}
			return false;
		}
		
		public static bool UnregisterEasingFunction(int funcId)
		{
			// Built-in ids can be removed too, after which the enum overloads for that curve
			// throw.
			return easingFuctions.Remove(funcId);
		}
		
		public static IEasingFunction GetEasingFunction(int func)
		{
			IEasingFunction easingFunc;
			if(easingFuctions.TryGetValue(func, out easingFunc))
				return easingFunc;
			// An unknown id throws rather than falling back to a default curve.
			throw new NotImplementedException();
		}
		
		public static float Ease(int func, float alpha, float accel, params float[] data)
		{
			// Works on normalized progress: the curve is evaluated with b = 0, c = 1 and d = 1. A
			// positive accel picks EaseIn and a negative one picks EaseOut. The absolute value of
			// accel then weights the curve against linear progress; for Quad with alpha 0.5 and
			// accel 0.5, EaseIn gives 0.25 and the result is Lerp(0.5, 0.25, 0.5) = 0.375.
			alpha = Mathf.Clamp01(alpha);
			IEasingFunction easefunc = GetEasingFunction(func);
			accel = Mathf.Clamp(accel, -1f, 1f);
			float ease_alpha = accel > 0 ? easefunc.EaseIn(alpha, 0, 1, 1) : accel < 0 ? easefunc.EaseOut(alpha, 0, 1, 1) : alpha;
			return Mathf.Lerp(alpha, ease_alpha, Mathf.Abs(accel));
		}
		
		public static float Ease(EasingFunction func, float alpha, float accel, params float[] data)
		{
			return Ease((int)func, alpha, accel, data);
		}
		
		public static float Lerp(float start, float end, float t)
		{
			// A NaN or infinite result, for example from a NaN t, is replaced by end, so callers
			// get a finite value as long as end is finite.
			float ret = start + (end-start) * t;
			if(float.IsNaN(ret) || float.IsInfinity(ret))
				return end;
			return ret;
		}
		
		#region linear
		
		public class LinearEasingFunction : IEasingFunction
		{
			public float EaseIn(float t, float b, float c, float d, params float[] data)
			{
				return c * t / d + b;
			}
			
			public float EaseOut(float t, float b, float c, float d, params float[] data)
			{
				return c * t / d + b;
			}
		}
		
		#endregion

		#region step

		public class StepEasingFunction : IEasingFunction
		{
			private float StepFunction(float alpha, params float[] data)
			{
				// Holds b up to and including the halfway point, then jumps to b + c; for example,
				// t/d = 0.5 gives b and 0.51 gives b + c.
				return (alpha <= 0.5 ? 0 : 1);
			}

			public float EaseIn(float t, float b, float c, float d, params float[] data)
			{
				return b + c * StepFunction(t / d);
			}
			
			public float EaseOut(float t, float b, float c, float d, params float[] data)
			{
				return b + c * StepFunction(t / d);
			}
		}
		
		#endregion
		
		#region sine
		
		public class SineEasingFunction : IEasingFunction
		{
			public float EaseIn(float t, float b, float c, float d, params float[] data)
			{
				// At t = d the cosine term is zero, giving -0 + c + b = b + c.
				return (float)((-c) * Math.Cos(t/d * (Math.PI/2)) + c + b);
			}
			
			public float EaseOut(float t, float b, float c, float d, params float[] data)
			{
				return (float)(c * Math.Sin(t/d * (Math.PI/2)) + b);
			}
		}
		
		#endregion
		
		#region expo
		
		public class ExpoEasingFunction : IEasingFunction
		{
			protected virtual float GetBase(params float[] data)
			{
				// Exactly one extra value overrides the base; any other count uses 2.
				if(data != null && data.Length == 1)
					return data[0];
				
				return 2;
			}
			
			public float EaseIn(float t, float b, float c, float d, params float[] data)
			{
				// The t == 0 guard pins the start to b, because the formula alone gives b +
				// c·2^-10 there, about c/1024. EaseOut's t == d guard does the same for the end.
				return (t==0) ? b : (float)(c * Math.Pow(GetBase(data), 10 * (t/d - 1)) + b);
			}
			
			public float EaseOut(float t, float b, float c, float d, params float[] data)
			{
				return (t==d) ? b+c : (float)(c * (-Math.Pow(GetBase(data), -10 * t/d) + 1) + b);
			}
		}
		
		#endregion
		
		#region circ
		
		public class CircEasingFunction : IEasingFunction
		{
			public float EaseIn(float t, float b, float c, float d, params float[] data)
			{
				// The division is assigned back to t, so the multiplication uses t/d. If |t/d|
				// exceeds 1, the square root argument is negative and the result is NaN.
				return (float)(-c * (Math.Sqrt(1 - (t/=d) * t) - 1) + b);
			}
			
			public float EaseOut(float t, float b, float c, float d, params float[] data)
			{
				return (float)(c * Math.Sqrt(1 - (t=t/d-1)*t) + b);
			}
		}
		
		#endregion
		
		#region quad
		
		public class QuadEasingFunction : IEasingFunction
		{
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				return c*(t/=d)*t + b;
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
				// With u = t/d the curve is -c·u·(u - 2) + b; for example, u = 0.5 gives 0.75c +
				// b.
				return -c *(t/=d)*(t-2) + b;
			}
		}
		
		#endregion
		
		#region cubic
		
		public class CubicEasingFunction : IEasingFunction
		{	
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				return c*(t/=d)*t*t + b;
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
				// Shifts progress to u = t/d - 1, which runs from -1 to 0, so the cubic rises from
				// b to b + c with its slope flattening at the end.
				return c*((t=t/d-1)*t*t + 1) + b;
			}
		}
		
		#endregion
		
		#region quart
		
		public class QuartEasingFunction : IEasingFunction
		{
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				return c*(t/=d)*t*t*t + b;
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
				return -c * ((t=t/d-1)*t*t*t - 1) + b;
			}
		}
		
		#endregion	
		
		#region quint
		
		public class QuintEasingFunction : IEasingFunction
		{
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				return c*(t/=d)*t*t*t*t + b;
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
				return c*((t=t/d-1)*t*t*t*t + 1) + b;
			}
		}
		
		#endregion
		
		#region elastic
		
		public class ElasticEasingFunction : IEasingFunction
		{
			protected virtual float GetBase(params float[] data)
			{
				if(data != null && data.Length == 1)
					return data[0];
				
				return 2;
			}
			
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				// Returns exactly b + c at the end. The period p is 0.3·d and the phase a is a
				// quarter period.
				if ((t/=d)==1) return b+c;  

				double p=d*.3;
				double a=p/4.0;
				// t is shifted to t/d - 1 so the exponential grows toward the end; the sine keeps
				// oscillating around b with an amplitude that rises to c.
				return (float)(-(c* (Math.Pow(GetBase(data), 10*(t-=1))) * Math.Sin( (t*d-a)*(2*Math.PI)/p )) + b);
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
				if ((t/=d)==1) return b+c;  

				double p=d*.3;
				double a=p/4.0;
				// At t = 0 the sine argument is -a·2π/p = -π/2, so the sine is -1 and the result
				// is -c + c + b = b. Later the oscillation decays around b + c.
				return (float)(c*Math.Pow(GetBase(data), -10*t) * Math.Sin( (t*d-a)*(2*Math.PI)/p ) + c + b);
			}
		}
		
		#endregion
		
		#region bounce
		
		public class BounceEasingFunction : IEasingFunction
		{
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				// Mirrors EaseOut in both time and value, so the bounces happen near the start and
				// the curve settles at b + c.
				return c - EaseOut(d - t, 0, c, d, data) + b;
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
		        // Each of the four parabolas uses 7.5625 = 2.75², so the first one reaches 1
		        // exactly at u = 1/2.75. The later ones return to 1 at their boundaries; for
		        // example, the second gives 7.5625·(0.5/2.75)² + 0.75 = 1 at u = 2/2.75. Their
		        // lowest values are 0.75, 0.9375 and 0.984375, so the rebounds shrink.
		        if ((t/=d) < (1/2.75))
					return (float)(c*(7.5625*t*t) + b);
				else if (t < (2/2.75))
					return (float)(c*(7.5625*(t-=(1.5f/2.75f))*t + .75) + b);
				else if (t < (2.5/2.75))
					return (float)(c*(7.5625*(t-=(2.25f/2.75f))*t + .9375) + b);	
				else
					return (float)(c*(7.5625*(t-=(2.625f/2.75f))*t + .984375) + b);	
			}
		}
		
		#endregion
		
		#region back
		
		public class BackEasingFunction : IEasingFunction
		{
			public float EaseIn (float t, float b, float c, float d, params float[] data)
			{
				// The factor 2.70158·u - 1.70158 is negative while u is below about 0.63, so the
				// value first dips below b. At u = 1 the factor is 1 and the value is b + c.
				return (float)(c*(t/=d)*t*((2.70158)*t - 1.70158) + b);
			}
			
			public float EaseOut (float t, float b, float c, float d, params float[] data)
			{
				return (float)(c*((t=t/d-1)*t*(2.70158*t + 1.70158) + 1) + b);
			}
		}
		
		#endregion
		
		#region combinations
		
		public static float EaseIn(int func, float t, float b, float c, float d, params float[] data)
		{
			return GetEasingFunction(func).EaseIn(t, b, c, d);
		}
		
		public static float EaseIn(EasingFunction func, float t, float b, float c, float d, params float[] data)
		{
			return EaseIn((int)func, t, b, c, d, data);
		}
		
		public static float EaseIn(int func, float t, params float[] data)
		{
			// The short overloads evaluate on normalized progress: b = 0, c = 1 and d = 1.
			return EaseIn(func, t, 0, 1, 1, data);
		}
		
		public static float EaseIn(EasingFunction func, float t, params float[] data)
		{
			return EaseIn(func, t, 0, 1, 1, data);
		}
		
		public static float EaseOut(int func, float t, float b, float c, float d, params float[] data)
		{
			return GetEasingFunction(func).EaseOut(t, b, c, d);
		}
		
		public static float EaseOut(EasingFunction func, float t, float b, float c, float d, params float[] data)
		{
			return EaseOut((int)func, t, b, c, d, data);
		}
		
		public static float EaseOut(int func, float t, params float[] data)
		{
			return EaseOut(func, t, 0, 1, 1, data);
		}
		
		public static float EaseOut(EasingFunction func, float t, params float[] data)
		{
			return EaseOut(func, t, 0, 1, 1, data);
		}
		
		public static float EaseInOut(int func, float t, float b, float c, float d, params float[] data)
		{
			IEasingFunction easefunc = GetEasingFunction(func);
			// Runs the whole EaseIn curve in the first half at half the change, then the EaseOut
			// curve in the second half offset by c/2. For Quad with b = 0, c = 1 and d = 1: t =
			// 0.25 gives 0.125, and t = 0.75 gives 0.75·0.5 + 0.5 = 0.875. t = d/2 itself falls
			// into the second branch and gives exactly b + c/2.
			if (t < d/2) {
				return easefunc.EaseIn(t*2, 0, c, d, data) * 0.5f + b;
			} else {
				return easefunc.EaseOut(t*2-d, 0, c, d, data) * 0.5f + c*0.5f + b;
			}
		}
		
		public static float EaseInOut(EasingFunction func, float t, float b, float c, float d, params float[] data)
		{
			return EaseInOut((int)func, t, b, c, d, data);
		}
		
		public static float EaseInOut(int func, float t, params float[] data)
		{
			return EaseInOut(func, t, 0, 1, 1, data);
		}
		
		public static float EaseInOut(EasingFunction func, float t, params float[] data)
		{
			return EaseInOut(func, t, 0, 1, 1, data);
		}
		
		public static float EaseOutIn(int func, float t, float b, float c, float d, params float[] data)
		{
			IEasingFunction easefunc = GetEasingFunction(func);
			// Reverses the in-out order: EaseOut covers the first half from b to b + c/2, then
			// EaseIn covers the second half from b + c/2 to b + c. For Quad with t = 0.25 on
			// normalized input, the result is 0.375.
			if (t < d/2) {
				return easefunc.EaseOut(t*2, b, c/2, d, data);
			}
			return easefunc.EaseIn(t*2-d, b+c/2, c/2, d, data);
		}
		
		public static float EaseOutIn(EasingFunction func, float t, float b, float c, float d, params float[] data)
		{
			return EaseOutIn((int)func, t, b, c, d, data);
		}
		
		public static float EaseOutIn(int func, float t, params float[] data)
		{
			return EaseOutIn(func, t, 0, 1, 1, data);
		}
		
		public static float EaseOutIn(EasingFunction func, float t, params float[] data)
		{
			return EaseOutIn(func, t, 0, 1, 1, data);
		}
		
		#endregion
	}
}
