namespace TaldaRio
{
    using System.Collections.Generic;
    using TaldaRio.Extensions;
    using UnityEngine;

    /// <summary>
    /// Shouter bank.
    ///
    /// A Bank acts as a Facade/data provider for a specific amount of audio clips through a predefined easy to use API.
    /// Multiple Shouters can Init and use the same Bank.
    ///
    /// A Bank provides a defined interface, each bank loads its clips from a specific source.
    /// </summary>
    public abstract class ShouterBank
    {
        /// <summary>
        /// Gets the last index.
        /// </summary>
        /// <value>
        /// The last chosen index.
        /// </value>
        public int LastIndex { get; private set; }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>
        /// The owning shouter.
        /// </value>
        public IShouter Owner { get; private set; }

        /// <summary>
        /// Cache for the keys from this shouter - get keys creates a new array otherwise each time.
        /// </summary>
        private string[] keyCache = new string[]
        {
        };

        /// <summary>
        /// Initialization of this bank, once per shouter
        /// </summary>
        /// <returns>If initialization was a success or not.</returns>
        /// <param name="owner">The owning shouter.</param>
        /// <remarks>If a shouter wants to use the bank it must be Init-ed first</remarks>
        public bool Init(IShouter owner)
        {
            this.Owner = owner;
            if (this.InitBank())
            {
                this.CleanKeyCache();
                return true;
            }

            return false;
        }

        protected abstract bool InitBank();

        /// <summary>
        /// Cleanup this bank
        /// </summary>
        public void Cleanup()
        {
            this.CleanupBank();
            this.CleanKeyCache();
            this.Owner = null;
        }

        protected abstract void CleanupBank();

        protected abstract void CleanupShout(string shout);

        /// <summary>
        /// Suffled (Random) shout event.
        /// </summary>
        /// <returns>The played audio source.</returns>
        /// <param name="shout">Shout.</param>
        /// <param name="onFinished">on finished callback, called when audio is completed.</param>
        public AudioSource Shout(string shout, System.Action onFinished = null)
        {
            return this.WrapWithOnFinished(this.BankShout(shout.ToLowerInvariant()), onFinished);
        }

        /// <summary>
        /// Shout an event.
        /// </summary>
        /// <returns>The played audio source.</returns>
        /// <param name="shout">Shout.</param>
        /// <param name="index">Index.</param>
        /// <param name="onFinished">on finished callback, called when audio is completed.</param>
        public AudioSource Shout(string shout, int index, System.Action onFinished = null)
        {
            return this.WrapWithOnFinished(this.BankShout(shout.ToLowerInvariant(), index), onFinished);
        }

        /// <summary>
        /// Shouts an event as a loop, inited randomly from the bank.
        /// </summary>
        /// <returns>The loop audio source.</returns>
        /// <param name="shout">Shout.</param>
        public AudioSource ShoutLoop(string shout)
        {
            return this.BankShoutLoop(shout.ToLowerInvariant());
        }

        protected abstract UnityEngine.AudioSource BankShout(string shout);

        protected abstract UnityEngine.AudioSource BankShout(string shout, int index);

        protected abstract UnityEngine.AudioSource BankShoutLoop(string shout);

        public string[] GetKeys()
        {
            if (this.keyCache == null || this.keyCache.Length == 0)
            {
                this.keyCache = this.GetBankKeys().ToLower();
            }

            return this.keyCache;
        }

        protected abstract string[] GetBankKeys();

        public void CleanKeyCache()
        {
            System.Array.Resize(ref this.keyCache, 0);
        }

        public List<string> Ls(params string[] elements)
        {
            List<string> rc = new List<string>();
            rc.AddRange(elements);
            return rc;
        }

        private AudioSource WrapWithOnFinished(AudioSource s, System.Action onFinished = null)
        {
            try
            {
                if (onFinished != null && AudioManager.Instance != null && s != null && s.clip != null)
                {
                    AudioManager.Instance.StartCoroutine(AudioManager.Instance.Chain(s.clip.length.WaitForSeconds(), onFinished.Do()));
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            return s;
        }

        public bool HasShout(string shout)
        {
            return this.HasBankShout(shout.ToLowerInvariant());
        }

        protected abstract bool HasBankShout(string shout);

        public AudioSource LoadShout(string shout, bool loop)
        {
            return this.BankLoadShout(shout.ToLowerInvariant(), loop);
        }

        protected abstract AudioSource BankLoadShout(string shout, bool loop);

        public List<AudioClip> GetClips()
        {
            return this.BankGetClips();
        }

        protected abstract List<AudioClip> BankGetClips();

        protected void CleanupShout(System.Enum shout)
        {
            this.CleanupShout(shout.Name(true, true));
        }
    }
}
