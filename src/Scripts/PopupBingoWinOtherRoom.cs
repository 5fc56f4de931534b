/*
 * Popup telling the player about a win in another room. Init hides the card-price label and starts
 * downloading a cover image from a path built from the project's parent name and the room name. It
 * also points both buttons at Close, fills the coins label with what the current player won and
 * picks the info text from the prize type. When the download succeeds, the image is centred
 * horizontally inside its parent sprite.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupBingoWinOtherRoom : Popup
{
    private GameObject coverImageHolder;
    private const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/game-covers";

    protected override void OnAwake()
    {
        base.OnAwake();
        GetChildButton("ButtonClose").OnTouched += (button) => Close();
    }

    private void OnCoverImageDownloadCompleted(bool successful, GameObject image)
    {
        if (successful)
        {
            float parentWidth = image.transform.parent.GetComponent<tk2dBaseSprite>().GetBounds().size.x;
            Texture texture = image.GetComponent<RemoteSprite>().RemoteTexture;
            Renderer renderer = image.GetComponent<RemoteSprite>().RemoteRenderer;
            float scale = renderer.transform.localScale.x;
            // Width is the texture's pixel width times the renderer's x scale, so a 400-wide
            // parent and a 300-wide image at scale 1 give x = 50, with y and z set to 0.
            float imageWidth = texture.width*scale;
            renderer.transform.localPosition = new Vector2((parentWidth - imageWidth)/2, 0);
        }
        else
        {
            Debug.LogWarning("Download error with " + name, image);
        }
    }

    public void Init(BingoWinners winners, byte prizeType, string roomName, BingoRoom.RoomType roomType)
    {
        GetChildLabel("LabelCardPrice").gameObject.SetActive(false);
        coverImageHolder = GetChildGameObject("SpriteRoom");

        string remoteUrlCover = string.Format(REMOTE_URL_COVER, 
            ProjectSettings.GetParentName(), roomName);

        coverImageHolder.GetComponent<RemoteSprite>()
            .SetSprite(remoteUrlCover, success => 
            OnCoverImageDownloadCompleted(success, coverImageHolder));

        Button buttonClaim = GetChildButton("ButtonClaim");
        if (buttonClaim)
        {
            // Assigning with = replaces any earlier handlers on the claim button, unlike the +=
            // used for the close button.
            buttonClaim.OnTouched = button => Close();
        }

        // Without winners, the coins label keeps whatever text it already had.
        if (winners != null && winners != null)
        {
            GetChildLabel("LabelCoins").text = GetPrice(winners).ToStringLocale();
        }

        // Same shift as BingoWinners.PriceType: prize 4 in a Tombola room gives 7, the classic
        // tombola text, and values outside 0 to 8 leave LabelInfo unchanged.
        int stringIndex = (int)prizeType + (roomType == BingoRoom.RoomType.Tombola ? 3 : 0);
        switch (stringIndex)
        {
            case 0: // line bingo
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Line");
                break;
            case 1: // double line bingo
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.TwoLines");
                break;
            case 2: // classic bingo
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Bingo");
                break;
            case 3: // duplo tombola
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Duplo");
                break;
            case 4: // terna tombola
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Terna");
                break;
            case 5: // cuarta tombola
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Cuarta");
                break;
            case 6: // quinta tombola
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Quinta");
                break;
            case 7: // classic tombola
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Tombola");
                break;
            // Tombolino swaps the coins label for the card-price label that Init hid at the start.
            case (int)BingoWinners.Type.Tombolino:
                GetChildLabel("LabelInfo").text = Locales.Instance.Get("PopupBingoGameEnd.Tombolino");
                GetChildLabel("LabelCoins").gameObject.SetActive(false);
                GetChildLabel("LabelCardPrice").gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Finds the first winner id matching the current player and multiplies that winner's awarded
    /// card count by CoinsPerCard, so 3 cards at 500 each give 1500. Returns 0 when the player is
    /// not listed or has no card-count entry.
    /// </summary>
    public long GetPrice(BingoWinners winners)
    {
        for (int i = 0; i < winners.IdWinners.Length; i++)
        {
            long playerIdWinner = winners.IdWinners[i];
            if (playerIdWinner == gameClient.Player.UserVariables.TalsavikId)
            {
                return winners.NumCardsWinners.Length > i ? winners.NumCardsWinners[i]*winners.CoinsPerCard : 0;
            }
        }
        return 0;
    }

    private void OnCompleted(bool successful, GameObject image)
    {
        if (successful)
        {
            Debug.Log("Image download success!");
            coverImageHolder.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Download error with " + name, image);
        }
    }
}
