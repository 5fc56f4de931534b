using System.Collections;

namespace TaldaRio
{
	public static class JsonUtils
	{
		// JSON merge patch (RFC 7386): objects merge recursively, null removes the key, anything else replaces.
		public static void Patch(Hashtable target, Hashtable patch)
		{
			if (target == null || patch == null)
				return;
			foreach (DictionaryEntry entry in patch)
			{
				var patchHash = entry.Value as Hashtable;
				var targetHash = target[entry.Key] as Hashtable;
				if (entry.Value == null)
					target.Remove(entry.Key);
				else if (patchHash != null && targetHash != null)
					Patch(targetHash, patchHash);
				else
					target[entry.Key] = entry.Value;
			}
		}
	}
}
