using System;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// An action run by a Node over frames (Node.RunAction): it changes its GameObject from Run() until
	/// Percent reaches 1 through its Interpolator, then fires the OnFinish callbacks.
	/// </summary>
	public abstract class NodeAction
	{
		private Interpolator interpolator;
		private Action<NodeAction> onFinish;
		private float elapsed;
		private bool backwards;

		public GameObject GameObject { get; set; }
		public string Tag;
		public bool HasStarted { get; set; }
		public bool HasFinished { get; set; }
		public bool RepeatAgain { get; private set; }
		public bool PingPong { get; private set; }
		public float Duration { get; protected set; }

		/// <summary>Progress of the action, 0 at the start value and 1 at the end value (goes back to 0 on the way back of a ping-pong).</summary>
		public float Percent { get; protected set; }

		protected bool propsFetched;

		public Interpolator Interpolator
		{
			get { return interpolator; }
			set { interpolator = value ?? new Interpolator.Linear(); }
		}

		protected NodeAction(float duration, Interpolator interpolator)
		{
			Duration = duration;
			Interpolator = interpolator;
		}

		public virtual void Run()
		{
			HasStarted = true;
			HasFinished = false;
			elapsed = 0f;
			backwards = false;
			Percent = 0f;

			if (!propsFetched)
			{
				FetchNodeProperties();
				propsFetched = true;
			}
		}

		public virtual void Update(float dt)
		{
			if (!HasStarted || HasFinished)
			{
				return;
			}

			elapsed += dt;
			var t = Duration > 0f ? Mathf.Clamp01(elapsed / Duration) : 1f;
			Percent = backwards ? 1f - t : t;

			PerformActionLogic();

			if (t < 1f)
			{
				return;
			}

			if (PingPong && !backwards)
			{
				backwards = true;
				elapsed = 0f;
			}
			else if (RepeatAgain)
			{
				backwards = false;
				elapsed = 0f;
			}
			else
			{
				End();
			}
		}

		/// <summary>Stops the action; a cancelled action does not fire its OnFinish callbacks.</summary>
		public void Stop(bool cancel)
		{
			if (HasFinished)
			{
				return;
			}

			if (cancel)
			{
				HasFinished = true;
			}
			else
			{
				End();
			}
		}

		protected void End()
		{
			HasFinished = true;
			onFinish?.Invoke(this);
		}

		protected abstract void PerformActionLogic();

		protected virtual void FetchNodeProperties()
		{
		}

		public NodeAction OnFinish(Action<NodeAction> callback)
		{
			onFinish += callback;
			return this;
		}

		public NodeAction SetInterpolator(Interpolator interpolator)
		{
			Interpolator = interpolator;
			return this;
		}

		/// <summary>Runs the action again each time it reaches its end, until it is stopped.</summary>
		public NodeAction Repeat()
		{
			RepeatAgain = true;
			return this;
		}

		/// <summary>Goes to the end value and back to the start value in each run.</summary>
		public NodeAction SetPingPong()
		{
			PingPong = true;
			return this;
		}

		/// <summary>Sets the alpha of every sprite, text mesh and sprite renderer under the GameObject.</summary>
		protected static void SetAlpha(GameObject go, float alpha)
		{
			foreach (var sprite in go.GetComponentsInChildren<tk2dBaseSprite>())
			{
				var c = sprite.color;
				c.a = alpha;
				sprite.color = c;
			}

			foreach (var text in go.GetComponentsInChildren<tk2dTextMesh>())
			{
				var c = text.color;
				c.a = alpha;
				text.color = c;
			}

			foreach (var renderer in go.GetComponentsInChildren<SpriteRenderer>())
			{
				var c = renderer.color;
				c.a = alpha;
				renderer.color = c;
			}
		}

		/// <summary>The alpha of the first sprite, text mesh or sprite renderer under the GameObject (1 if none).</summary>
		protected static float GetAlpha(GameObject go)
		{
			var sprite = go.GetComponentInChildren<tk2dBaseSprite>();
			if (sprite != null)
			{
				return sprite.color.a;
			}

			var text = go.GetComponentInChildren<tk2dTextMesh>();
			if (text != null)
			{
				return text.color.a;
			}

			var renderer = go.GetComponentInChildren<SpriteRenderer>();
			return renderer != null ? renderer.color.a : 1f;
		}
	}
}
