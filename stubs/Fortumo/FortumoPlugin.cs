// Stand-in for the Fortumo plug-in (carrier billing): initialised when the game inits it, as the plug-in answers on a device;
// a billing service, so every purchase is declined (answers "failed", never "billed").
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
			Initialized = true;
		}

		public static void MakePurchase(string itemId)
		{
			Debug.Log("Fortumo: purchase of " + itemId + " declined");
			if (onResult != null)
			{
				onResult("failed");
			}
		}
	}
}
