/*
 * Implements a bank whose clips come from a loaded bundle component. The constructor links bank
 * and bundle in both directions. InitBank turns each bundle key's clip names into a per-key clip
 * cache and a deduplicated clip list. The shout methods then pick a clip from that cache, load it
 * into an AudioSource through the audio manager and play it. Static factories load the bundle
 * component by name and build T through reflection, passing the component as its only constructor
 * argument.
 */
namespace TaldaRio
{
    using System;
    using System.Collections.Generic;
    using TaldaRio.Extensions;
    using UnityEngine;

    /// <summary>
    /// Bank that gets its content from bundles.
    /// </summary>
    public class ShouterBankFromBundle<T> : ShouterBank, IShouterBankFromBundle where T : class
    {
        /// <summary>
        /// Gets or sets the bundle.
        /// </summary>
        /// <value>The bundle.</value>
        public ShouterBankBundle Bundle { get; private set; }

        public ShouterBankFromBundle(ShouterBankBundle bundle)
        {
            this.Bundle = bundle;
            // Giving the bundle this bank as its owner is what lets the bundle reach back to the
            // bank, for example to trigger OnBundleDestroyed.
            this.Bundle.Owner = this;
        }

        protected override bool InitBank()
        {
            if (this.Bundle == null)
            {
                PSLog.E(CommonLogCategories.Shouter, true)(PSLog.Format(CommonLogCategories.Shouter, "Can not init bank from bundle if no bundle has been provided!"));
                return false;
            }

            if (this.Bundle.Bundle == null || this.Bundle.Bundle.Audios == null || this.Bundle.Bundle.Audios.Count == 0)
            {
                PSLog.W(CommonLogCategories.Shouter, true)(PSLog.Format(CommonLogCategories.Shouter, "Can not init bank from bundle that has no audios!"));
                return false;
            }

            // Keys come through the base GetKeys cache, which fills itself from GetBankKeys; the
            // base Init clears that cache again once this method returns true.
            string[] keys = this.GetKeys();
            for (int i = 0; i < keys.Length; ++i)
            {
                string[] bank = this.Bundle.GetBank(keys[i]);

                if (bank != null && bank.Length > 0)
                {
                    // An existing list is reused, so a second Init without CleanupBank appends the
                    // same clips again to that key's list.
                    if (!this.audioCache.ContainsKey(keys[i]))
                    {
                        this.audioCache[keys[i]] = new List<AudioClip>();
                    }

                    for (int j = 0; j < bank.Length; ++j)
                    {
                        var audio = this.Bundle.Bundle.FindAudio(bank[j]);
                        // Names the bundle cannot resolve are skipped without a log. A key whose
                        // names all fail ends with an empty list, and HasBankShout reports false
                        // for it.
                        if (audio != null)
                        {
                            this.audioCache[keys[i]].Add(audio);
                            this.ClipList.AddUnique(audio);
                        }
                    }
                }
            }

            // Success only depends on the bundle having audios; it holds even if no key produced a
            // clip.
            return true;
        }

        protected override List<AudioClip> BankGetClips()
        {
            return this.ClipList;
        }

        protected override void CleanupBank()
        {
            if (this.Bundle != null)
            {
                // The cache is emptied before the bundle is unloaded. With no bundle, nothing is
                // cleared.
                this.audioCache.Clear();
                AssetBundleManager.UnLoadAssetBundleStatic(this.Bundle.Bundle);
            }
        }

        protected override void CleanupShout(string shout)
        {
            this.audioCache.Remove(shout);
        }

        /// <summary>
        /// Event handler when the bundle gets destroyed
        /// </summary>
        public virtual void OnBundleDestroyed()
        {
            if (this.Owner != null)
            {
                this.Owner.UnregisterBank(this);
            }
        }

        //// ***************************** Impl of ShouterBank ********************************

        /// <summary>
        /// Audio cache.
        /// </summary>
        private Dictionary<string, List<AudioClip>> audioCache = new Dictionary<string, List<AudioClip>>();

        /// <summary>
        /// The clip list.
        /// </summary>
        public List<AudioClip> ClipList = new List<AudioClip>();

        // From ShouterBank

        protected override string[] GetBankKeys()
        {
            return this.Bundle == null ? new string[]
            {
            } : this.Bundle.GetKeys();
        }

        protected override bool HasBankShout(string key)
        {
            // A key that is present but has an empty list counts as not shoutable.
            return this.audioCache.ContainsKey(key) && this.audioCache[key].Count > 0;
        }

        protected override AudioSource BankShout(string shout)
        {
            AudioSource clip = this.GetSoundRandom(shout);
            return AudioManager.Instance.PlaySound(clip);
        }

        protected override AudioSource BankShout(string shout, int index)
        {
            AudioSource clip = this.GetSound(shout, index);
            return AudioManager.Instance.PlaySound(clip);
        }

        protected override AudioSource BankShoutLoop(string shout)
        {
            // Setting loop after loading but before PlaySound makes the source loop from its first
            // play; a missing or empty key returns null without playing.
            AudioSource source = this.GetSoundRandom(shout);
            if (source == null)
            {
                return null;
            }

            source.loop = true;
            return AudioManager.Instance.PlaySound(source);
        }

        protected virtual AudioSource GetSoundRandom(string shout)
        {
            List<AudioClip> list = (!this.audioCache.ContainsKey(shout)) ? null : this.audioCache[shout];
            // The integer Random.Range excludes its upper bound, so for three clips it picks index
            // 0, 1 or 2. Each call loads a new AudioSource for the chosen clip.
            return (list != null && list.Count != 0) ? AudioManager.Instance.LoadSound(list[UnityEngine.Random.Range(0, list.Count)]) : null;
        }

        protected virtual AudioSource GetSound(string shout, int index)
        {
            List<AudioClip> list = (!this.audioCache.ContainsKey(shout)) ? null : this.audioCache[shout];
            // For a three-clip list, index 3 fails the InRange check and yields null instead of
            // throwing.
            return (list == null || list.Count == 0 || !list.InRange(index)) ? null : AudioManager.Instance.LoadSound(list[index]);
        }

        protected override AudioSource BankLoadShout(string shout, bool loop)
        {
            // Unlike BankShoutLoop, the source is only loaded and configured, not played; the
            // caller decides when to play it.
            var audio = this.GetSoundRandom(shout);
            if (audio == null)
            {
                return null;
            }

            audio.loop = loop;
            return audio;
        }

        /// <summary>
        /// Create instance of this class with a given bank name
        /// </summary>
        /// <param name="BankName">Bank name.</param>
        /// <param name="loadAll">If set to <c>true</c> load all.</param>
        public static T CreateOrNull(string BankName, bool loadAll = true)
        {
            // Looks up the ShouterBankBundle component on the main asset of the named bundle; null
            // means the bundle or component could not be loaded.
            Component comp = AssetBundleManager.Instance.LoadComponentFromMainAsset(typeof(ShouterBankBundle), BankName, loadAll);
            if (comp != null)
            {
                try
                {
                    // T needs a public constructor taking the component. A missing constructor or
                    // a failed cast is logged, and the method falls through to null.
                    return (T)Activator.CreateInstance(typeof(T), new object[] { comp });
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return null;
        }

        public static T CreateOrNull(AssetBundleManager.BundleConfig bundle, bool loadAll = true)
        {
            return CreateOrNull(bundle.GetName(), loadAll);
        }

        public static List<T> CreateBanksFromMasterBundle(AssetBundleManager.MasterBundleConfig masterBundle, string collectionId)
        {
            List<AssetBundleManager.BundleConfig> bundleList = masterBundle.GetBundlesFromCollection(collectionId);
            // An unknown collection gives an empty list rather than null.
            return bundleList != null ? CreateBanksFromBundleList(bundleList) : new List<T>();
        }

        public static List<T> CreateBanksFromBundleList(List<AssetBundleManager.BundleConfig> bundleList)
        {
            List<T> rc = new List<T>();

            if (bundleList != null)
            {
                for (int i = 0; i < bundleList.Count; i++)
                {
                    // Bundles that fail to load are dropped, so the result can be shorter than the
                    // input while keeping its order.
                    T bank = CreateOrNull(bundleList[i]);
                    if (bank != null)
                    {
                        rc.Add(bank);
                    }
                }
            }

            return rc;
        }
    }
}
