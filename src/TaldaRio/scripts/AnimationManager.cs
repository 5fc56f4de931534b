/*
 * Defines the animation event names and AnimBundle, a component that maps string keys to tk2d
 * sprite animations or Unity clips. The source data comes from a BundleDescriptor. GetBundle uses
 * the assigned one and otherwise falls back to one on the same GameObject; with neither, both
 * animation getters return null. Key lookups match keys with EqualsIgnoreCase. The key array is
 * built from AnimationBank on first use and then reused. On destruction the bundle notifies its
 * Owner, if one was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// These are static fields rather than constants, so their values can be reassigned at runtime.
    /// </summary>
    public static class AnimationConstants
    {
        #region public

        /// <summary>
        /// Event that is sent from animation manager when last animation has finished
        /// </summary>
        public static string MANAGER_NOTIFIES_ANIM_END_2D = "manager.anim.end.2d";
        public static string MANAGER_NOTIFIES_ANIM_END_UNITY = "manager.anim.end.unity";
        #endregion
    }

    #region bundle
    public class AnimBundle : MonoBehaviour
    {
        #region public

        /// <summary>
        /// One serialized bank entry: the key, its tk2d library and clip names, plus an optional
        /// Unity clip and prefab.
        /// </summary>
        [Serializable]
        public class AnimationDefinition
        {
            #region public
            public string AnimationKey;
            public tk2dSpriteAnimation Library;
            public string ClipName;
            public string CollectionName;
            public bool UseUnityAnimation = false;
            public AnimationClip UnityClip = null;
            public GameObject AnimationInstancePrefab = null;

            public bool UseSpriteAnimation = true;

            // Auto sync if anim provides unity clip and this flag
            public bool SyncFrames = true;

            #endregion
        }

        #endregion

        #region public
        [SerializeField]
        public BundleDescriptor Bundle;
        public List<AnimationDefinition> AnimationBank = new List<AnimationDefinition>();

        /// <summary>
        /// Not serialized, so it is empty after loading until code assigns it at runtime.
        /// </summary>
        [NonSerialized]
        public IAnimationBankFromBundle Owner;
        #endregion

        #region private

        /// <summary>
        /// Cache filled by GetKeys; entries added to AnimationBank after the first call are not
        /// picked up.
        /// </summary>
        [NonSerialized]
        private string[] keys = null;
        #endregion

        #region public

        /// <summary>
        /// This method returns when found all things bundle is supposed to have.
        /// </summary>
        /// <returns></returns>
        private BundleDescriptor GetBundle()
        {
            // Unity's overloaded == also treats a destroyed component as null, so a destroyed
            // Bundle falls through to GetComponent.
            if (Bundle == null)
            {
                return GetComponent<BundleDescriptor>();
            }

            return Bundle;
        }
        /// <summary>
        /// Applies to bundle.
        /// </summary>
        public List<tk2dSpriteAnimation> GetSpriteAnimations()
        {
            var bundle = GetBundle();

            if (bundle != null)
            {
                var returnValue = new List<tk2dSpriteAnimation>();
                for (int i = 0; i < bundle.Prefabs.Count; ++i)
                {
                    // Null prefab slots and prefabs without a tk2dSpriteAnimation are skipped, so
                    // the result may be shorter than Prefabs or empty.
                    var anim = bundle.Prefabs[i] == null ? null : bundle.Prefabs[i].GetComponent<tk2dSpriteAnimation>();

                    if (anim != null)
                    {
                        returnValue.Add(anim);
                    }
                }

                return returnValue;
            }

            return null;
        }

        /// <summary>
        /// Applies to bundle.
        /// </summary>
        public List<AnimationClip> GetUnityAnimations()
        {
            var bundle = GetBundle();

            if (bundle != null)
            {
                return bundle.Animations.RemoveDuplicates(true);
            }

            return null;
        }

        public AnimationDefinition GetAnimationDefinition(string animKey)
        {
            // Returns the first entry whose key matches, or null when none matches.
            return AnimationBank.Find((AnimationDefinition d) => {
                return d.AnimationKey.EqualsIgnoreCase(animKey);
            });
        }

        public string[] GetKeys()
        {
            if (keys == null)
            {
                var keysList = new List<string>();
                foreach (var entry in AnimationBank)
                {
                    // Null bank entries are left out, so the key array can be shorter than
                    // AnimationBank.
                    if (entry != null)
                    {
                        keysList.Add(entry.AnimationKey);
                    }
                }

                keys = keysList.ToArray();
            }


            return keys;
        }

        public bool HasKey(string key)
        {
            var keys = GetKeys();
            // Example: with cached keys {"run", "jump"}, HasKey compares against each key in turn
            // with EqualsIgnoreCase and returns true only when some index is found.
            return keys == null ? false : Array.FindIndex(keys, (string k) => k.EqualsIgnoreCase(key)) != -1;
        }
        #endregion

        #region unity
        /// <summary>
        /// The Owner callback runs only when an owner was assigned at runtime.
        /// </summary>
        private void OnDestroy()
        {
            if (Owner != null)
            {
                Owner.OnBundleDestroyed();
            }
        }
        #endregion
    }
    #endregion
}
