/*
 * Plays named sounds ("shouts") through a per-type singleton. Banks are registered to supply
 * clips, and UpdateBanks rebuilds a shout-to-bank lookup that every play call goes through.
 * Background music lives in bgSource and is cross-faded through the AudioManager singleton, while
 * looping sounds are tracked per shout in loopBank so they can be stopped by key or by owning
 * bank. A queue plays shouts one after another, each starting from the previous one's finished
 * callback. Static *Static helpers forward to the singleton instance, and travelling to a new
 * scene stops every loop.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Events;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Shouter is our base class for emitting in-game sounds 
    /// by key ("shout").
    /// </summary>
    public abstract class Shouter<T> : SingletonDefault<T>, IShouter where T : Shouter<T>
    {
        // @section Music: Background music members and all accesor methods.
        public AudioSource bgSource;
        /// <summary>
        /// Replaced in Initialize from project settings, then used by ShoutMusic whenever the
        /// requested volume is not above 0.
        /// </summary>
        public float DefaultBackgroundVolume;
        /// <summary>
        /// Target volume of the current music: MuteMusic fades back to it on unmute, and
        /// EnableMusic(false) resets it to 0, so the next ShoutMusic fades in from silence.
        /// </summary>
        private float backgroundVolume = 0;

        public abstract List<string> GetKeys();


        // @section ShouterBank: Responsible for managing a (shout : clip) map.
        [NonSerialized]
        List<ShouterBank> shouterBanks = new List<ShouterBank>();
        /// <summary>
        /// Rebuilt from scratch by UpdateBanks; when two banks offer the same key, the bank later
        /// in shouterBanks wins, because assignments run in list order.
        /// </summary>
        [NonSerialized]
        Dictionary<string, ShouterBank> bankLUT = new Dictionary<string, ShouterBank>();
        /// <summary>
        /// Keeps a reference map of active clips from loaded banks.
        /// </summary>
        [HideInInspector]
        public List<AudioClip> clipReferenceMap = new List<AudioClip>();
        /// <summary>
        /// The head entry is the shout currently playing; it stays queued until its finished
        /// callback dequeues it.
        /// </summary>
        Queue<string> shoutQueue = new Queue<string>();

        // Music Disable variable
        bool musicEnabled = true;

        // @section Sound Plays: Methods in charge of playing our sounds
        [NonSerialized] readonly Dictionary<string, LoopSource> loopBank = new Dictionary<string, LoopSource>();

        #region Unity Lifecycle

        /// <summary>
        /// Settings are read before InitBanks, so overrides that register banks there already see
        /// the default music volume.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            DefaultBackgroundVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultBackgroundVolume;

            InitBanks();

            GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelToSceneCompleted);
        }

        protected void OnTravelToSceneCompleted(AppLifeCycleTravelCompletedEvent e)
        {
            // Uses the default fade, so loops from the old scene fade out rather than cut off.
            StopAllLoops();
        }

        #endregion

        #region Banks

        /// <summary>
        /// Use this method to register your banks (eg: SFX, VO, etc)
        /// </summary>
        protected virtual void InitBanks()
        {
            
        }

        /// <summary>
        /// Stops at the first failure without rolling back: for [A, B, C] with B failing, A stays
        /// registered and C is never tried.
        /// </summary>
        public virtual bool RegisterBanks(List<ShouterBank> banks)
        {
            foreach (ShouterBank bank in banks)
            {
                bool success = RegisterBank(bank);
                if (!success)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual bool RegisterBank(ShouterBank bank)
        {
            // A bank already in the list is not added again, so registering it twice returns false
            // without calling Init a second time.
            bool success = shouterBanks.AddUnique(bank);
            if (success)
            {
                success = bank.Init(this);
                if (success)
                {
                    UpdateBanks();
                    return true;
                }
                // When Init fails, the bank is removed again through UnregisterBank, which also
                // calls its Cleanup.
                UnregisterBank(bank);
            }
            return false;
        }

        /// <summary>
        /// Like RegisterBanks, this returns false at the first bank that was not registered,
        /// leaving the remaining banks untouched.
        /// </summary>
        public virtual bool UnregisterBanks(List<ShouterBank> banks)
        {
            foreach (ShouterBank bank in banks)
            {
                bool success = UnregisterBank(bank);
                if (!success)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual bool UnregisterBank(ShouterBank bank)
        {
            bool success = shouterBanks.Remove(bank);
            if (success)
            {
                // Loops are stopped before Cleanup and the lookup rebuild, so no loop keeps
                // playing from a bank that has been torn down.
                StopLoopsFrom(bank);
                bank.Cleanup();
                UpdateBanks();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only keys the bank reports as playable enter the lookup; because GetShouterBank
        /// lowercases its argument, only keys stored in lower case can ever be found.
        /// </summary>
        protected virtual void UpdateBanks()
        {
            bankLUT.Clear();
            clipReferenceMap.Clear();
            for (int i = 0; i < shouterBanks.Count; ++i)
            {
                ShouterBank bank = shouterBanks[i];
                string[] keys = bank.GetKeys();
                for (int j = 0; j < keys.Length; ++j)
                {
                    if (bank.HasShout(keys[j]))
                    {
                        bankLUT[keys[j]] = bank;
                        clipReferenceMap.AddRange(bank.GetClips());
                    }
                }
            }
        }

		public virtual ShouterBank GetShouterBank(string shout)
		{
			// For example, "Click" is looked up as "click"; a null shout throws here, before any
			// lookup.
			shout = shout.ToLowerInvariant();
			if (bankLUT.ContainsKey(shout)) {
				return bankLUT [shout];
			}
			return null;
		}

		public virtual bool HasShout(string shout)
		{
			ShouterBank bank = GetShouterBank(shout);
			// The bank is found through the lowercased key but checked with the caller's original
			// text.
			return (bank != null) && (bank.HasShout(shout));
		}

		public static bool HasShoutStatic(string shout)
		{
			// Each static helper resolves the singleton instance and forwards to the matching
			// instance method.
			T instance = Singleton<T, SingletonNoFeatures>.Instance;
			return instance.HasShout(shout);
		}

        #endregion

        #region Music

        /// <summary>
        /// Both flags read false when no AudioManager instance exists, so Shout refuses to play and
        /// ShoutMusic starts new music silently.
        /// </summary>
        public bool IsMusicEnabled { get { return PersistentSingleton<AudioManager, ReuseGameObject>.Instance != null && PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsMusicEnabled(); } }
        public bool IsSfxEnabled { get { return PersistentSingleton<AudioManager, ReuseGameObject>.Instance != null && PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsSfxEnabled(); } }
        
        /// <summary>
        /// Retuns if backgroud music is really being played (not mute, not disabled).
        /// </summary>
        public virtual bool IsMusicPlaying()
		{
			return (bgSource != null && bgSource.isPlaying);
		}

        /// <summary>
        /// Mutes current background music.
        /// </summary>
        /// <param name="mute"></param>
        public virtual void MuteMusic(bool mute)
        {
            // Only a source that is currently playing is faded, over 1 second, from its present
            // volume to 0 when muting or to backgroundVolume when unmuting.
            if (bgSource != null && bgSource.isPlaying)
            {
                float targetVolume = mute ? 0.0f : backgroundVolume;

                PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(bgSource, bgSource.volume, targetVolume, 1f, false, false, AudioManager.SoundClass.Music);
            }
        }

        public virtual void EnableMusic(bool enable)
        {
            // The flag only blocks future ShoutMusic calls; enabling again does not restart the
            // music that was faded out.
            musicEnabled = enable;

            if (!enable && bgSource)
            {
                PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(bgSource, bgSource.volume, 0f, 0.25f, true, false, AudioManager.SoundClass.Music);
                backgroundVolume = 0;
            }
        }

        public virtual bool ShoutMusic(string shout, float volume = -1f)
        {
            // Returns true here, so callers see disabled music as handled rather than as a
            // failure.
            if (!musicEnabled)
            {
                PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Can not play music {0} because music has been disabled!", shout));
                return true;
            }

            PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "ShoutMusic {0}", shout));
            if (string.IsNullOrEmpty(shout))
            {
                PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Can not play a BG music with a null key!"));
                return false;
            }            

            bool doPlay = false;
            // A volume of -1 falls back to DefaultBackgroundVolume, and a volume of 1.5 is clamped
            // to 1.
            float targetVolume = Mathf.Clamp01(volume > 0 ? volume : DefaultBackgroundVolume);
            float startVolume = Mathf.Clamp01(backgroundVolume);

            // A volume change alone is enough to play, so the same track requested at 0.8 while
            // running at 0.5 is replaced by a fresh source that fades from 0.5 to 0.8.
            doPlay = targetVolume != startVolume;

            AudioSource destroyer = null;
            AudioSource newBG = null;
            newBG = LoadShout(shout, true);
            if (newBG != null && newBG.clip)
            {
                // The track counts as new when there is no current source or clip, or when the
                // clip names differ.
                if (bgSource == null || bgSource.clip == null 
                    || (bgSource && !bgSource.clip.name.Equals(newBG.clip.name)))
                {
                    doPlay = true;
                    destroyer = bgSource;
                }
            }
            if (doPlay && newBG && newBG.clip)
            {
                // Set again here so that a volume-only change also retires the previous source.
                destroyer = bgSource;
                if (IsMusicEnabled)
                {
                    PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(newBG, startVolume, targetVolume, 1f, false, false, AudioManager.SoundClass.Music);
                    if (destroyer)
                    {
                        // An old source with a clip fades out over 0.25 seconds and is destroyed
                        // immediately only if the fade cannot start; a source without a clip is
                        // destroyed at once.
                        bool shouldRemove = destroyer.clip != null;
                        if (shouldRemove)
                        {
                            if (!PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(destroyer, startVolume, 0f, 0.25f, true, true, AudioManager.SoundClass.Music))
                            {
                                destroyer.DestroySafe();
                            }
                        }
                        else
                        {
                            destroyer.DestroySafe();
                        }
                    }
                }
                else
                {
                    // With music switched off in the AudioManager, the new source still starts at
                    // volume 0 and the old one is destroyed without a fade; bgSource and
                    // backgroundVolume are updated either way.
                    newBG.volume = 0;
                    newBG.Play();
                    if (destroyer)
                    {
                        destroyer.DestroySafe();
                    }
                }
                
                backgroundVolume = targetVolume;
                bgSource = newBG;
            }
            else if (newBG && newBG.clip)
            {
                // A loaded source that was not adopted is destroyed, so repeating a request for
                // the same track at the same volume leaves only the existing source.
                newBG.DestroySafe();
            }

            // True whenever some music source exists, even if this call changed nothing.
            return bgSource != null;
        }

        public virtual AudioSource GetCurrentMusic()
        {
            return bgSource;
        }

        #endregion

        #region Sound Plays

        public virtual AudioSource Shout(string shout, Action onFinished = null)
        {
            ShouterBank shouterBank = GetShouterBank(shout);
            // Returns null both when no bank owns the key and when SFX are off, and logs the same
            // message in either case.
            if (shouterBank != null && IsSfxEnabled)
            {
                return shouterBank.Shout(shout, onFinished);
            }
            PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Failed to play {0}, no ShouterBank registered for it!", shout));
            return null;
        }

        public static AudioSource ShoutStatic(string shout, Action onFinished = null)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            return instance.Shout(shout, onFinished);
        }

        public virtual AudioSource Shout(string shout, int index, Action onFinished = null)
        {
            ShouterBank shouterBank = GetShouterBank(shout);
            if (shouterBank != null && IsSfxEnabled)
            {
                // Same checks as the other overload; the index is passed on to the bank unchanged.
                return shouterBank.Shout(shout, index, onFinished);
            }
            PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Failed to play {0}, no ShouterBank registered for it!", shout));
            return null;
        }

        public static AudioSource ShoutStatic(string shout, int index, Action onFinished = null)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            return instance.Shout(shout, index, onFinished);
        }

        public virtual AudioSource ShoutLoop(string shout)
        {
            // Any loop already stored under this key is stopped without a fade first, so each key
            // holds one LoopSource at a time.
            StopShoutLoop(shout, fade: false);
            ShouterBank shouterBank = GetShouterBank(shout);
            if (shouterBank != null && IsSfxEnabled)
            {
                // The owning bank is stored with the source so StopLoopsFrom can find the loop
                // when that bank is unregistered.
                loopBank[shout] = new LoopSource(shouterBank, shouterBank.ShoutLoop(shout));
                return loopBank[shout].Audio;
            }
            PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Failed to play {0} as loop, no ShouterBank registered for it!", shout));
            return null;
        }

        public static AudioSource ShoutLoopStatic(string shout)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            return instance.ShoutLoop(shout);
        }

        public virtual LoopSource GetActiveShoutLoop(string shout)
        {
            return !loopBank.ContainsKey(shout) ? null : loopBank[shout];
        }

        public virtual void StopAllLoops(bool fade = true)
        {
            // Without an AudioManager instance nothing is stopped and loopBank keeps its entries.
            if (PersistentSingleton<AudioManager, ReuseGameObject>.Instance != null)
            {
                foreach (KeyValuePair<string, LoopSource> kvp in loopBank)
                {
                    AudioSource source = kvp.Value.Audio != null ? kvp.Value.Audio : null;
                    if (source != null)
                    {
                        // A fade that starts leaves cleanup to the fade; with fade false, or when
                        // the fade cannot start, the source is stopped and destroyed at once.
                        if (fade && PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(source, source.volume, 0f, 0.25f, true, true, AudioManager.SoundClass.Sfx))
                        { }
                        else
                        {
                            source.Stop();
                            source.DestroySafe();
                        }
                    }
                }
                // Cleared only after the loop, because changing a Dictionary while enumerating it
                // throws.
                loopBank.Clear();
            }
        }

        public virtual void StopLoopsFrom(ShouterBank bank)
        {
            // Keys are collected first because StopShoutLoop removes entries, and removing while
            // enumerating loopBank would throw; entries with no owner are stopped as well.
            List<string> shouts = new List<string>();
            foreach (KeyValuePair<string, LoopSource> kvp in loopBank)
            {
                if (kvp.Value.Owner == null || kvp.Value.Owner.Equals(bank))
                {
                    shouts.Add(kvp.Key);
                }
            }

            foreach (string shout in shouts)
            {
                StopShoutLoop(shout, fade: true);
            }
        }

        public static void StopLoopsFromSatic(ShouterBank bank)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            instance.StopLoopsFrom(bank);
        }

        public virtual void StopShoutLoop(string shout, bool fade = true, float fateTime = 0.25f)
        {
            // Without an AudioManager instance the entry is left in loopBank untouched.
            if (!loopBank.ContainsKey(shout) || PersistentSingleton<AudioManager, ReuseGameObject>.Instance == null)
            {
                return;
            }
            AudioSource source = loopBank[shout].Audio;
            if (loopBank[shout].Audio != null)
            {
                source = loopBank[shout].Audio;
                if (source != null)
                {
                    // A fateTime of 0 or less skips the fade, so StopShoutLoop(key, true, 0) stops
                    // and destroys the source immediately.
                    if (fade && fateTime > 0)
                    {
                        // Looping is switched off before the fade, so the clip does not wrap
                        // around while fading out.
                        source.loop = false;
                        if (PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlayFade(source, source.volume, 0f, fateTime, true, true, AudioManager.SoundClass.Sfx))
                        {
                        }
                        else
                        {
                            source.Stop();
                            source.DestroySafe();
                        }
                    }
                    else
                    {
                        source.Stop();
                        source.DestroySafe();
                    }
                }
            }
            // The entry is removed even when its source was already gone.
            loopBank.Remove(shout);
        }

        public static void StopShoutLoopStatic(string shout, bool fade = true, float fateTime = 0.25f)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            instance.StopShoutLoop(shout, fade, fateTime);
        }

        /// <summary>
        /// Lets the loop finish its current pass instead of cutting it off: the entry is dropped
        /// now and the source is destroyed after the time left in the clip.
        /// </summary>
        public virtual void ClearShoutLoop(string shout)
        {
            if (!loopBank.ContainsKey(shout))
            {
                return;
            }
            if (loopBank[shout].Audio != null)
            {
                AudioSource source = loopBank[shout].Audio != null ? loopBank[shout].Audio : null;
                if (source != null)
                {
                    source.loop = false;
                    // For a 4-second clip at 1.5 seconds, the source is destroyed after 2.5
                    // seconds.
                    Utils.DestroyObj(source, source.clip.length - source.time);
                }
            }
            loopBank.Remove(shout);
        }

        public static void ClearShoutLoopStatic(string shout)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            instance.ClearShoutLoop(shout);
        }

        /// <summary>
        /// Unlike Shout, this does not check IsSfxEnabled; it only needs a bank that owns the key.
        /// </summary>
        public virtual AudioSource LoadShout(string shout, bool loop)
        {
            ShouterBank shouterBank = GetShouterBank(shout);
            if (shouterBank != null)
            {
                return shouterBank.LoadShout(shout, loop);
            }
            PSLog.D(CommonLogCategories.Shouter, true).Invoke(PSLog.Format(CommonLogCategories.Shouter, "Failed to play {0}, no ShouterBank registered for it!", shout));
            return null;
        }

        public static AudioSource LoadShoutStatic(string shout, bool loop)
        {
            T instance = Singleton<T, SingletonNoFeatures>.Instance;
            return instance.LoadShout(shout, loop);
        }

        void ProcessShoutQueue()
        {
            while (shoutQueue.Count > 0)
            {
                // When the shout starts, the loop stops and its finished callback dequeues it and
                // continues; for [a, b], a plays, and when it ends b starts.
                if (Shout(shoutQueue.Peek(), () =>
                {
                    shoutQueue.Dequeue();
                    ProcessShoutQueue();
                }) != null)
                {
                    break;
                }
                // A shout that could not play is dropped at once and the next one is tried in the
                // same call.
                shoutQueue.Dequeue();
            }
        }

        public virtual void QueueShout(string shout)
        {
            shoutQueue.Enqueue(shout);
            // Processing starts only when the queue was empty; otherwise the finished callback of
            // the playing shout reaches this entry later.
            if (shoutQueue.Count == 1)
            {
                ProcessShoutQueue();
            }
        }

        #region -- Versions that accept Enums --

        public virtual AudioSource Shout(Enum shout, Action onFinished = null)
        {
            // The enum overloads convert the value with Name() and forward to the string versions,
            // so string rules such as lowercasing still apply.
            return Shout(shout.Name(), onFinished);
        }

        public virtual AudioSource Shout(Enum shout, int index, Action onFinished = null)
        {
            return Shout(shout.Name(), index, onFinished);
        }

        public virtual LoopSource GetActiveShoutLoop(Enum shout)
        {
            return GetActiveShoutLoop(shout.Name());
        }

        public virtual AudioSource ShoutLoop(Enum shout)
        {
            return ShoutLoop(shout.Name());
        }

        public virtual void StopShoutLoop(Enum shout, bool fade = true, float fateTime = 0.25f)
        {
            StopShoutLoop(shout.Name(), fade, fateTime);
        }

        public virtual void ClearShoutLoop(Enum shout)
        {
            ClearShoutLoop(shout.Name());
        }

        public virtual bool ShoutMusic(Enum shout, float volume = -1f)
        {
            return ShoutMusic(shout.Name(), volume);
        }

        public virtual AudioSource LoadShout(Enum shout, bool loop)
        {
            return LoadShout(shout.Name(), loop);
        }

        public virtual void QueueShout(Enum shout)
        {
            QueueShout(shout.Name());
        }

        #endregion

        #endregion
    }
}
