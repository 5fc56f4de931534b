// Stand-in for UnityEngine (Unity engine, run headless): ParticleSystem and the legacy ParticleEmitter (particle state only; nothing simulates).
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
			public Color32 startColor { get; set; }
			public float startSize { get; set; }
		}

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public float duration { get => system.m_Duration; set => system.m_Duration = value; }
			public bool loop { get => system.m_Loop; set => system.m_Loop = value; }
		}

		internal float m_Duration = 5f;
		internal bool m_Loop = true;
		readonly List<Particle> particles = new List<Particle>();
		bool playing, paused;
		float startTime;

		public MainModule main => new MainModule(this);
		public int particleCount => particles.Count;

		// Playing from Play() until Stop(), or until a non-looping system has run its duration in game time.
		public bool isPlaying
		{
			get
			{
				if (playing && !paused && !m_Loop && Time.time - startTime >= m_Duration)
					playing = false;
				return playing && !paused;
			}
		}

		public bool isPaused => paused;
		public bool isStopped => !playing && !paused;

		public void Play() => Play(true);

		public void Play(bool withChildren)
		{
			if (!paused)
				startTime = Time.time;
			playing = true;
			paused = false;
			if (withChildren)
				ForChildren(p => p.Play(false));
		}

		public void Stop() => Stop(true);

		public void Stop(bool withChildren)
		{
			playing = false;
			paused = false;
			if (withChildren)
				ForChildren(p => p.Stop(false));
		}

		/// <summary>
		/// Pauses only this system in this stub; Unity's Pause() also pauses child systems by
		/// default.
		/// </summary>
		public void Pause()
		{
			if (playing)
				paused = true;
		}

		/// <summary>
		/// Clears only this system's particles in this stub; Unity's Clear() also clears child
		/// systems by default.
		/// </summary>
		public void Clear() => particles.Clear();

		public void Emit(int count)
		{
			// Each particle emitted here sits at the transform and is white, of size 1, with a
			// lifetime equal to the duration; Unity takes these from the main module's start
			// settings.
			for (int i = 0; i < count; i++)
				particles.Add(new Particle { position = transform.position, startLifetime = m_Duration, remainingLifetime = m_Duration, startColor = new Color32(255, 255, 255, 255), startSize = 1f });
		}

		public int GetParticles(Particle[] result)
		{
			int n = Mathf.Min(result.Length, particles.Count);
			particles.CopyTo(0, result, 0, n);
			return n;
		}

		public void SetParticles(Particle[] source, int size)
		{
			particles.Clear();
			for (int i = 0; i < size && i < source.Length; i++)
				particles.Add(source[i]);
		}

		void ForChildren(System.Action<ParticleSystem> action)
		{
			foreach (var p in GetComponentsInChildren<ParticleSystem>())
				if (p != this)
					action(p);
		}
	}

	// Legacy particle emitter: emits while `emit` is set (state only).
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public int particleCount { get; private set; }

		public void Emit(int count) => particleCount += count;
		public void ClearParticles() => particleCount = 0;
	}
}
