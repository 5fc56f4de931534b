/*
 * Loads audio clips from a game or common resource folder into AudioSource components added to the
 * singleton's own GameObject, plays them as one-shot or looping sounds, and keeps one background
 * music source. Volume fades are held in a list of FadingAudioSource entries that OnLateUpdate
 * advances every frame, removing each when it finishes or its source stops, and optionally
 * stopping or destroying the source. Separate music and sfx flags gate playback; they start from
 * AudioUserSettings, are written back to it whenever changed, and are reloaded when a matching
 * settings event arrives. When the GameClient's Shouter is playing music, music muting goes to it
 * instead of the local source.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using TaldaRio.Events;
using UnityEngine;


namespace TaldaRio
{

    public class AudioManager : PersistentSingleton<AudioManager, ReuseGameObject>
    {

        /// <summary>
        /// Sources carrying this tag are left running when sfx are disabled.
        /// </summary>
        public const string PERSISTENT_AUDIO_TAG = "audio.tag.persistent";

        /// <summary>
        /// Subfolder under either resource folder where clips are looked up by key.
        /// </summary>
        public const string AUDIO_FOLDER = "Audio";


        /// <summary>
        /// Selects which enabled flag PlayFade checks before starting a fade.
        /// </summary>
        public enum SoundClass
        {
            Sfx,
            Music
        }

        /// <summary>
        /// Current background music source; PlayBackgroundMusic replaces it when the key changes,
        /// while scene changes and sfx disabling leave it alone.
        /// </summary>
        public AudioSource bgSource;
        public float DefaultSFXVolume;
        public float DefaultBackgroundVolume;


        /// <summary>
        /// Volume the current background music was last faded to, in 0..1; used as the start volume
        /// of the next music fade and reset to 0 by StopBackgroundMusic.
        /// </summary>
        private float backgroundVolume = 0f;

        /// <summary>
        /// File name, without extension, of the clip in bgSource; a different key makes
        /// PlayBackgroundMusic load a new source.
        /// </summary>
        private string backgroundKey = string.Empty;


        private string gameResourceFolder = string.Empty;
        private string commonResourceFolder = string.Empty;

        private bool sfxEnabled;
        private bool musicEnabled;

        /// <summary>
        /// Active fades, at most one per AudioSource because PlayFade calls StopFade first.
        /// </summary>
        private List<FadingAudioSource> audioFadeList = new List<FadingAudioSource>();

        protected override void OnAwake()
        {
            base.OnAwake();

            gameResourceFolder = ProjectSettings.GetResourceFolder(false);
            commonResourceFolder = ProjectSettings.GetResourceFolder(true);

            DefaultSFXVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            DefaultBackgroundVolume = ProjectSettings.GetInstance().MusicSettings.DefaultBackgroundVolume;

            // The initial flags come straight from user settings without going through the
            // setters, so nothing is faded or stopped at startup.
            musicEnabled = TaldaRio.Settings.AudioUserSettings.IsMusicEnabled;
            sfxEnabled = TaldaRio.Settings.AudioUserSettings.IsSfxEnabled;
        }


        protected override void OnStart()
        {
            base.OnStart();
            // Both events go to the same handler, which filters on the settings manager that
            // raised them.
            GlobalEventManager.AddListener<SyncCompleteEvent>(OnRefreshSettings);
            GlobalEventManager.AddListener<SettingsManagerInitializedEvent>(OnRefreshSettings);
        }

        public void OnRefreshSettings(SettingsManagerEvent e)
        {
            // Only events from the GameClient's own user settings manager trigger a refresh;
            // events from other managers, or arriving before GameClient exists, are ignored.
            if (e.Manager != null && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null && e.Manager == PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.UserSettingsManager)
            {
                RefreshFromSettings();
            }
        }

        void RefreshFromSettings()
        {
            SetMusicEnabled(AudioUserSettings.IsMusicEnabled);
            SetSfxEnabled(AudioUserSettings.IsSfxEnabled);
        }


        public void SetMusicEnabled(bool value)
        {

            // Enabling sets the flag before fading, because PlayFade refuses Music fades while
            // music is disabled and the fade back up would be dropped.
            if ((value))
            {
                musicEnabled = value;
            }

            if (Application.isPlaying && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance)
            {
                var shouter = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter;

                // Music played by the Shouter is muted there; otherwise a playing bgSource is
                // faded over one second to 0 or back to the last background volume.
                if (shouter != null && shouter.IsMusicPlaying())
                {
                    shouter.MuteMusic(!value);
                }
                else if (this.bgSource && bgSource.isPlaying)
                {

                    PlayFade(bgSource, bgSource.volume, (!value) ? 0.0f : this.backgroundVolume, 1.0f, false, false, SoundClass.Music);
                }
            }

            // Disabling clears the flag only after the fade to 0 has been queued, for the same
            // PlayFade check.
            if (!value)
            {
                musicEnabled = value;
            }

            TaldaRio.Settings.AudioUserSettings.IsMusicEnabled = musicEnabled;
        }



        public void SetSfxEnabled(bool value)
        {
            sfxEnabled = value;
            TaldaRio.Settings.AudioUserSettings.IsSfxEnabled = sfxEnabled;
            // Enabling only stores the flag; sounds that were stopped or silenced earlier are not
            // restarted.
            if (value)
            {
                return;
            }

            var shouter = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter;
            var music = shouter == null ? null : shouter.GetCurrentMusic();
            var components = GetComponents<AudioSource>();
            foreach (var audio in components)
            {
                if (audio == null)
                {
                    continue;
                }

                // Background music, the Shouter's current music and persistent-tagged sources keep
                // playing.
                if (audio == bgSource || audio == music)
                {
                    continue;
                }


                //skip persistent sounds
                if (!string.IsNullOrEmpty(audio.tag) && audio.tag.Equals(PERSISTENT_AUDIO_TAG))
                {
                    continue;
                }


                // Looping sources are silenced but keep running; one-shot sources are stopped.
                if (audio.loop)
                {
                    audio.volume = 0.0f;
                }
                else
                {
                    audio.Stop();
                }
            }
        }

        /// <summary>
        /// Any value other than Sfx maps to the music flag.
        /// </summary>
        public bool IsSoundClassEnabled(SoundClass soundClass)
        {
            return (soundClass == SoundClass.Sfx) ? sfxEnabled : musicEnabled;
        }

        public bool IsMusicEnabled()
        {
            return musicEnabled;
        }
        public bool IsSfxEnabled()
        {
            return sfxEnabled;
        }


        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
            // Advances every pending fade once per frame.
            UpdateAudioFading();
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);

            // Every AudioSource on this object except bgSource that has no clip or is not playing
            // is destroyed, so stopped and finished sources added by LoadSound do not pile up
            // across scenes.
            var components = GetComponents<AudioSource>();
            foreach (var item in components)
            {
                if (item != null && item != bgSource)
                {

                    //check if this audio source is playing
                    if (item.clip == null || !item.isPlayingSafe())
                    {
                        item.DestroySafe();
                    }
                }
            }
        }

        void UpdateAudioFading()
        {
            // Walks backwards so RemoveAt does not skip the following entry.
            for (int i = audioFadeList.Count - 1; i >= 0; --i)
            {

                FadingAudioSource fader = audioFadeList[i];

                // A fade is dropped as soon as its source stops, even if unfinished;
                // DestroyOnFinish still removes the source in that case.
                if (!fader.Audio.isPlayingSafe() || fader.ProcessFade())
                {
                    audioFadeList.RemoveAt(i);
                    if (fader.DestroyOnFinish)
                    {
                        fader.Audio.DestroySafe();
                    }
                }
            }
        }




        /// <summary>
        /// Removes every fade queued for targetAudio and reports whether there was one; destroy
        /// removes the source even when no fade was found.
        /// </summary>
        public bool StopFade(AudioSource targetAudio, bool destroy = false)
        {
            var success = audioFadeList.RemoveAll(source => source.Audio == targetAudio) > 0;
            if (destroy)
            {

                Utils.DestroyObj(targetAudio, 0.0f);
            }
            return success;
        }



        /// <summary>
        /// Starts fading targetAudio from initialVolume to targteVolume over fadeTime seconds,
        /// playing it if needed. Returns null when soundClass is disabled or an exception is
        /// thrown, and returns targetAudio without a fade when it has no clip.
        /// </summary>
        public AudioSource PlayFade(AudioSource targetAudio, float initialVolume = 0.0f, float targteVolume = 1.0f, float fadeTime = 1.0f, bool stopOnFinished = false, bool destroyOnFinished = false, SoundClass soundClass = SoundClass.Sfx)
        {
            if (!IsSoundClassEnabled(soundClass))
            {
                return null;
            }

            try
            {
                // Replacing any existing fade keeps one fader per source, so two fades never fight
                // over the same volume.
                StopFade(targetAudio, false);
                if (targetAudio.clip)
                {
                    // The start volume is set now so the source does not play at its old volume
                    // until the first ProcessFade.
                    targetAudio.volume = initialVolume;
                    FadingAudioSource fadingAudio = new FadingAudioSource(targetAudio, initialVolume, targteVolume, fadeTime, stopOnFinished, destroyOnFinished);
                    fadingAudio.Play();
                    audioFadeList.Add(fadingAudio);
                }
                return targetAudio;
            }
            catch(Exception)
            {
                //swallow this
                return null;
            }
        }

        /// <summary>
        /// Fades a playing sound out over a fixed 0.25 seconds; offset is passed to
        /// WaitForAudioAndExec together with the clip and does not change the fade length.
        /// </summary>
        public void FadeOutTail(AudioSource targetAudio,
            float offset = 0.25f,
            Action onFadeStarted = null,
            bool stopOnFinished = true,
            bool destroyOnFinished = true)
        {

            // Skipped entirely while sfx are disabled, and the fade itself uses SoundClass.Sfx.
            if (IsSfxEnabled())
            {
                StartCoroutine(this.WaitForAudioAndExec(targetAudio.clip, () =>
                {
                    // The source may have stopped or been destroyed while waiting, in which case
                    // nothing is faded and onFadeStarted is not called.
                    if (targetAudio.isPlayingSafe())
                    {
                        var fadeOutTime = 0.25f;
                        PlayFade(targetAudio, targetAudio.volume, 0.0f, fadeOutTime, stopOnFinished, destroyOnFinished);
                        if (onFadeStarted != null)
                        {
                            onFadeStarted();
                        }
                    }
                }, offset));
            }
        }


        /// <summary>
        /// Linear volume ramp for one AudioSource, timed with Time.time from the moment Play is
        /// called.
        /// </summary>
        private class FadingAudioSource
        {
            public readonly AudioSource Audio;
            public readonly float InitialVolume;
            public readonly float TargetVolume;
            public readonly float FadeTime;

            private bool stopOnFinish;
            /// <summary>
            /// Negative means Play has not run yet, so ProcessFade leaves the volume alone.
            /// </summary>
            private float fadeStartTime = -1.0f;
            public bool DestroyOnFinish { get; private set; }

            public FadingAudioSource(AudioSource audio,
                float initialVolume,
                float targetVolume,
                float fadeTime = 1.0f,
                bool stopOnFinish = false,
                bool destroyOnFinished = false)
            {
                this.Audio = audio;
                this.InitialVolume = initialVolume;
                this.TargetVolume = targetVolume;
                this.FadeTime = fadeTime;
                this.stopOnFinish = stopOnFinish;
                this.DestroyOnFinish = destroyOnFinished;
            }

            public void Play()
            {
                fadeStartTime = Time.time;
                if (!Audio.isPlaying)
                {
                    Audio.Play();
                }
            }

            public bool ProcessFade()
            {
                if (fadeStartTime < 0.0f)
                {
                    return false;
                }

                // A zero or negative fade time snaps to the target and finishes at once, avoiding
                // a division by zero.
                if (this.FadeTime <= 0)
                {
                    Audio.volume = this.TargetVolume;
                    return true;
                }

                // Elapsed time is capped at FadeTime, so f reaches exactly 1. Example: 0 to 0.8
                // over 2 s, 0.5 s in gives f = 0.25 and volume 0.2; from 2 s on f = 1, volume 0.8
                // and the fade reports finished.
                float f = Mathf.Clamp01(Mathf.Clamp(Time.time - fadeStartTime, 0, FadeTime) / FadeTime);
                Audio.volume = Mathf.Lerp(InitialVolume, TargetVolume, f);
                bool isFinished = f == 1.0f;

                if (isFinished && stopOnFinish)
                {
                    Audio.Stop();
                }

                return isFinished;
            }
        }


        /// <summary>
        /// Splits a music key into the file name without extension and whether the path contains
        /// Common/Audio, ignoring case; for example Common/Audio/Theme.ogg gives Theme and true.
        /// </summary>
        public static Pair<string, bool> ParseSoundKey(string key)
        {
            return new Pair<string, bool>(Path.GetFileNameWithoutExtension(key), key.ContainsIgnoreCase("Common/Audio"));
        }

        public bool PlayBackgroundMusic(string musicKey, float volume = -1.0f)
        {
            PSLog.L(CommonLogCategories.AudioManager).Invoke(PSLog.Format(CommonLogCategories.AudioManager, "PlayBackgroundMusic {0}", musicKey));

            //parse sound key
            var parse = ParseSoundKey(musicKey);
            if (string.IsNullOrEmpty(parse.First))
            {
                PSLog.W(CommonLogCategories.AudioManager).Invoke(PSLog.Format(CommonLogCategories.AudioManager, "Can not play a BG music with a null key!"));
                return false;
            }


            bool playMusic = false;
            // A volume of 0 or below means the default background volume, and both volumes are
            // clamped to 0..1. Example: volume -1 with default 0.7 and last volume 0.5 gives
            // newVolume 0.7, so playMusic starts true.
            var newVolume = Mathf.Clamp01((volume > 0) ? volume : DefaultBackgroundVolume);
            var currentVolume = Mathf.Clamp01(backgroundVolume);

            playMusic = (newVolume != currentVolume);


            AudioSource oldSource = null;
            // Local copy so that a failed load leaves the field, backgroundKey and
            // backgroundVolume untouched.
            var bgSource = this.bgSource;


            //load the music clip
            if (!parse.First.Equals(backgroundKey))
            {
                oldSource = this.bgSource;
                bgSource = LoadSound(parse.First, parse.Second, true);
                playMusic = true;
            }

            // A source that exists but is not playing, such as after StopBackgroundMusic, is
            // restarted even with the same key and volume.
            if (bgSource && !bgSource.isPlaying)
            {
                playMusic = true;
            }


            // If loading failed, nothing is played or recorded and the method returns false.
            if (playMusic && bgSource && bgSource.clip)
            {
                if (IsMusicEnabled())
                {
                    // The new track ramps from the last background volume, not from 0, over one
                    // second, while the old one fades out in 0.25 s and is then stopped and
                    // destroyed; an old source without a clip is destroyed directly.
                    PlayFade(bgSource, currentVolume, newVolume, 1.0f, false, false, SoundClass.Music);
                    if (oldSource)
                    {
                        if (oldSource.clip)
                        {
                            PlayFade(oldSource, currentVolume, 0.0f, 0.25f, true, true, SoundClass.Music);
                        }
                        else
                        {
                            Utils.DestroyObj(oldSource, 0.0f);
                        }

                    }
                }
                else
                {
                    // With music off the new source still plays silently, so it is already running
                    // when SetMusicEnabled later fades a playing bgSource back up; the old source
                    // is destroyed.
                    bgSource.volume = 0.0f;
                    bgSource.Play();
                    if (oldSource)
                    {
                        StopFade(oldSource, true);
                    }
                }

                //Keep track of current music clip and volume            
                backgroundVolume = newVolume;
                backgroundKey = parse.First;
                this.bgSource = bgSource;
            }

            // True also when nothing needed to change.
            return bgSource != null;
        }

        public void StopBackgroundMusic()
        {

            // Outside play mode, or before GameClient exists, nothing happens.
            if (Application.isPlaying && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance)
            {
                var shouter = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter;

                if (shouter != null)
                {
                    shouter.EnableMusic(false);
                }

                if (bgSource && bgSource.isPlaying)
                {

                    // The fade stops the source but keeps it and backgroundKey, so the same key
                    // can be restarted; the fade only runs while music is enabled, because
                    // PlayFade checks that class.
                    PlayFade(bgSource, bgSource.volume, 0.0f, 0.25f, true, false, SoundClass.Music);
                    // Resetting the volume makes the next PlayBackgroundMusic fade in from 0.
                    backgroundVolume = 0.0f;
                }
                
            }
        }

        public bool IsBackgroundPlaying()
        {
            return (bgSource != null && bgSource.isPlaying);
        }


        /// <summary>
        /// Loads a new source from the key and plays it, returning whatever LoadSound produced even
        /// when the inner PlaySound declines to play it.
        /// </summary>
        public AudioSource PlaySound(string key, bool common, float volume = -1.0f, bool destroy = true)
        {
            if (!IsSfxEnabled() || string.IsNullOrEmpty(key))
            {
                return null;
            }
            var audioSource = LoadSound(key, common);
            PlaySound(audioSource, volume, destroy);

            return audioSource;
        }

        /// <summary>
        /// Plays a sound that fades from 0 to the requested volume over 0.25 s. With fadeOut,
        /// FadeOutTail later fades and stops it, destroying it if destroy is set; otherwise a
        /// non-looping source is handed to Utils.DestroyObj with the clip length as delay.
        /// </summary>
        public AudioSource PlaySoundFadeIn(string key, bool common, float volume = -1.0f, bool destroy = true, bool fadeOut = false)
        {
            if (!IsSfxEnabled() || string.IsNullOrEmpty(key))
            {
                return null;
            }
            var audioSource = LoadSound(key, common);
            var defaultVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            // Only exactly -1 means the default; every other value is used as given.
            var newVolume = (volume == -1.0f) ? defaultVolume : volume;

            var fadeInDuration = 0.25f;
            PlayFade(audioSource, 0.0f, newVolume, fadeInDuration);
            if (fadeOut)
            {
                FadeOutTail(audioSource, 0.25f, null, true, destroy);
            }
            else if (audioSource != null && destroy && !audioSource.loop)
            {
                Utils.DestroyObj(audioSource, audioSource.clip.length);
            }

            return audioSource;
        }

        /// <summary>
        /// Restarts an existing source at the given volume. A volume of exactly 0, disabled sfx, or
        /// a missing source or clip returns null without playing; -1 means the project default sfx
        /// volume.
        /// </summary>
        public AudioSource PlaySound(AudioSource audioSource, float volume = -1.0f, bool destroy = true)
        {

            if (!IsSfxEnabled() || volume == 0.0f || audioSource.IsNull() || audioSource.clip.IsNull())
            {
                return null;
            }

            var defaultVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            var newVolume = (volume == -1.0f) ? defaultVolume : volume;

            audioSource.Stop();
            audioSource.volume = newVolume;
            audioSource.Play();

            // Non-looping sources are handed to Utils.DestroyObj with the clip length as delay;
            // looping sources are left to the caller.
            if (destroy && !audioSource.loop)
            {
                Utils.DestroyObj(audioSource, audioSource.clip.length);
            }
            return audioSource;

        }


        string GetSoundPath(string key, bool common)
        {
            // Example: key Hit with common false gives the game resource folder combined with
            // Audio and Hit.
            return Utils.CombinePaths((!common) ? gameResourceFolder : commonResourceFolder, AUDIO_FOLDER, key);
        }

        /// <summary>
        /// Every successful call adds a new AudioSource to the manager's GameObject, and the caller
        /// owns it; it is removed only through a destroy delay, a destroying fade, StopFade with
        /// destroy, or the scene-change cleanup once it is not playing.
        /// </summary>
        public AudioSource LoadSoundAbs(string absolutePath,  bool loop = false)
        {
            if (string.IsNullOrEmpty(absolutePath))
            {
                return null;
            }

            // A missing clip is logged and yields null, with no component added.
            var clip = Redirector.LoadResource<AudioClip>(absolutePath);
            if (clip.IsNull())
            {
                PSLog.L(CommonLogCategories.AudioManager).Invoke(PSLog.Format(CommonLogCategories.AudioManager, "No sound found with resource path: {0}", absolutePath));
                return null;
            }

            var audio = gameObject.AddComponent<AudioSource>();
            audio.clip = clip;
            audio.loop = loop;

            return audio;
        }


        public AudioSource LoadSound(string key, bool common, bool loop = false)
        {
            return LoadSoundAbs(GetSoundPath(key, common), loop);
        }


        /*
* 
* LoadSound:
* Loads an audio clip into an AudioSource so that it can be played in the game.
* 
* AudioClip clip: the clip to load.
* 
*/
        public AudioSource LoadSound(AudioClip clip, bool loop = false)
        {
            if (clip.IsNull())
            {
                return null;
            }

            AudioSource audio = this.gameObject.AddComponent<AudioSource>();

            audio.clip = clip;
            audio.loop = loop;

            return audio;
        }

        /// <summary>
        /// Same flow as PlaySound(AudioSource), but it creates its own source from the clip so that
        /// loop can be set before playback.
        /// </summary>
        public AudioSource PlaySound(AudioClip clip, float volume = -1.0f, bool loop = false, bool destroy = true)
        {

            if (!IsSfxEnabled() || volume == 0.0f || clip.IsNull())
            {
                return null;
            }

            var audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.loop = loop;

            var defaultVolume = ProjectSettings.GetInstance().MusicSettings.DefaultSFXVolume;
            var newVolume = (volume == -1.0f) ? defaultVolume : volume;

            audioSource.Stop();
            audioSource.volume = newVolume;
            audioSource.Play();

            if (destroy && !audioSource.loop)
            {
                Utils.DestroyObj(audioSource, audioSource.clip.length);
            }

            return audioSource;
        }
    }
}
