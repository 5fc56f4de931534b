/*
 * A Hashtable marked [Serializable]; it adds no members to its base.
 */
using System;
using System.Collections;

namespace TaldaRio
{
	[Serializable]
	public class SerializableHashtable : Hashtable
	{
	}
}
