// Stand-in for 2D Toolkit (tk2d, a renderer): sprite animations, state only (nothing is drawn, frames are not stepped).
using System;
using UnityEngine;

/// <summary>
/// Unlike the real tk2d clip, which also holds frames, a frame rate and a wrap mode, this stub's
/// clip carries only a name.
/// </summary>
[Serializable]
public class tk2dSpriteAnimationClip
{
	public string name;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return clips == null ? null : Array.Find(clips, c => c != null && c.name == name);
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public int DefaultClipId;

	public tk2dSpriteAnimationClip CurrentClip { get; private set; }
	public bool Playing { get; private set; }

	public tk2dSpriteAnimationClip DefaultClip
	{
		get { return Library != null && Library.clips != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length ? Library.clips[DefaultClipId] : null; }
	}

	public bool IsPlaying(string name)
	{
		return Playing && CurrentClip != null && CurrentClip.name == name;
	}

	public void Play()
	{
		Play(CurrentClip ?? DefaultClip);
	}

	public void Play(string name)
	{
		var clip = Library != null ? Library.GetClipByName(name) : null;
		if (clip == null)
		{
			Debug.LogError(string.Format("tk2d: unable to find clip '{0}' in library", name));
			return;
		}
		Play(clip);
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		if (clip == null)
		{
			Debug.LogWarning("tk2d: no clip to play on " + name);
			return;
		}
		CurrentClip = clip;
		Playing = true;
	}

	public void Stop()
	{
		Playing = false;
	}
}
