// Stand-in for the Fortumo plug-in (carrier billing, Android only): never initialised on this platform; a purchase answers "failed".
using System;
using UnityEngine;

namespace Fortumo
{
	public static class FortumoPlugin
	{
		static Action<string> onResult;

		public static bool Initialized { get; private set; }

		public static void InitFortumo(Action<string> callback)
		{
			onResult = callback;
		}

		public static void MakePurchase(string itemId)
		{
			Debug.Log("Fortumo: carrier billing is not available, purchase of " + itemId + " failed");
			if (onResult != null)
			{
				onResult("failed");
			}
		}
	}
}
