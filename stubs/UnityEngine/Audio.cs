// Stand-in for UnityEngine (Unity engine, run headless): audio sources, clips and the listener (play state only; no sound).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// A blank placeholder clip (missing art) holds one second of silence.
		public int samples { get; private set; } = 44100;
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency == 0 ? 0f : (float)samples / frequency;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		bool playing, paused;
		float startTime, pausedAt;

		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		public bool mute;

		public AudioClip clip
		{
			get => m_Clip;
			set { m_Clip = value; playing = false; }
		}

		// Playing from Play() until a non-looping clip has run its length in game time.
		public bool isPlaying
		{
			get
			{
				if (playing && !paused && !loop && Elapsed >= (m_Clip == null ? 0f : m_Clip.length))
					playing = false;
				return playing && !paused && Time.time >= startTime;
			}
		}

		float Elapsed => ((paused ? pausedAt : Time.time) - startTime) * pitch;

		public float time
		{
			get
			{
				if (!playing || m_Clip == null || m_Clip.length <= 0f)
					return 0f;
				float t = Mathf.Max(0f, Elapsed);
				return loop ? t % m_Clip.length : Mathf.Min(t, m_Clip.length);
			}
			set => startTime = (paused ? pausedAt : Time.time) - value / (pitch == 0f ? 1f : pitch);
		}

		public void Play() => PlayDelayed(0f);

		public void PlayDelayed(float delay)
		{
			if (m_Clip == null)
				return;
			playing = true;
			paused = false;
			startTime = Time.time + delay;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (!playing || paused)
				return;
			paused = true;
			pausedAt = Time.time;
		}

		public void UnPause()
		{
			if (!paused)
				return;
			startTime += Time.time - pausedAt;
			paused = false;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
