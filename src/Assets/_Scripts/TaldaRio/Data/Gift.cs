/*
 * Wraps one gift record from a server SFS object, turning its raw reason string into a ReasonType
 * and exposing its id, amount, message, benefit and sender. Title and description text fall back
 * in stages from the gift's own message or benefit to locale keys built from the raw reason.
 * Accept and Reject send the decision through GameClient, fire the gift's own callback, then tell
 * the GiftController to drop the gift from PendingGifts and the inbox, and only then mark it used.
 * The dialog variants run Accept from a scene message box.
 */
using System;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using PriroVio;

namespace TaldaRio {
    public class Gift : SFSObjectWrapper<Gift> {
        /// <summary>
        /// Unkown is -1, so Admin is 0, the value Reason holds until UpdateObject first assigns it.
        /// </summary>
        public enum ReasonType {
            Unkown = -1,
            Admin,
            LevelUp,
            Affiliate,
            Server,
            FriendBuy,
            FriendPayment,
            FriendInventory,
            RankWeekWinner,
            BingoCardGift,
            RequestGift,
            RestaurantSlotsFreeSpins,
            TournamentWinner,
            Subscription,
            FastPromo,
            LuckyBallWin,
            Action,
            MiniGameWin,
            WOFMysteryPrize,
            LocoSlotsFreeSpins,
        }

        public Gift(object obj) : base(obj) {
        }

        public Gift.ReasonType Reason {
            get; private set;
        }
        public string ReasonRaw {
            get {
                return rawObj.GetString("r", string.Empty);
            }
        }
        public bool IsUsed {
            get; private set;
        }
        /// <summary>
        /// Matches the lower-cased "r" string, so "Give.Admin" and "give.admin" both give Admin; a
        /// missing "r" reads as an empty string and, like any unmatched text, yields Unkown.
        /// </summary>
        public override void UpdateObject() {
            base.UpdateObject();
            switch(ReasonRaw.ToLowerInvariant()) {
            case "give.admin":                  Reason = ReasonType.Admin;                  break;
            case "give.levelup":                Reason = ReasonType.LevelUp;                break;
            case "give.affiliate":              Reason = ReasonType.Affiliate;              break;
            case "give.server":                 Reason = ReasonType.Server;                 break;
            case "give.friend.buy":             Reason = ReasonType.FriendBuy;              break;
            case "give.friend.payment":         Reason = ReasonType.FriendPayment;          break;
            case "give.friend.inventary":       Reason = ReasonType.FriendInventory;        break;
            case "give.rankweek.winner":        Reason = ReasonType.RankWeekWinner;         break;
            case "bingo.card.gift":             Reason = ReasonType.BingoCardGift;          break;
            case "give.request":                Reason = ReasonType.RequestGift;            break;
            case "restaurant.freespin":         Reason = ReasonType.RestaurantSlotsFreeSpins; break;
            case "give.tournament.winner":      Reason = ReasonType.TournamentWinner;       break;
            case "give.subscription":           Reason = ReasonType.Subscription;           break;
            case "give.fastpromo":              Reason = ReasonType.FastPromo;              break;
            case "give.luckyball":              Reason = ReasonType.LuckyBallWin;           break;
            case "give.action":                 Reason = ReasonType.Action;                 break;
            case "give.minigame":               Reason = ReasonType.MiniGameWin;            break;
            case "wof.mysteryprize":            Reason = ReasonType.WOFMysteryPrize;        break;
            case "locoslots.free.spins":        Reason = ReasonType.LocoSlotsFreeSpins;     break;
            default:                            Reason = ReasonType.Unkown;                 break;
            }
        }

        public long GetId() {
            return rawObj.GetLong("id", -1);
        }

        private Benefit cachedBenefit;
        /// <summary>
        /// Wraps the "b" object once and reuses it; when "b" is absent nothing is cached, so the
        /// lookup repeats on every call.
        /// </summary>
        public Benefit GetBenefit() {
            if(cachedBenefit == null) {
                ISFSObject bObj = rawObj.GetObject("b", null);
                cachedBenefit = bObj == null ? null : new Benefit(bObj);
            }
            return cachedBenefit;
        }
        
        /// <summary>
        /// Returns the first non-empty text of: the custom message, the benefit's text, the locale
        /// entry for the raw reason in its original casing (for "give.admin" the key is
        /// "Gifts.Description.give.admin"), then the generic benefit text.
        /// </summary>
        public string GetLocalDescription() {
            // assigned custom message
            string message = GetMessage();
            if(!string.IsNullOrEmpty(message)) {
                return message;
            }
            // generated message by benefit
            Benefit benefit = GetBenefit();
            if(benefit != null) {
                string fromBenefit = benefit.GetLocalText();
                if(!string.IsNullOrEmpty(fromBenefit)) {
                    return fromBenefit;
                }
            }
            // based on post notification
            string description;
            if(Singleton<Locales, SingletonNoFeatures>.Instance.TryGet(
                string.Format("Gifts.Description.{0}", ReasonRaw),
                out description))
            {
                return description;
            }
            // generic
            return Singleton<Locales, SingletonNoFeatures>.Instance.Get("Gifts.Benefit.Generic");
        }

        /// <summary>
        /// Same fallback chain as the description minus the custom message step, using
        /// "Gifts.Title." keys and "Gifts.TitleGeneric".
        /// </summary>
        private string GetLocalTitleInternal() {
            // generated title by benefit
            Benefit benefit = GetBenefit();
            if(benefit != null) {
                string fromBenefit = benefit.GetLocalTitleText();
                if(!string.IsNullOrEmpty(fromBenefit)) {
                    return fromBenefit;
                }
            }
            // based on post notification
            string title;
            if(Singleton<Locales, SingletonNoFeatures>.Instance.TryGet(
                string.Format("Gifts.Title.{0}", ReasonRaw),
                out title))
            {
                return title;
            }
            return Singleton<Locales, SingletonNoFeatures>.Instance.Get("Gifts.TitleGeneric");
        }

        /// <summary>
        /// Appends the count only for amounts above one: a base title "Coins" with amount 3 becomes
        /// "Coins (x3)", while amount 1 or the missing-value default of -1 leaves it unchanged.
        /// </summary>
        public string GetLocalTitle() {
            string baseTitle = GetLocalTitleInternal();
            if(GetAmount() > 1) {
                return string.Format("{0} (x{1})", baseTitle, GetAmount());
            }
            return baseTitle;
        }

        public string GetMessage() {
            return rawObj.GetString("m", string.Empty);
        }

        public int GetAmount() {
            return rawObj.GetInt("ag", -1);
        }

        public long GetExpirationDate() {
            return rawObj.GetLong("d", -1);
        }

        private RankExtract cachedSender;
        /// <summary>
        /// Wraps the first element of the "f" array in a RankExtract through NullChain; a null
        /// result is not cached, so the lookup runs again next time.
        /// </summary>
        public RankExtract GetSender() {
            if(cachedSender == null) {
                cachedSender = rawObj
                    .GetArray("f")
                    .GetArray(0)
                    .NullChain((ISFSArray data) => { return new RankExtract(data); });
            }
            return cachedSender;
        }

        public bool IsPetition() {
            return rawObj.GetBool("rq", false);
        }

        /// <summary>
        /// Worked cases: a BingoCardGift with amount 2 is held for the user, but the same reason
        /// with no "ag" value (amount -1) or amount 0 is accepted automatically, as is an Admin
        /// gift with amount 5.
        /// </summary>
        public bool IsAutoAccept() {
            // petitions are never auto-accepted
            return !IsPetition() && !(
                // disallow auto-accept the following gift reasons; since they are rare
                // they must the user to be notified about it
                // 'Unkown' does the same since its most likely those are petition gifts
                // that were unable to parse the message
                (Reason == ReasonType.BingoCardGift
                    || Reason == ReasonType.WOFMysteryPrize
                    || Reason == ReasonType.LocoSlotsFreeSpins
                    || Reason == ReasonType.Unkown)
                && GetAmount() > 0);
        }

        public Action OnAccepted;
        /// <summary>
        /// Does nothing when GameClient.Get() returns null, leaving IsUsed false so the dialogs can
        /// offer the gift again. Otherwise it sends the request, fires OnAccepted, lets the
        /// controller remove the gift, and sets IsUsed last, so callbacks still see it as false.
        /// Accept itself does not check IsUsed, so a second call sends a second request.
        /// </summary>
        public void Accept() {
            GameClient gameClient = GameClient.Get();
            if(gameClient != null) {
                UnityEngine.Debug.Log(string.Format(":GIFT: Accepting gift:{0}", this));
                gameClient.RequestAcceptGift(GetId(), true);
                if(OnAccepted != null) {
                    OnAccepted();
                }
                GameController
                    .GetInstance()
                    .GiftController
                    .NotifyGiftAccepted(this);
                IsUsed = true;
            }
        }
        
        // accept, but shows the benefit first and chains to next pending gift
        public void AcceptChain() {
            Scene currentScene = GameController.Instance
                ? GameController.Instance.CurrentScene
                : null;
            // Skips gifts already used and cases with no current scene; the cast uses the scene's
            // bool conversion rather than a plain null check.
            if(!IsUsed && (bool)currentScene) {
                currentScene.ShowMessage(GetLocalDescription(), GetLocalTitle(), (accept) => {
                    if(accept) {
                        Accept();
                    }
                    // The chain continues only when this gift was really accepted: declining, or
                    // an Accept that found no GameClient, leaves IsUsed false and ends it.
                    // NotifyGiftAccepted has already removed this gift, so index 0 is the next
                    // one, and each accepted dialog opens another until the list is empty.
                    if(IsUsed
                        && GameController.Instance != null
                        && GameController.Instance.GiftController != null
                        && GameController.Instance.GiftController.PendingGifts.Count > 0)
                    {
                        GameController.Instance.GiftController.PendingGifts[0].AcceptChain();
                    }
                });
            }
        }
        
        // accept, but shows the benefit first
        public void AcceptWithDialog() {
            Scene currentScene = GameController.Instance
                ? GameController.Instance.CurrentScene
                : null;
            if(!IsUsed && (bool)currentScene) {
                currentScene.ShowMessage(GetLocalDescription(), GetLocalTitle(), (accept) => {
                    if(accept) {
                        Accept();
                    }
                });
            }
        }
        
        public Action OnRejected;
        /// <summary>
        /// Mirrors Accept with false in the request: the same no-op without a client, then
        /// OnRejected, NotifyGiftRejected, and IsUsed set last.
        /// </summary>
        public void Reject() {
            GameClient gameClient = GameClient.Get();
            if(gameClient != null) {
                UnityEngine.Debug.Log(string.Format(":GIFT: Rejecting gift:{0}", this));
                gameClient.RequestAcceptGift(GetId(), false);
                if(OnRejected != null) {
                    OnRejected();
                }
                GameController
                    .GetInstance()
                    .GiftController
                    .NotifyGiftRejected(this);
                IsUsed = true;
            }
        }

        /// <summary>
        /// True means Accept was called, not that a request went out, since Accept does nothing
        /// without a GameClient.
        /// </summary>
        public bool TryToAutoAccept() {
            if(IsAutoAccept()) {
                Accept();
                return true;
            }
            return false;
        }

        // comparer
        public override bool Equals(object obj) {
            if(ReferenceEquals(null, obj)) {
                return false;
            }
            if(ReferenceEquals(this, obj)) {
                return true;
            }
            // Equality is by type and id, so two wrapper instances of the same server gift are
            // equal and PendingGifts.Remove matches by id rather than by reference.
            return GetType() == obj.GetType() && GetId() == ((Gift)obj).GetId();
        }

        // hash function
        public override int GetHashCode() {
            // Casting the long id to int keeps only its low 32 bits, so ids differing only above
            // that collide, which still agrees with Equals.
            return (int)GetId();
        }

        public override string ToString() {
            return string.Format("<{0} ID:{1}, IsUsed:{2}, ReasonRaw:{3}, IsPetition:{4}>", 
                GetType(), GetId(), IsUsed, ReasonRaw, IsPetition());
        }
    }
}
