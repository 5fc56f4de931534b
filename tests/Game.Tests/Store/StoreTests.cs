using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using GameServer;
using TaldaRio;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Xunit;

namespace Game.Tests.Store
{
	public class StoreTests
	{
		const string Sku = "bingo.coins.1";

		// Logged in with the store's billing ready (its products from devicePayments, a price listed for Sku).
		static Account LogInWithStore(GameRun run)
		{
			// The price is set before login, ahead of the store initialisation awaited below.
			UnityPurchasing.SetTestPrice(Sku, 0.99m, "GBP");
			Account account = Connection.LoginTests.LogIn(run);
			Assert.True(run.RunUntil(() => StoreController.IsInitialized));
			return account;
		}

		// The coins store opened as the lobby's buy button opens it; the band of Sku bought with a touch.
		static void BuyFromStore(GameRun run)
		{
			GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
			Assert.True(run.RunUntil(() => GameRun.Find<StoreBandWidget>() != null));
			// Exactly one band must carry the price set for Sku.
			var band = UnityEngine.Object.FindObjectsOfType<StoreBandWidget>().Single(b => b.GetChildLabel("LabelPrice").text == "0.99 GBP");
			var button = band.GetComponent<Button>();
			// The handler is invoked directly rather than through a click.
			button.OnTouched(button);
		}

		// Logged in, then gifts of bingo cards held by the server, told by the lobby ping.
		static Account LogInWithGifts(GameRun run, params int[] cards)
		{
			Account account = Connection.LoginTests.LogIn(run);
			lock (run.Server.State.Sync)
			{
				foreach (int n in cards)
					GameServer.Store.Give(run.Server.State, account, "bingo.card.gift", n, null);
			}
			GameClient.Instance.SendLobbyPing();
			return account;
		}

		static string PopupErrorText()
		{
			// Null when no error popup is open.
			return GameRun.Find<PopupError>()?.GetChildLabel("LabelText").text;
		}

		[Fact]
		public void DeclinedPurchaseShowsTheFailureAndCreditsNothing()
		{
			using (var run = new GameRun())
			{
				Account account = LogInWithStore(run);
				BuyFromStore(run);
				string failed = Locales.Instance.Get("PopupError.PurchaseGenericFailed");
				Assert.True(run.RunUntil(() => PopupErrorText() == failed));
				lock (run.Server.State.Sync)
				{
					// 5000 is the account's coins at login; a failed purchase leaves them
					// unchanged.
					Assert.Equal(5000, account.Coins);
					// The client never reached the payment endpoint.
					Assert.DoesNotContain(run.Server.Web.Requests, r => r == "/api/payment/google/bingo/");
				}
			}
		}

		// Paid by the test's own store key: the receipt passes the app's check and the server's, the pack is credited once.
		[Fact]
		public void PaidPurchaseIsVerifiedAndCreditedOnce()
		{
			// One key signs the receipts. Its public half is what both the app's check and the
			// server's check verify against.
			using (var rsa = RSA.Create(2048))
			using (var run = new GameRun())
			{
				try
				{
					// These are static hooks, reset in finally so later tests get the declining
					// billing again.
					UnityPurchasing.TestPaysPurchases = true;
					UnityPurchasing.TestStoreKey = rsa;
					GooglePlayTangle.TestKey = rsa.ExportSubjectPublicKeyInfo();
					lock (run.Server.State.Sync)
					{
						run.Server.State.StoreKeys["google"] = rsa.ExportSubjectPublicKeyInfo();
					}
					Account account = LogInWithStore(run);
					var receipts = new List<PaymentReceipt>();
					StoreController.Instance.OnStorePurchase += (result, receipt) => receipts.Add(receipt);
					BuyFromStore(run);
					string completed = Locales.Instance.Get("PopupError.PurchaseGenericCompleted");
					// 15000 is the 5000 held at login plus the 10000 of the pack.
					Assert.True(run.RunUntil(() => PopupErrorText() == completed && GameClient.Instance.Player.UserVariables.Coins == 15000));

					// The same receipt sent again is not credited again.
					PaymentReceipt paid = receipts.Single();
					var form = new FormUrlEncodedContent(new Dictionary<string, string>
					{
						{ "data", paid.Receipt }, { "idUser", account.Id.ToString() }, { "transactionId", paid.TransactionID }
					});
					// Posts the same receipt and transaction id straight to the endpoint the
					// client uses; .Result blocks until the answer arrives.
					string again = new HttpClient().PostAsync(run.Server.WebUrl + "/api/payment/google/bingo/", form).Result.Content.ReadAsStringAsync().Result;
					// A transaction already credited is answered with credited false.
					Assert.Contains("\"credited\":false", again);
					lock (run.Server.State.Sync)
					{
						Assert.Equal(15000, account.Coins);
					}
				}
				finally
				{
					UnityPurchasing.TestPaysPurchases = false;
					UnityPurchasing.TestStoreKey = null;
					GooglePlayTangle.TestKey = null;
				}
			}
		}

		// A discounted pack's band: its price cut to the nearest round figure, the rest shown as given (55,000 coins at 10%).
		[Fact]
		public void DiscountedBandShowsTheRoundedPriceAndTheGivenCoins()
		{
			using (var run = new GameRun())
			{
				Connection.LoginTests.LogIn(run);
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
				// Waits until all three bands are built before reading them.
				Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectsOfType<StoreBandWidget>().Length == 3));
				var bands = UnityEngine.Object.FindObjectsOfType<StoreBandWidget>().Select(b => b.GetChildLabel("NormalValuePanel/LabelValue").text + " " + b.GetChildLabel("LabelFreeValue").text);
				// Each entry is the value and free labels joined by a space: 10% of 50,000 gives
				// 5,000.
				Assert.Contains("50,000 + 5,000", bands);
			}
		}

		// With the server's flag on, the lobby's special offer shows its pack; its touch begins the purchase, declined by the billing stand-in.
		[Fact]
		public void SpecialOfferShowsItsPackAndBeginsItsPurchase()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.SpecialOffer = true;
				}
				LogInWithStore(run);
				WidgetSpecialOffer offer = null;
				// The cost label is checked in the same wait as the widget, so the widget is found
				// with its pack filled in.
				Assert.True(run.RunUntil(() => (offer = GameRun.Find<WidgetSpecialOffer>()) != null && offer.GetChildLabel("WidgetCostLabel").text == "1.99 GBP"));
				Assert.Equal("25000", offer.GetChildLabel("WidgetRewardLabel").text);
				// The welcome popups over the lobby closed, as the player would.
				run.WaitForPopup<PopupError>(seconds: 3);
				Program.Click("LobbyScene/WidgetSpecialOffer/ButtonOffer");
				string failed = Locales.Instance.Get("PopupError.PurchaseGenericFailed");
				Assert.True(run.RunUntil(() => PopupErrorText() == failed));
			}
		}

		// With BoaCompra among the payment methods, a band's touch asks how to pay; BoaCompra opens its checkout form in the web view.
		[Fact]
		public void BoaCompraChosenOpensItsCheckoutInTheWebView()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.BoaCompra = true;
				}
				LogInWithStore(run);
				BuyFromStore(run);
				var choice = run.WaitForPopup<PopupPaymentMethod>();
				// Option 2 is the one labelled BoaCompra.
				Assert.Equal("BoaCompra", choice.GetChildButton("ButtonOption2").GetChildLabel("Label").text);
				var boaCompra = choice.GetChildButton("ButtonOption2");
				boaCompra.OnTouched(boaCompra);
				UniWebView view = null;
				Assert.True(run.RunUntil(() => GameRun.Find<PopupBoacompraWebview>() != null && (view = GameRun.Find<UniWebView>())?.Url != null));
				Assert.Equal(run.Server.WebUrl + "/boacompra/payment", view.Url);
				// The price 0.99 is posted as 99 hundredths.
				Assert.Contains("amount=99", view.PostData);
			}
		}

		// Fortumo enabled: the store shows its Fortumo button; carrier billing declines the purchase, the game says so and credits nothing.
		[Fact]
		public void FortumoPurchaseIsDeclinedAndCreditsNothing()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.Fortumo = true;
				}
				Account account = LogInWithStore(run);
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupStore>() != null));
				var fortumo = GameRun.Find<PopupStore>().GetChildButton("ButtonBuyFortumo");
				// activeInHierarchy checks that the button is shown, not just active on itself.
				Assert.True(fortumo.gameObject.activeInHierarchy);
				fortumo.OnTouched(fortumo);
				Assert.True(run.RunUntil(() => PopupErrorText() == Locales.Instance.Get("PopupError.PurchaseGenericFailed")));
				lock (run.Server.State.Sync)
				{
					Assert.Equal(5000, account.Coins);
				}
			}
		}

		// Offerwalls on: the store shows its TrialPay button, whose touch opens the TrialPay wall for the player (no offers there).
		[Fact]
		public void TrialPayButtonOpensTheOfferWall()
		{
			using (var run = new GameRun())
			{
				Account account = Connection.LoginTests.LogIn(run);
				GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
				Assert.True(run.RunUntil(() => GameRun.Find<PopupStore>() != null));
				var logs = new List<string>();
				UnityEngine.Application.LogCallback record = (text, trace, type) => logs.Add(text);
				// The log handler is removed in finally so it does not outlive this test.
				UnityEngine.Application.logMessageReceived += record;
				try
				{
					var trialPay = GameRun.Find<PopupStore>().GetChildButton("ButtonBuyTrialPay");
					Assert.True(trialPay.gameObject.activeInHierarchy);
					trialPay.OnTouched(trialPay);
					// The wall's outcome is seen only in the log, matched as the exact text with
					// the player's id.
					Assert.True(run.RunUntil(() => logs.Contains("TrialPay: no offers for freeCoinsButton (sid " + account.Id + "), the wall stays closed")));
				}
				finally
				{
					UnityEngine.Application.logMessageReceived -= record;
				}
			}
		}

		// The power-ups popup as its lobby button opens it: buying Coins x2 with coins charges it and adds it; using it puts it in use.
		[Fact]
		public void BuyingAPowerUpChargesItsPriceAndAddsIt()
		{
			using (var run = new GameRun())
			{
				Account account = Connection.LoginTests.LogIn(run);
				GameController.Instance.CurrentScene.RequestPowerUpItems();
				Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectsOfType<PowerUpWidget>().Length == 2));
				var card = UnityEngine.Object.FindObjectsOfType<PowerUpWidget>().Single(w => w.GetChildLabel("LabelTitle").text == "Coins x2");
				var buy = card.GetChildButton("ButtonCoins");
				buy.OnTouched(buy);
				// 4000 is the 5000 held at login less the 1000 charged for the power-up.
				Assert.True(run.RunUntil(() => card.GetChildLabel("LabelAmount").text == "1" && GameClient.Instance.Player.UserVariables.Coins == 4000));
				lock (run.Server.State.Sync)
				{
					Assert.Equal("Coins x2", account.Inventory.Single().Item.Title);
				}

				var use = card.GetChildButton("ButtonUse");
				use.OnTouched(use);
				// Using it gives the player the lobby coin multiplier.
				Assert.True(run.RunUntil(() => GameClient.Instance.Player.FindBenefit(Benefit.BenefitDesc.LobbyMultiplicatorCoins) != null));
				lock (run.Server.State.Sync)
				{
					Assert.True(account.Inventory.Single().InUse);
				}
			}
		}

		// Two gifts in the inbox: one row's delete button, then "Delete all", each removes its message once and declines its gift on the server.
		[Fact]
		public void DeletedGiftMessagesDeclineTheirGifts()
		{
			using (var run = new GameRun())
			{
				Account account = LogInWithGifts(run, 3, 2);
				var inbox = PriroVio.PSPluginController.Instance.InboxController;
				Assert.True(run.RunUntil(() => inbox.MessageList.Count == 2));
				int removals = 0;
				// Subscribed after both messages arrived, so only removals are counted.
				inbox.OnMessageRemoved += (i, m) => removals++;
				// The gift dialogs closed unanswered, as the player would.
				run.WaitForPopup<PopupError>(seconds: 3);
				Program.Click("LobbyScene/ButtonInbox");
				// Touched once its intro has brought it in.
				Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectsOfType<PriroVio.WidgetMessageBar>().Length == 2
					&& GameRun.Find<PriroVio.PopupInbox>().transform.position == UnityEngine.Vector3.zero));
				Program.Click("PopupInbox/ScrollHolder/WidgetMessageBar0/ButtonDelete");
				Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return account.Gifts.Count == 1; } }));
				Assert.Equal(1, removals);
				// Deleting a gift's message opens no gift dialog.
				Assert.Null(GameRun.Find<PopupSystem>());

				Program.Click("PopupInbox/ButtonDeleteAll");
				// Delete all asks for confirmation first.
				Program.Click("PopupGeneric/ButtonAccept");
				Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return account.Gifts.Count == 0; } }));
				// Delete all removed only the one message left, bringing the count to two.
				Assert.Equal(2, removals);
				Assert.Empty(GameController.Instance.GiftController.PendingGifts);
			}
		}

		// A gift the server holds: the lobby ping tells its count, store.gifts brings it, its dialog accepts it.
		[Fact]
		public void GiftAcceptedAddsItsContentAndLeavesTheList()
		{
			using (var run = new GameRun())
			{
				Account account = LogInWithGifts(run, 3);
				// The dialog title carries the gift's count: three cards give " (x3)".
				string title = Locales.Instance.Get("Gifts.Title.bingo.card.gift") + " (x3)";
				var gift = run.WaitForPopup<PopupSystem>(p => p.GetChildLabel("LabelTitle").text == title);
				Assert.NotNull(gift);
				var accept = gift.GetChildButton("ButtonBuy");
				accept.OnTouched(accept);
				Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return account.Gifts.Count == 0; } }));
				lock (run.Server.State.Sync)
				{
					// The three cards of the gift are credited to the account.
					Assert.Equal(3, account.GiftCards);
				}
				Assert.Empty(GameController.Instance.GiftController.PendingGifts);
			}
		}
	}
}
