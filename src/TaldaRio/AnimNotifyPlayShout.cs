/*
 * On trigger, asks the game client's shouter for the shout, looped or once, and keeps the returned
 * AudioSource. StopShout ends a loop through the shouter by name, or stops the kept source.
 */
using UnityEngine;

namespace TaldaRio
{
	/// <summary>Plays a shout of the game's shouter (looped when Loop is set).</summary>
	public class AnimNotifyPlayShout : AnimNotify
	{
		public string Shout;
		public bool Loop;

		private AudioSource source;

		private static IShouter GetShouter()
		{
			var client = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
			return client != null ? client.Shouter : null;
		}

		protected override void OnTiggerNotify()
		{
			var shouter = GetShouter();
			if (shouter == null || string.IsNullOrEmpty(Shout))
			{
				return;
			}

			source = Loop ? shouter.ShoutLoop(Shout) : shouter.Shout(Shout);
		}

		public void StopShout()
		{
			var shouter = GetShouter();
			if (Loop && shouter != null)
			{
				shouter.StopShoutLoop(Shout);
			}
			else if (source != null)
			{
				source.Stop();
			}

			// Cleared in both cases, so a one-shot source is not stopped twice.
			source = null;
		}
	}
}
