// Stand-in for UnityEngine (Unity engine, run headless): legacy Animation, its states and clips (play state and time only; nothing is animated).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate = 60f;
		public bool legacy = true;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		float baseTime, since, m_Speed = 1f;
		bool running;

		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public WrapMode wrapMode;
		public float weight = 1f;
		public float length => clip != null ? clip.length : 0f;

		// Animation time: runs with game time times speed from when the state was started (or is queued to start).
		public float time
		{
			get => running && Time.time > since ? baseTime + (Time.time - since) * m_Speed : baseTime;
			set { baseTime = value; since = Mathf.Max(since, Time.time); }
		}

		public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
		public float speed { get => m_Speed; set { Rebase(); m_Speed = value; } }
		public bool enabled { get => running; set { Rebase(); running = value; } }

		internal bool Loops => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever;
		internal bool IsPlaying => running && Time.time >= since && (Loops || time < length);
		internal float EndsAt => Loops ? float.MaxValue : since + Mathf.Max(0f, length - baseTime) / (m_Speed == 0f ? 1f : m_Speed);

		void Rebase()
		{
			baseTime = time;
			since = Mathf.Max(since, Time.time);
		}

		internal void Start(float at, float fromTime)
		{
			running = true;
			baseTime = fromTime;
			since = at;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip;
		// The clips the view gives the component; each gets its state on first use.
		public AnimationClip[] clips = new AnimationClip[0];
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		public AnimationState this[string name]
		{
			get
			{
				var state = states.FirstOrDefault(s => s.name == name);
				if (state == null)
				{
					var c = clips.Append(clip).FirstOrDefault(k => k != null && k.name == name);
					if (c != null)
					{
						AddClip(c, name);
						state = states.Last();
					}
				}
				return state;
			}
		}

		public bool isPlaying => states.Any(s => s.IsPlaying);
		public bool IsPlaying(string name) => this[name]?.IsPlaying ?? false;
		/// <summary>
		/// This counts only the states created so far, since a clip gets its state on first use;
		/// Unity counts every clip of the component.
		/// </summary>
		public int GetClipCount() => states.Count;
		public AnimationClip GetClip(string name) => this[name]?.clip;

		public void AddClip(AnimationClip clip, string newName)
		{
			var state = this[newName];
			if (state == null)
				states.Add(state = new AnimationState { name = newName });
			state.clip = clip;
			state.wrapMode = clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode;
		}

		public void RemoveClip(string name) => states.RemoveAll(s => s.name == name);

		public bool Play() => clip != null && Play(clip.name);

		public bool Play(string animation)
		{
			var state = this[animation];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			bool wasPlaying = state.IsPlaying;
			foreach (var s in states)
				if (s != state)
					s.enabled = false;
			if (!wasPlaying)
				state.Start(Time.time, 0f);
			return true;
		}

		/// <summary>
		/// This returns and restarts the clip's own state, where Unity returns a new queued clone
		/// of it, so the running copy is left alone.
		/// </summary>
		public AnimationState PlayQueued(string animation)
		{
			var state = this[animation];
			if (state == null)
				return null;
			float at = states.Where(s => s != state && s.IsPlaying).Select(s => s.EndsAt).DefaultIfEmpty(Time.time).Max();
			state.Start(at, 0f);
			return state;
		}

		/// <summary>
		/// This ignores fadeLength and switches at once, as Play does; Unity blends the weights
		/// over the fade time.
		/// </summary>
		public void CrossFade(string animation) => Play(animation);
		public void CrossFade(string animation, float fadeLength) => Play(animation);

		public void Stop()
		{
			foreach (var s in states)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public void Stop(string name)
		{
			var s = this[name];
			if (s != null)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public void Rewind()
		{
			foreach (var s in states)
				s.time = 0f;
		}

		public void Rewind(string name)
		{
			var s = this[name];
			if (s != null)
				s.time = 0f;
		}

		// Applies the current pose; with nothing animated there is nothing to apply.
		public void Sample() { }

		/// <summary>
		/// This lists only the states created so far; Unity enumerates a state for every clip of
		/// the component.
		/// </summary>
		public IEnumerator GetEnumerator() => states.ToList().GetEnumerator();
	}
}
