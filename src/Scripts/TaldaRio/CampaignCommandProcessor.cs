/*
 * Turns campaign commands, identified by a name string with content and data hashtables, into
 * client actions. ProcessCommand first logs the call, then maps the name through a lazily built
 * table to a handler. Each handler reads its parameters from content and sometimes from data, and
 * calls into the GameClient or GameController singletons, the theme manager or the link utilities.
 * Unknown or null names are logged and then ignored. Several handlers have empty bodies or only
 * log, so their commands do nothing beyond the log line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;

// ReSharper disable RedundantTypeArgumentsOfMethod
namespace TaldaRio
{
    public static partial class CampaignCommandProcessor
    {
        /// <summary>
        /// Maps each command name to a case number in the switch below. It is filled on the first
        /// ProcessCommand call with a non-null name and shared by every later call.
        /// </summary>
        private static Dictionary<string, int> CommandMap;

        public static void ProcessCommand(string name, Hashtable content, Hashtable data)
        {
            // Logging comes before the null check, so a command without a name still shows up in
            // the campaign log.
            LogCommand(name, content, data);
            if (name == null) return;
            if (CommandMap == null)
            CommandMap = new Dictionary<string, int>(17)
            {
                {"payment.pack", 0},
                {"open.store", 1},
                {"open.friends", 2},
                {"open.tournament", 3},
                {"open.profile", 4},
                {"open.ranking", 5},
                {"open.freecoins", 6},
                {"metro", 7},
                {"theme", 8},
                {"minigame", 9},
                {"link", 10},
                {"game", 11},
                {"fastpromo", 12},
                {"delete.currency", 13},
                {"share", 14},
                {"reconnect", 15},
                {"reload", 16}

            };

            int val;
            // Lookup uses the default string comparer, so names must match exactly, including
            // case. For example, "Open.Store" is dropped without any call.
            if (!CommandMap.TryGetValue(name, out val)) return;
            switch (val)
            {
                case 0:
                    ProcessPayment(content, data);
                    break;
                case 1:
                    ProcessOpenStore(content, data);
                    break;
                case 2:
                    ProcessOpenFriends(content, data);
                    break;
                case 3:
                    ProcessOpenTournaments(content, data);
                    break;
                case 4:
                    ProcessOpenProfile(content, data);
                    break;
                case 5:
                    ProcessOpenRanking(content, data);
                    break;
                case 6:
                    ProcessOpenFreecoins(content, data);
                    break;
                case 7:
                    ProcessMetro(content, data);
                    break;
                case 8:
                    ProcessTheme(content, data);
                    break;
                case 9:
                    ProcessMinigame(content, data);
                    break;
                case 10:
                    ProcessLink(content, data);
                    break;
                case 11:
                    ProcessGame(content, data);
                    break;
                case 12:
                    ProcessFastpromo(content, data);
                    break;
                case 13:
                    ProcessDeleteCurrency(content, data);
                    break;
                case 14:
                    ProcessShare(content, data);
                    break;
                case 15:
                    ProcessReconnect(content, data);
                    break;
                case 16:
                    ProcessReload(content, data);
                    break;

            }
        }

        private static StoreController.StorePurchaseCallback _onStarterpackPurchased;

        private static void ProcessOpenStore(Hashtable content, Hashtable data)
        {
            // Only "coins", "credits" and "items" act. A missing or unknown type leaves the switch
            // without doing anything.
            var type = content.GetString("type", string.Empty);
            switch (type)
            {
                case "coins":
                    // CurrencyType.Coins and CurrencyType.Credits go through the same request;
                    // only the currency type differs.
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Coins, null, null, null);
                    break;
                case "credits":
                    PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Credits, null, null, null);
                    break;
                case "items":
                    // Items are requested through the current scene rather than through
                    // GameClient.
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.RequestPowerUpItems();
                    break;
            }
        }

        private static Action<PopupInviteFriends> _onOpenInvites;

        private static void ProcessOpenFriends(Hashtable content, Hashtable data)
        {
            // The popup is opened with a callback that initialises it with all-null arguments.
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupInviteFriends>(delegate (PopupInviteFriends p) {
                p.Init(null, null, null, null);
            });
	    }

        private static void ProcessOpenTournaments(Hashtable content, Hashtable data)
        {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.RequestTournamentNext();
        }

        private static void ProcessOpenProfile(Hashtable content, Hashtable data)
        {
            // -1 is the fallback when "id" is absent.
            long id = content.GetLong("id", -1);
            // Any id of 0 or less, including the -1 fallback, is replaced with the player's own
            // id. So {id: 0} opens the player's own profile, and {id: 42} opens profile 42.
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestUserProfile(id <= 0 ? PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GetPlayerTalsavikId() : id);
        }

        private static void ProcessOpenRanking(Hashtable content, Hashtable data)
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestRankingStatus();
        }

        private static void ProcessOpenFreecoins(Hashtable content, Hashtable data)
        {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupFreeCoins>();
        }

        private static void ProcessMetro(Hashtable content, Hashtable data)
        {
        }

        private static void ProcessTheme(Hashtable content, Hashtable data)
        {
            string th = content.GetString("theme", string.Empty);
            // An empty or absent theme name leaves the current theme unchanged.
            if (!th.IsEmpty())
                Singleton<ThemeManager, SingletonNoFeatures>.Instance.UpdateTheme(th);
        }

        private static void ProcessLink(Hashtable content, Hashtable data)
        {
            // Candidate URIs come from content. The index choosing among them comes from data,
            // under uri_data.uri.
            List<string> uris = content.GetList("URI", new List<string>());
            List<string> targets = content.GetList("target", new List<string>());
            bool webView = content.GetBool("webView");
            Hashtable uriData = data.GetHash("uri_data", new Hashtable());
            int uriNum = uriData.GetInt("uri");
            // An index outside the list falls back to the first URI. With three URIs, uri 2 picks
            // uris[2], while uri 5 or -1 picks uris[0].
            string uri = (uriNum < 0 || uriNum > uris.Count - 1) ? uris[0] : uris[uriNum];
            // Content's webView flag decides whether the link opens inside the app or in the
            // external browser.
            if (webView)
            {
                Utils.OpenInWebView(uri);
                return;
            }
            Utils.OpenInBrowser(uri);
        }

        private static void ProcessGame(Hashtable content, Hashtable data)
        {
        }

        private static void ProcessFastpromo(Hashtable content, Hashtable data)
        {
        }

        private static void ProcessDeleteCurrency(Hashtable content, Hashtable data)
        {
            string reason = content.GetString("reason", string.Empty);
            long tip = content.GetLong("tip");
            // The numeric currency code is cast directly to CurrencyType, so the server's
            // numbering must match the enum's values.
            var currency = (CurrencyType)content.GetInt("currency");
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestDeleteCurrency(reason, tip, currency);
        }

        private static void ProcessShare(Hashtable content, Hashtable data)
        {
        }

        private static void ProcessReconnect(Hashtable content, Hashtable data)
        {
            // Reconnecting sends the player back to the scene named "EntryScene".
            GameController.GetCurrentScene().TravelToScene("EntryScene");
        }

        private static void ProcessReload(Hashtable content, Hashtable data)
        {
            Debug.Log("NotImplemented");
        }

        /// <summary>
        /// Builds one log line from the command name and both tables.
        /// </summary>
        private static void LogCommand(string name, Hashtable content, Hashtable data)
        {
            var contentSb = new StringBuilder();
            if (content != null)
                foreach (DictionaryEntry entry in content)
                    contentSb.AppendFormat("{0}:{1}", entry.Key, entry.Value);
            else
                contentSb.Append("null");
            var dataSb = new StringBuilder();
            if (data != null)
                foreach (DictionaryEntry entry in data)
                    dataSb.AppendFormat("{0}:{1}", entry.Key, entry.Value);
            else
                dataSb.Append("null");
            // PSLog.L returns a callable for the Campaigns category, which is then invoked with
            // the formatted message.
            PSLog.L(CommonLogCategories.Campaigns, true)(
                PSLog.Format(CommonLogCategories.Campaigns, ":CampaignCommandProcessor: Received command {0} with params: content [{1}] data [{2}]", name, contentSb, dataSb));
        }

        private static void onStarterpackPurchased(string result, PaymentReceipt receipt)
        {
            // Writes only the purchase result to the Unity log; the receipt is not used.
            Debug.Log((object)(":PURCHASE: starter pack => " + result));
        }
    }
}
