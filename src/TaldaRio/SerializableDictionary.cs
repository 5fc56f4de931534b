/*
 * A Dictionary marked [Serializable]; it adds no members to its base.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
	[Serializable]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
