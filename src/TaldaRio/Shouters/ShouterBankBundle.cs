/*
 * A Unity component holding serialized sound-bank data for one bundle. It stores a legacy string
 * dictionary, a hashtable of semicolon-separated entries per key, and boolean flags. Subclasses
 * supply their own bank keys. An owner set at runtime is told when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public abstract class ShouterBankBundle : MonoBehaviour
	{
		[Serializable] public class ShouterBankDictionary : SerializableDictionary < string, string > {}
		[Serializable] public class FlagsDictionary : SerializableDictionary < string, bool > {}

		[SerializeField] public BundleDescriptor Bundle;
		[SerializeField] ShouterBankDictionary shouterBank = new ShouterBankDictionary();
		[SerializeField] SerializableHashtable shouterBankHash = new SerializableHashtable();
		/// <summary>
		/// This is not serialized, so it is null after load until code assigns it.
		/// </summary>
		[NonSerialized] public IShouterBankFromBundle Owner;
		[SerializeField] FlagsDictionary flags = new FlagsDictionary();

		public ShouterBankDictionary ShouterBankLegacy { get { return shouterBank; } }
		public SerializableHashtable ShouterBank { get { return shouterBankHash; } }
		public FlagsDictionary Flags { get { return flags; } }

		public string[] GetKeys()
		{
			List<string> keys = new List<string>();
			keys.AddRange(typeof(CommonShouterKeys).EnumNames());
			// The enum names come first, then the subclass keys, and the whole list is passed
			// through the array `ToLower` extension.
			keys.AddRange(GetBankKeys());
			return keys.ToArray().ToLower();
		}

		protected abstract string[] GetBankKeys();

        public string[] GetBank(string key)
        {
            // A missing key yields an empty array rather than an error.
            if (!ShouterBank.ContainsKey(key)) return new string[0];
            // The entry is split on ";" and empty pieces are dropped, so "a;;b;" gives ["a", "b"].
            return (ShouterBank[key] as string).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        }

        void OnDestroy()
		{
			// The owner is notified only when one has been assigned.
			if (Owner != null)
			{
				Owner.OnBundleDestroyed();
			}
		}
	}
}
