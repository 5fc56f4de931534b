/*
 * Queues each newly won prize and shows one winners popup per prize, then an end-of-game popup
 * once the result set is complete. UpdateWinners feeds the queue and the final winners array, and
 * OnUpdate drains them one popup at a time: the popupOpen flag stays set until the popup's
 * OnClosed callback clears it. Queued prize popups always go before the end-game popup.
 * ResetManager clears this state between games.
 */
using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

public class BingoWinManager : WidgetContainer {
    private Queue<BingoWinners> winnersQueue = new Queue<BingoWinners>();
    private List<BingoWinners.Type> pricesAlreadyWon;
    private BingoWinners[] winnersEnd = new BingoWinners[0];

    private bool popupOpen;

    public BingoWinManager() {
        
    }

    protected override void OnAwake() {
        base.OnAwake();
        // Created here rather than at declaration, so UpdateWinners must not run before OnAwake.
        pricesAlreadyWon = new List<BingoWinners.Type>();
    }

    public void UpdateWinners(BingoWinners[] winners, BingoBall ball, bool anim = true) {
        for (int i = 0; winners != null && i < winners.Length; i++) {
            bool isContained = false;
            for (int x = 0; x < pricesAlreadyWon.Count; x++) {
                if (winners[i].PriceType == pricesAlreadyWon[x]) {
                    isContained = true;
                    break;
                }
            }
            // A prize type is recorded even when anim is false, so it will not be shown later when
            // the same type arrives again.
            if (!isContained) {
                pricesAlreadyWon.Add(winners[i].PriceType);
                if (anim) {
                    winnersQueue.Enqueue(winners[i]);
                }
            }
        }

        if (winners != null && winners.Length > 0) {
            // The game counts as finished when a Bingo room reports at least 3 winner entries, or
            // a Tombola room at least 6, or exactly 5 when the ball reports one purchasing player.
            if ((winners[0].RoomType == BingoRoom.RoomType.Bingo && winners.Length >= 3)
                || (winners[0].RoomType == BingoRoom.RoomType.Tombola
                    && (winners.Length >= 6
                        || (winners.Length == 5 && ball != null && ball.GetPlayersPurchased() == 1)))) {
                winnersEnd = winners;
            }
        }
    }

    protected override void OnUpdate() {
        base.OnUpdate();
        // Only one popup is open at a time; PopupClosed, wired to each popup's OnClosed, releases
        // the next one.
        if (!popupOpen) {
            if (winnersQueue.Count > 0) {
                popupOpen = true;
                ShowWinners();
            } else if (winnersEnd.Length > 0) {
                popupOpen = true;
                OpenEndGamePopup();
            }
        }
    }

    public List<BingoWinners.Type> GetPricesAlreadyWon() {
        // Returns the live list; ResetManager replaces it, so a caller holding the old reference
        // keeps the previous game's prizes.
        return pricesAlreadyWon;
    }

    private void PopupClosed() {
        popupOpen = false;
    }

    public void ShowWinners() {
        // Dequeue throws on an empty queue, so this relies on OnUpdate checking the count first.
        BingoWinners winnerCheck = winnersQueue.Dequeue();
        bool isCheckWinner = false;
        foreach (long userTalsavikId in winnerCheck.IdWinners) {
            // Any match with the local player's TalsavikId selects the personal win popup instead
            // of the general winners popup.
            if (userTalsavikId == gameClient.Player.UserVariables.TalsavikId) {
                isCheckWinner = true;
            }
        }
        if (isCheckWinner) {
            OpenPopup<PopupBingoGameUserWins>("Bingo/Prefabs/Popups", popup => {
                popup.Init(winnerCheck);
                popup.OnClosed += sender => {
                    PopupClosed();
                };
            });
        } else {
            OpenPopup<PopupBingoGameWinners>("Bingo/Prefabs/Popups", popup => {
                popup.Init(winnerCheck);
                popup.OnClosed += sender => {
                    PopupClosed();
                };
            });
        }
    }

    private void OpenEndGamePopup() {
        OpenPopup<PopupBingoGameEnd>("Bingo/Prefabs/Popups", popup => {
            popup.Init(winnersEnd);
            popup.OnClosed += sender => {
                PopupClosed();
            };
            // Cleared inside the open callback; until then popupOpen stops OnUpdate from opening
            // it twice.
            winnersEnd = new BingoWinners[0];
        });
    }

    public void ResetManager() {
        // popupOpen is left unchanged, so a popup that is still open keeps blocking new ones until
        // it closes.
        winnersQueue.Clear();
        pricesAlreadyWon = new List<BingoWinners.Type>();
        winnersEnd = new BingoWinners[0];
    }
};
