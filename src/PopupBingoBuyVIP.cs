/*
 * Shows a VIP purchase popup with credit and coin prices. If the player's level is high enough, it
 * wires two buttons that request the store item and close the popup.
 */
using TaldaRio;
using UnityEngine;

public class PopupBingoBuyVIP : TaldaRio.Popup {
    private BingoGameClient bingoGameClient;

    public PopupBingoBuyVIP() {
    }

    protected override void OnAwake() {
        base.OnAwake();
        bingoGameClient = gameClient as BingoGameClient;
        Button buttonCloseLevel = GetChildButton("ButtonClose");
        // The close button is optional and is wired only when it is found.
        if (buttonCloseLevel) {
            buttonCloseLevel.OnTouched = sender => {
                Close();
            };
        }
    }

    public void Init(int credits, int coins, int itemId, int minLevel) {
        UserVariables userVariables = bingoGameClient.Player.UserVariables;
        GetChildLabel("LabelCredits").text = credits.ToString();
        GetChildLabel("LabelCoins").text = coins.ToString();
        Button buyCreditsBtn = GetChildButton("ButtonBuyCredits");
        Button buyCoinsBtn = GetChildButton("ButtonBuyCoins");
        tk2dTextMesh LabelMinLevel = GetChildLabel("LabelMinLevel");
        // Below minLevel both buy buttons are hidden and the min-level label stays visible.
        // Otherwise the label is hidden, and each button calls RequestStoreBuy with the item id
        // and 1 for credits or 0 for coins, then closes the popup.
        if (userVariables.Level < minLevel) {
            buyCoinsBtn.gameObject.SetActive(false);
            buyCreditsBtn.gameObject.SetActive(false);
        } else {
            LabelMinLevel.gameObject.SetActive(false);
            buyCreditsBtn.OnTouched = sender => {
                bingoGameClient.RequestStoreBuy(itemId, 1);
                Close();
            };
            buyCoinsBtn.OnTouched = sender => {
                bingoGameClient.RequestStoreBuy(itemId, 0);
                Close();
            };
        }
    }


};
