/*
 * Wraps one AudioSource loaded through the AudioManager singleton, with an enabled flag and
 * default volume copied from the manager when Init runs, and offers play, stop, mute and swapping
 * to another clip. Init must come first, since it sets the manager and source that every other
 * method uses. LoopSource only pairs a ShouterBank with an AudioSource.
 */
using TaldaRio.Extensions;
using UnityEngine;


namespace TaldaRio
{
    public class AudioNode : Node
    {
        public AudioNode()
        {

        }

        public AudioSource source { get; private set; }

        private AudioManager manager;

        private bool isSfx;
        private bool audioEnabled;
        private float defaultVolume;
        private float currentVolume;
        public void Init(string key, bool loop = false, bool sfx = true)
        {
            isSfx = sfx;
            manager = PersistentSingleton<AudioManager, ReuseGameObject>.Instance;
            source = manager.LoadSound(key, loop);

            // These values are a snapshot, so later changes to the manager's flags or defaults do
            // not reach this node.
            audioEnabled = (isSfx) ? PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsSfxEnabled() : PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsMusicEnabled();
            defaultVolume = (isSfx) ? PersistentSingleton<AudioManager, ReuseGameObject>.Instance.DefaultSFXVolume : PersistentSingleton<AudioManager, ReuseGameObject>.Instance.DefaultBackgroundVolume;
            currentVolume = defaultVolume;
        }
        public void Play(float volume = -1.0f)
        {

            if ((!audioEnabled || volume == 0.0f || source.IsNull() || source.clip.IsNull()))
            {
                return;
            }

            source.Stop();
            // -1 selects the default volume; the chosen value is kept so UnMute can restore it.
            currentVolume = (volume == -1.0f) ? defaultVolume : volume;
            source.volume = currentVolume;
            source.Play();
        }

        public void Stop()
        {
            source.Stop();
        }

        /// <summary>
        /// Tries key, then fallbackKey; if neither loads, the current source is left unchanged.
        /// Otherwise the old component is destroyed, music nodes loop and sfx nodes do not, and
        /// newVolume -1 keeps the previous volume.
        /// </summary>
        public void SwitchToOther(string key, string fallbackKey = "", float newVolume = -1.0f, bool loop = false)
        {
            AudioSource newSource = manager.LoadSound(key, loop);
            if(newSource == null)
            {
                newSource = manager.LoadSound(fallbackKey, loop);
                if (newSource == null)
                {
                    return;
                }
            }

            currentVolume = (newVolume == -1.0f) ? currentVolume : newVolume;

            source.Stop();
            AudioSource deadSource = source;
            GameObject.Destroy(deadSource);
            source = newSource;
            source.loop = !isSfx;
            source.volume = currentVolume;
            this.Play(currentVolume);
        }

        public void Mute()
        {
            // currentVolume is kept, so UnMute returns to the last played level.
            source.volume = 0.0f;
        }

        public void UnMute()
        {
            source.volume = currentVolume;
        }
    }

    public class LoopSource
    {
        public readonly ShouterBank Owner;
        public readonly AudioSource Audio;

        public LoopSource(ShouterBank owner, AudioSource audio)
        {
            Owner = owner;
            Audio = audio;
        }
    }
}
