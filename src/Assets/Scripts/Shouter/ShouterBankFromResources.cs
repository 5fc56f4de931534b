namespace TaldaRio
{
    using System.Collections.Generic;
    using TaldaRio.Extensions;
    using UnityEngine;

    /// <summary>
    /// Bank that loads its clips from resource path.
    /// </summary>
    public abstract class ShouterBankFromResources : ShouterBank
    {
        protected override bool InitBank()
        {
            return true;
        }

        protected override List<AudioClip> BankGetClips()
        {
            return new List<AudioClip>();
        }

        protected override void CleanupBank()
        {
            this.soundBank.Clear();
        }

        protected override void CleanupShout(string shout)
        {
            this.soundBank.Remove(shout);
        }

        protected abstract bool IsGameBank();

        /// <summary>
        /// Defined Sound bank, shared across from all sounds with the same Shout key.
        /// </summary>
        private Dictionary<string, List<string>> soundBank = new Dictionary<string, List<string>>();

        /// <summary>
        /// Adds an event to the bank.
        /// </summary>
        /// <param name="shout">Shout. (internally lower-cased)</param>
        /// <param name="resources">Resources.</param>
        /// <param name="prefix">Prefix.</param>
        public void AddToBank(System.Enum shout, List<string> resources, string prefix = null)
        {
            AddToBank(shout.Name(true, true), resources, prefix);
        }

        /// <summary>
        /// Adds an event to the bank.
        /// </summary>
        /// <param name="shout">Shout. (internally lower-cased)</param>
        /// <param name="resources">Resources.</param>
        /// <param name="prefix">Prefix.</param>
        public void AddToBank(string shout, List<string> resources, string prefix = null)
        {
            shout = shout.ToLowerInvariant();
            if (!this.soundBank.ContainsKey(shout))
            {
                this.soundBank[shout] = new List<string>();
            }

            if (!string.IsNullOrEmpty(prefix))
            {
                resources.AppendPrefix(prefix);
            }

            this.soundBank[shout].AddRange(resources);
        }

        protected override string[] GetBankKeys()
        {
            return new List<string>(this.soundBank.Keys).ToArray();
        }

        protected override bool HasBankShout(string shout)
        {
            return this.soundBank.ContainsKey(shout) && this.soundBank[shout].Count > 0;
        }

        protected override AudioSource BankShout(string shout)
        {
            string soundPath = this.GetSoundResourcePathRandom(shout);
            Pair<string, bool> soundPair = AudioManager.ParseSoundKey(soundPath);
            return AudioManager.Instance.PlaySound(soundPair.First, soundPair.Second);
        }

        protected override AudioSource BankShout(string shout, int index)
        {
            string soundPath = this.GetSoundResourcePath(shout, index);
            Pair<string, bool> soundPair = AudioManager.ParseSoundKey(soundPath);
            return AudioManager.Instance.PlaySound(soundPair.First, soundPair.Second);
        }

        protected override AudioSource BankShoutLoop(string shout)
        {
            string soundPath = this.GetSoundResourcePathRandom(shout);
            if (string.IsNullOrEmpty(soundPath))
            {
                return null;
            }

            var audio = AudioManager.Instance.LoadSoundAbs(soundPath, false);
            AudioManager.Instance.PlaySound(audio);
            return audio;
        }

        protected override AudioSource BankLoadShout(string shout, bool loop)
        {
            string soundPath = this.GetSoundResourcePathRandom(shout);
            if (string.IsNullOrEmpty(soundPath))
            {
                return null;
            }

            return AudioManager.Instance.LoadSoundAbs(soundPath, loop);
        }

        /// <summary>
        /// Gets the sound resource path for shouts by random selection from available resources
        /// </summary>
        /// <returns>The sound resource path random.</returns>
        /// <param name="shout">Shout.</param>
        protected virtual string GetSoundResourcePathRandom(string shout)
        {
            if (!this.soundBank.ContainsKey(shout) || this.soundBank[shout] == null)
            {
                return string.Empty;
            }

            List<string> list = this.soundBank[shout];
            return list.Count <= 0 ? string.Empty : this.GetSoundResourcePath(shout, Random.Range(0, list.Count));
        }

        /// <summary>
        /// Gets the sound resource path for a shout specific index of a shout resource path list.
        /// </summary>
        /// <returns>The sound resource path.</returns>
        /// <param name="shout">Shout.</param>
        /// <param name="index">Index.</param>
        protected virtual string GetSoundResourcePath(string shout, int index)
        {
            return (!this.soundBank.ContainsKey(shout) || this.soundBank[shout] == null || this.soundBank[shout].Count <= 0 ||
                !this.soundBank[shout].InRange(index)) ? string.Empty : string.Format("{0}/Audio/{1}", ProjectSettings.GetResourceFolder(!this.IsGameBank()), this.soundBank[shout][index]);
        }
    }
}
