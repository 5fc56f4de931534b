/*
 * Plays a sound when an animation notify fires, and stops it on reset, on death or on request.
 * When the notify triggers, a subclass supplies an AudioSource through LoadSound. PlaySound then
 * hands it to the AudioManager singleton, which fades it in or plays it at once, and the returned
 * source is kept in audioSource. StopActiveSound later fades that source out or destroys it, and
 * always clears the field. The path helpers pick one configured resource path at random and prefix
 * it with the project's audio folder.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


namespace TaldaRio
{
    /*
     * 
     * The AnimNotifySound is used to play sounds in sync with animation playback.  It allows for loading assets at runtime which is more efficient from a memory standpoint.  
     * 
     * 
     * 
     */
    public abstract class AnimNotifySound : AnimNotify
    {

        [Serializable]
        public class SoundNotifyData
        {
            public List<string> ResourcePaths = new List<string>();
            /// <summary>
            /// A negative volume means GetVolume falls back to the AudioManager's DefaultSFXVolume.
            /// </summary>
            public float Volume = -1.0f;
            public bool IsGame = true;

            public bool Fade = true;
            public float FadeInTime = 1.0f;
            public float FadeOutTime = 0.25f;
        }


        public SoundNotifyData SoundData = new SoundNotifyData();

        protected AudioSource audioSource;

        protected bool fadeOut;

        protected AnimNotifySound()
        {

        }

        protected override void OnAwake()
        {
            base.OnAwake();

            // Negative fade times are clamped to zero at awake, so a FadeInTime of -0.5 becomes 0.
            SoundData.FadeInTime = Mathf.Max(0.0f, SoundData.FadeInTime);
            SoundData.FadeOutTime = Mathf.Max(0.0f, SoundData.FadeOutTime);
        }

        protected string GetSoundPath()
        {
            if (SoundData.ResourcePaths == null || SoundData.ResourcePaths.Count == 0)
            {
                // With no paths configured the result is an empty string rather than a random
                // pick.
                return string.Empty;
            }

            // The integer overload excludes the upper bound, so with three paths index is 0, 1 or
            // 2.
            var index = UnityEngine.Random.Range(0, SoundData.ResourcePaths.Count);
            return GeneratePath(SoundData.ResourcePaths[index]);
        }

        protected string GeneratePath(string path)
        {
            // IsGame is negated before choosing the folder; a path "Hit" yields the folder
            // followed by "/Audio/Hit".
            return string.Format("{0}/Audio/{1}", ProjectSettings.GetResourceFolder(!SoundData.IsGame), path);
        }

        public float GetVolume()
        {
            return (SoundData.Volume < 0) ? PersistentSingleton<AudioManager, ReuseGameObject>.Instance.DefaultSFXVolume : SoundData.Volume;
        }

        /*
         * Play a sound effect 
         */
        protected virtual AudioSource PlaySound(AudioSource newSource)
        {
            // The fade starts from the source's current volume and ends at GetVolume over
            // FadeInTime.
            return SoundData.Fade
                    ? PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(newSource, newSource.volume, GetVolume(), Mathf.Max(0.0f, SoundData.FadeInTime))
                    : PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound(newSource, GetVolume());
                
        }

        protected virtual void StopActiveSound()
        {
            if (audioSource != null && PersistentSingleton<AudioManager, ReuseGameObject>.Instance != null)
            {
                if (SoundData.Fade)
                {
                    // Fades from the current volume to zero over FadeOutTime, passing the two
                    // extra true flags on to PlayFade.
                    PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(audioSource, audioSource.volume, 0.0f, Mathf.Max(0.0f, SoundData.FadeOutTime), true, true);
                }
                else
                {
                    Utils.DestroyObj(audioSource, 0.0f);
                }
                
            }

            // Cleared even when the manager is missing, so a later stop has nothing to act on.
            audioSource = null;
        }

        public void StopSound()
        {
            StopActiveSound();
        }

        public override void ResetNotify()
        {
            base.ResetNotify();

            StopSound();
        }

        protected override void OnTiggerNotify()
        {

            var sound = LoadSound();

            // A null result plays nothing and leaves any earlier audioSource in place.
            if (sound != null)
            {
                this.audioSource = PlaySound(sound);
            }
        }

        protected override void OnDie()
        {
            base.OnDie();
            if (audioSource != null)
            {
                StopSound();
            }
        }


        /// <summary>
        /// Subclasses create or load the AudioSource to play; returning null cancels playback.
        /// </summary>
        protected abstract AudioSource LoadSound();
    }


}
