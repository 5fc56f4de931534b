using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Easing curve of a node action: maps the action's progress (0..1) to a value between from and to.
	/// </summary>
	public abstract class Interpolator
	{
		public static readonly Interpolator Exp10In = new Exp10(true);
		public static readonly Interpolator Exp10Out = new Exp10(false);

		public float Eval(float from, float to, float t)
		{
			return from + (to - from) * Ease(Mathf.Clamp01(t));
		}

		protected abstract float Ease(float t);

		public class Linear : Interpolator
		{
			protected override float Ease(float t) => t;
		}

		/// <summary>Smooth start and end (Perlin's fade curve 6t^5 - 15t^4 + 10t^3).</summary>
		public class Fade : Interpolator
		{
			protected override float Ease(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
		}

		public class BounceIn : Interpolator
		{
			protected override float Ease(float t) => Tweener.EaseIn(Tweener.EasingFunction.Bounce, t);
		}

		public class BounceOut : Interpolator
		{
			protected override float Ease(float t) => Tweener.EaseOut(Tweener.EasingFunction.Bounce, t);
		}

		/// <summary>Overshoots the end by the given amount and comes back.</summary>
		public class BackOut : Interpolator
		{
			private readonly float overshoot;

			public BackOut(float overshoot)
			{
				this.overshoot = overshoot;
			}

			protected override float Ease(float t)
			{
				t -= 1f;
				return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
			}
		}

		/// <summary>Elastic start; period is the length of one oscillation in units of the action's duration.</summary>
		public class ElasticIn : Interpolator
		{
			private readonly float period;

			public ElasticIn(float period)
			{
				this.period = period > 0f ? period : 0.3f;
			}

			protected override float Ease(float t)
			{
				if (t <= 0f || t >= 1f)
				{
					return t;
				}

				t -= 1f;
				return -Mathf.Pow(2f, 10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period);
			}
		}

		/// <summary>Elastic end; period is the length of one oscillation in units of the action's duration.</summary>
		public class ElasticOut : Interpolator
		{
			private readonly float period;

			public ElasticOut(float period)
			{
				this.period = period > 0f ? period : 0.3f;
			}

			protected override float Ease(float t)
			{
				if (t <= 0f || t >= 1f)
				{
					return t;
				}

				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period) + 1f;
			}
		}

		private class Exp10 : Interpolator
		{
			private readonly bool easeIn;

			public Exp10(bool easeIn)
			{
				this.easeIn = easeIn;
			}

			protected override float Ease(float t)
			{
				return easeIn ? Tweener.EaseIn(Tweener.EasingFunction.Expo, t) : Tweener.EaseOut(Tweener.EasingFunction.Expo, t);
			}
		}
	}
}
