using System;
using System.Collections;
using TaldaRio.Extensions;
using TaldaRio.Scripts.Popups;

namespace TaldaRio
{
	// The "payment.pack" and "minigame" campaign commands.
	public static partial class CampaignCommandProcessor
	{
		// Buys the campaign's pack (its platform product "paymentUid", as the campaign packs name it).
		private static void ProcessPayment(Hashtable content, Hashtable data)
		{
			string sku = content.GetString("paymentUid", string.Empty);
			if (string.IsNullOrEmpty(sku))
				return;
			if (_onStarterpackPurchased == null)
				_onStarterpackPurchased = onStarterpackPurchased;
			StoreController.Instance.BeginPurchase(PlatformPayments.Instance, new PlatformPayments.GenericProduct(sku), _onStarterpackPurchased);
		}

		// Opens the minigame web view of the given type ("MiniGamePopup" when none is given).
		private static void ProcessMinigame(Hashtable content, Hashtable data)
		{
			PopupMiniGameWebview.MinigameType type;
			if (!Enum.TryParse(content.GetString("type", string.Empty), true, out type))
				type = PopupMiniGameWebview.MinigameType.MiniGamePopup;
			GameController.GetCurrentScene().OpenPopup<PopupMiniGameWebview>(p => p.Init(type));
		}
	}
}
