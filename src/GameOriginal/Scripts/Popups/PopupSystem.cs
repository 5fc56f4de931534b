/*
 * A general message popup whose text, title and buttons depend on an integer type code. OnAwake
 * makes it non-closable and hooks the close button to report a decline to the stored callback.
 * Init stores that callback, sets the title, text and remember checkbox, then branches. NoCoins
 * and NoCash turn the main button into a buy button that requests currency packs and starts a
 * campaign coroutine. The CustomType codes select the Facebook login, promo or simple-message
 * layouts, and any other code gets a plain Accept. The callback receives whether the player
 * accepted and whether the remember box was checked.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupSystem : Popup
{
    /// <summary>
    /// These values reach Init as int codes, and the switch there casts them back.
    /// </summary>
    public enum CustomType
    {
        FacebookLoginReminer = -100,
        SimpleMessage = -99,
        GrantPromo = -98
    }

    private PopupLoading popupLoading;
    private CheckBox checkBoxRemember;
    /// <summary>
    /// The first argument is accepted, the second is the remember checkbox state; the close button
    /// always passes (false, false).
    /// </summary>
    private System.Action<bool, bool> onAcceptAction;

    protected override void OnAwake()
    {
        base.OnAwake();

        Closable = false;

        checkBoxRemember = GetChildCheckBox("CheckBoxRemember");

        Button buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched += (_) =>
        {
            if (onAcceptAction != null) onAcceptAction(false, false);
            Close();
        };
    }

    /// <summary>
    /// On an enum, GetHashCode returns its underlying integer, so every type comparison here is
    /// numeric. The default -1 matches no CustomType case and ends in the plain Accept layout,
    /// unless it equals the NoCoins or NoCash code.
    /// </summary>
    public void Init(string text, int type = -1, string title = null, bool remember = false, System.Action<bool, bool> onAccept = null, bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false)
    {
        //Fix For Key Backward Compatibility
        if (type == Constants.CustomizedMessageType.CoinClubFullError.GetHashCode()) type = Constants.CustomizedMessageType.CoinClubError.GetHashCode();

        //Close Previous Popups
        ClosePopup<PopupLoading>();

        // Stored in a field so the button handlers added below call whichever callback was given
        // most recently.
        onAcceptAction = onAccept;

        tk2dTextMesh labelTitle = GetChildLabel("LabelTitle");
        labelTitle.text = string.IsNullOrEmpty(title) ? Locales.GetInstance().Get("PopupSystem.Title") : title;

        // The checkbox may be absent; when present, remember both shows it and pre-checks it.
        if (checkBoxRemember != null)
        {
            checkBoxRemember.SetActive(remember);
            checkBoxRemember.SetChecked(remember);
        }

        tk2dTextMesh labelText = GetChildLabel("LabelText");

        bool isTitleActive = true;
        bool isButtonBuyActive = true;
        bool isButtonFacebookActive = false;

        Button buyButton = GetChildButton("ButtonBuy");

        // Without a button, the text moves to y = -4.3; with one, it sits at y = 46.
        if (!hasButton)
        {
            isButtonBuyActive = false;
            labelText.transform.localPosition = new Vector3(0, -4.3f, 0);
        }
        else
        {
            labelText.transform.localPosition = new Vector3(0, 46, 0);
            if (buttonPreset != null) buyButton.GetComponent<CustomShader>().Preset = buttonPreset;
        }

        labelText.text = text;

        if (type == Constants.CustomizedMessageType.NoCoins.GetHashCode())
        {
            buyButton.OnTouched += _ =>
            {
                gameClient.RequestCurrencyPacks(CurrencyType.Coins);
                if (onAcceptAction != null) onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                Close();
            };

            // The campaign coroutine runs on this popup's MonoBehaviour, so Unity stops it if this
            // GameObject is destroyed or deactivated.
            StartCoroutine(GameController.GetCurrentScene().ShowCampaigns(Scene.CampaignZone.NoCoins, false));
            GetChildLabel("ButtonBuyText").text = Locales.GetInstance().Get("PopupSystem.ButtonBuy.Coins");
        }
        else if (type == Constants.CustomizedMessageType.NoCash.GetHashCode())
        {
            buyButton.OnTouched += _ =>
            {
                gameClient.RequestCurrencyPacks(CurrencyType.Credits);
                if (onAcceptAction != null) onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                Close();
            };

            StartCoroutine(GameController.GetCurrentScene().ShowCampaigns(Scene.CampaignZone.NoCredits, false));
            GetChildLabel("ButtonBuyText").text = Locales.GetInstance().Get("PopupSystem.ButtonBuy.Credits");
        }
        else
        {
            bool isButtonAcceptActive = true;

            // Casting any int to CustomType is legal, and unmatched values fall to default.
            switch ((CustomType)type)
            {
                case CustomType.FacebookLoginReminer:

                    isButtonFacebookActive = true;
                    isButtonBuyActive = false;
                    // The Facebook layout shows only the Facebook button. Its handler reports
                    // acceptance, closes, then starts account matching.
                    isButtonAcceptActive = false;

                    GetChildLabel("LabelTitle").text = Locales.GetInstance().Get("PopupSystem.FacebookTitle");
                    GetChildButton("ButtonFacebook").OnTouched += _ =>
                    {
                        if (onAcceptAction != null) onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                        Close();

                        GameController.Instance.Connection.MatchFacebookAccount();
                    };

                    GetChildLabel("ButtonBuyText").text = string.Empty;
                    break;

                case CustomType.GrantPromo:
                    GetChildLabel("LabelTitle").text = Locales.GetInstance().Get("PopupSystem.PSPromoTitle");
                    break;

                case CustomType.SimpleMessage:
                    // A simple message hides the title only when none was supplied.
                    isTitleActive = !string.IsNullOrEmpty(title);
                    break;

                default:
                    break;
            }

            // GrantPromo, SimpleMessage and every unmatched code share this Accept handler.
            if (isButtonAcceptActive)
            {
                buyButton.OnTouched += _ =>
                {
                    if (onAcceptAction != null) onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);
                    Close();
                };

                GetChildLabel("ButtonBuyText").text = Locales.GetInstance().Get("Generic.Accept");
            }
        }

        // The visibility flags set by the branches above are applied here in one place.
        labelTitle.gameObject.SetActive(isTitleActive);


        buyButton.gameObject.SetActive(isButtonBuyActive);

        Button facebookButton = GetChildButton("ButtonFacebook");
        facebookButton.gameObject.SetActive(isButtonFacebookActive);

        if (autoClose)
        {
            // Unity's Invoke calls Close by name after 5 seconds.
            Invoke("Close", 5);
        }
    }

    public void Init(string text, CustomType customType, string title = null, bool remember = false, System.Action<bool, bool> onAccept = null, bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false)
    {
        Init(text, (int)customType, title, remember, onAccept, hasButton, buttonPreset, autoClose);
    }
}
