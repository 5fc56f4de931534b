/*
 * Keeps the client's list of pending gifts and refreshes it from the server through two flags.
 * CheckForGifts only sets refreshPending; HandleLateUpdate sends the request once a non-login
 * scene is up with no system or loading popup open, and refreshing stays set until
 * HandlePendingGifts receives the reply. That reply rebuilds PendingGifts, auto-accepts what it
 * can, posts the rest to the inbox and raises OnGiftsReceived. Gift.Accept and Gift.Reject report
 * back through the Notify methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio;
using static TaldaRio.UI.UITypes;
using PriroVio;
using UnityEngine.UI;

namespace TaldaRio {
    public class GiftController : MonoBehaviour, IUpdateHandler {
        protected GameClient gameClient;

        public delegate void GiftListDelegate(List<Gift> gifts);
        public GiftListDelegate OnGiftsReceived;
        public delegate void GiftDelegate(Gift gift);
        public GiftDelegate OnGiftAccepted;
        public GiftDelegate OnGiftRejected;
        public List<Gift> PendingGifts = new List<Gift>();

        private bool refreshing;
        private bool refreshPending;

        /// <summary>
        /// Kept across scene loads so the pending list and flags survive scene changes.
        /// </summary>
        private void Awake() {
            DontDestroyOnLoad(this);
        }

        private void Start() {
            gameClient = GameClient.Get();
            GameController.RegisterUpdateCallback(this, true);
        }

        private void OnDestroy() {
            GameController.UnregisterUpdateCallback(this);
        }

        private void RefreshGifts() {
            refreshPending = true;
        }

        private void RefreshGiftsWorker() {
            if(!refreshing) {
                refreshing = true;
                if(gameClient != null) {
                    gameClient.RequestStoreGifts();
                }
            }
        }

        public void HandleUpdate() {
        }

        public void HandleLateUpdate() {
            if(refreshPending && !refreshing) {
                Scene scene = GameController.Instance != null
                    ? GameController.Instance.CurrentScene
                    : null;
                // no scene or the login scene means that the game is initializing;
                // we don't want to load gifts in these scenarios, so pending remains queued up
                if(scene != null && !scene.IsLogin
                    && !scene.IsPopupOpen<PopupSystem>()
                    && !scene.IsPopupOpen<PopupLoading>())
                {
                    refreshPending = false;
                    RefreshGiftsWorker();
                }
            }
        }

        public virtual int GetUpdateOrder() {
            return 0;
        }

        public virtual bool CanUpdate() {
            return this.isActiveAndEnabled;
        }
        
        /// <summary>
        /// Queues a refresh only when the server count is positive and differs from the local list:
        /// a count of 3 against 2 local gifts queues one, while 0 never clears the list.
        /// </summary>
        public void CheckForGifts(int numPendingGifts) {
            if(!refreshing
                && numPendingGifts > 0
                && numPendingGifts != PendingGifts.Count)
            {
                RefreshGifts();
            }
        }

        public void HandlePendingGifts(long sendTime, List<Gift> pendingGifts) {
            // Clearing refreshing first lets CheckForGifts and HandleLateUpdate start another
            // refresh.
            refreshing = false;
            PendingGifts.Clear();
            // Walking backwards stores kept gifts in reverse: incoming A, B, C with none
            // auto-accepted become C, B, A, so PendingGifts[0], where AcceptChain continues, is C.
            // Auto-accepted gifts call NotifyGiftAccepted here, whose Remove only finds an earlier
            // kept gift with the same id in the just-cleared list.
            for(int i = pendingGifts.Count-1; i >= 0; --i) {
                Gift gift = pendingGifts[i];
                if(!gift.TryToAutoAccept()) {
					PendingGifts.Add(gift);
				}
            }

            if(PendingGifts.Count > 0) {
                for(int i = 0; i < PendingGifts.Count; ++i) {
                    PSPluginController.Instance.InboxController.AddMessage(
                        new InboxController.InboxMessage(
                        new GiftMessage(PendingGifts[i])));
                }
                if(OnGiftsReceived != null) {
                    OnGiftsReceived(PendingGifts);
                }
            }
        }

        public void NotifyGiftAccepted(Gift gift) {
            PSPluginController.Instance.InboxController.RemoveMessage(
                "GIFT:" + gift.GetId());
            // Removal goes through Gift.Equals, so any instance with the same id is removed.
            PendingGifts.Remove(gift);
            if(OnGiftAccepted != null) {
                OnGiftAccepted(gift);
            }
        }

        public void NotifyGiftRejected(Gift gift) {
            PSPluginController.Instance.InboxController.RemoveMessage(
                "GIFT:" + gift.GetId());
            PendingGifts.Remove(gift);
            if(OnGiftRejected != null) {
                OnGiftRejected(gift);
            }
        }
    }
}
