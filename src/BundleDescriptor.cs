using System.Collections.Generic;
using UnityEngine;

// Root component of an asset bundle: the prefabs, animations and sounds it carries.
public class BundleDescriptor : MonoBehaviour
{
	public List<GameObject> Prefabs = new List<GameObject>();
	public List<AnimationClip> Animations = new List<AnimationClip>();
	public List<AudioClip> Audios = new List<AudioClip>();

	public AudioClip FindAudio(string audioName)
	{
		return Audios.Find(a => a != null && a.name == audioName);
	}
}
