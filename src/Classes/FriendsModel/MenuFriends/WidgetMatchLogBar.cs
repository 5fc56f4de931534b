/*
 * Fills one match-history bar from a Game. Init stores the game and works out whether the local
 * user won. It then sets the title text and color, the coin amount, the versus icon, the game icon
 * sprite and how many of the four avatars stay shown, and finishes by applying the unselected
 * background colors. OnAwake must have resolved the child widgets first, since Init and the color
 * methods write to them. Select and Unselect swap between the selected palette and the win or loss
 * palette: index 0 tints the title bar and index 1 tints the bar's own sliced sprite.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Match;
using TaldaRio.UI;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
    public class WidgetMatchLogBar : Button
    {
        #region Member Components

        private tk2dTextMesh labelTitle;
        private tk2dTextMesh labelPriceAmount;
        private tk2dSlicedSprite spriteTitleBar;
        private tk2dSprite spriteGame;
        private tk2dSprite versusIcon;

        private GridLayout gridPrice;
        private GridLayout gridLayout;

        /// <summary>
        /// Fixed at four slots, filled from children named Avatar0 to Avatar3; Init hides the slots
        /// that have no matching player entry.
        /// </summary>
        private readonly Avatar[] avatars = new Avatar[4];

        public Game GameInfo { get; private set; }
        #endregion

        #region Fields

        [Header("WidgetMatchLogBar: Label Colors")]
        public Color WinColor;
        public Color LossColor;

        [Header("WidgetMatchLogBar: BG Colors")]
        public Color[] SelectedColors = new Color[2];
        public Color[] LossColors = new Color [2];
        public Color[] WinColors = new Color[2];

        /// <summary>
        /// Set by Init and read by Unselect, so Unselect only picks the right palette once Init has
        /// run.
        /// </summary>
        private bool isLocalPlayerWinner;

        #endregion
        
        protected override void OnAwake()
        {
            base.OnAwake();
            labelTitle = GetChildLabel("LabelTitle");
            labelPriceAmount = GetChildLabel("LabelPriceAmount");
            spriteTitleBar = GetSlicedSprite("TitleBar");
            spriteGame = GetChildSprite("SpriteGameIcon");
            versusIcon = GetChildSprite("SpriteVersus");
            gridPrice = GetChildWidget<GridLayout>("GridPrice");
            gridLayout = GetChildWidget<GridLayout>("GridLayout");
            for (int i = 0; i < avatars.Length; i++)
            {
                avatars[i] = GetChildAvatar("Avatar" + i);
            }
            
        }

        public void Init(Game newGameInfo)
        {
            GameInfo = newGameInfo;
            isLocalPlayerWinner = IsLocalPlayerWinner();
            labelTitle.text = isLocalPlayerWinner ? "Winner" : "Looser";
            labelPriceAmount.text = string.Format("{0}", newGameInfo.Coins);
            versusIcon.SetActive(GameInfo.GameConfig.Pairs);
            gridPrice.SetActive(isLocalPlayerWinner);
            spriteGame.SetSprite(string.Format("{0}", newGameInfo.VideoGame.Id));
            labelTitle.color = isLocalPlayerWinner ? WinColor : LossColor;

            // Desactivamos los avatares que no se van a mostrar  
            int diff = avatars.Length - GameInfo.UserGameCoinsList.Count;
            int limitArrayElementsToCheck = avatars.Length - 1;
            // Hides trailing slots from the last index downward, one per missing player. With two
            // players diff is 2, so Avatar3 and Avatar2 are hidden while Avatar0 and Avatar1 keep
            // their state.
            while( diff > 0)
            {
                int maxIndex = avatars.Length - 1;
                int indexToCheck = limitArrayElementsToCheck > maxIndex ? maxIndex : limitArrayElementsToCheck;
                avatars[indexToCheck].SetActive(false);

                diff--;
                limitArrayElementsToCheck--;
            }
            // Deferred so the grid counts only the avatars still active once it lays out.
            gridLayout.LayoutLater();
            Unselect();
        }

        /// <summary>
        /// Scans the players for the entry whose user id equals GameClient's current user; that
        /// player won if WonCoins is above zero. A game without the local user counts as a loss.
        /// </summary>
        private bool IsLocalPlayerWinner()
        {
            for (int i = 0; i < GameInfo.UserGameCoinsList.Count; i++)
            {
                var playerCoins = GameInfo.UserGameCoinsList[i];
                var localPlayerId = GameClient.Instance.IdUser;
                if (playerCoins.User.Id == localPlayerId)
                {
                    return playerCoins.WonCoins > 0;
                }
            }
            return false;
        }

        public void Select()
        {
            spriteTitleBar.color = SelectedColors[0];
            base.GetComponent<tk2dSlicedSprite>().color = SelectedColors[1];
        }

        public void Unselect()
        {
            var colors = isLocalPlayerWinner ? WinColors : LossColors;
            spriteTitleBar.color = colors[0];
            base.GetComponent<tk2dSlicedSprite>().color = colors[1];
        }
    }
}
