/*
 * Renders one past match as a pooled scroll-list row. CacheUiElements must run first: it resolves
 * every child reference and routes the Button touch to OnSelected. UpdateElements then fills the
 * labels, game icon, up to four avatars and the grid spacing from the bound Game, and ends by
 * resetting the row colours through Unselect. The local player's result comes from matching
 * GameClient.Instance.IdUser against each UserGameCoins entry. That result is cached in
 * isLocalPlayerWinner, which drives both the label colour and the background palette used by
 * Unselect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using TaldaRio.Model.Match;
using TaldaRio.UI;
using UnityEngine;
using Locales = TaldaRio.Locales;

namespace TaldaRio.UI.Friends
{
	[UIWidget("UICoreLib", "Friends")]
	[UIWidgetPooled(false, false, 10, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
	public class MatchListElementWidget : ScrollListPooledElement<Game>
	{
		private Button button;
		/// <summary>
		/// Invoked with this row when it is touched; the owning list swaps this handler between its
		/// select and unselect callbacks.
		/// </summary>
		public Action<MatchListElementWidget> OnSelected;
		/// <summary>
		/// Cached by UpdateElements so that Unselect picks the palette matching the last bound
		/// data.
		/// </summary>
		private bool isLocalPlayerWinner;

		[Header("MatchListElement: Label Colors")] 
		public Color WinColor = new Color32(164, 77, 0, 255);
		public Color LossColor = new Color32(57, 57, 57, 255);
		
		[Header("MatchListElement: BG Colors")]
		public Color[] SelectedColors = { new Color32(156, 204, 227, 255), new Color32(173, 228, 253, 255) };
		public Color[] LossColors = { new Color32(226, 226, 226, 255), new Color32(237, 237, 237, 255) };
		public Color[] WinColors = { new Color32(252, 216, 116, 255), new Color32(253, 232, 167, 255) };

		private tk2dTextMesh labelTitle;
		private tk2dTextMesh labelPriceAmount;

		private tk2dSlicedSprite spriteTitleBar;
		private GameRemoteSprite spriteGame;
		private tk2dSprite versusIcon0;
		private tk2dSprite versusIcon1;

		private GridLayout gridPrice;
		private GridLayout gridLayout;

		/// <summary>
		/// Four fixed avatar slots, filled from the children Avatar0 to Avatar3 in CacheUiElements.
		/// </summary>
		private readonly Avatar[] avatars = new Avatar[4];

		protected override void UpdateElements()
		{
			base.UpdateElements();

			isLocalPlayerWinner = IsLocalPlayerWinner();
			
			// Pool and Billiards games show the room name here instead of the localized win or
			// loss text.
			labelTitle.text = Data.VideoGame.Id == (int) GameStore.GameID.Pool ||
			                  Data.VideoGame.Id == (int) GameStore.GameID.Billiards
				? this.Data.GameConfig.RoomName
				: (!isLocalPlayerWinner ? Singleton<Locales, SingletonNoFeatures>.Instance.Get("Friends.Match.Looser") : Singleton<Locales, SingletonNoFeatures>.Instance.Get("Friends.Match.Winner"));
			

			// Shows -1 when the local player is absent from the list, but the price grid is hidden
			// in that case because isLocalPlayerWinner is then false.
			labelPriceAmount.text = $"{GetLocalPlayerWonCoins()}";
			
			versusIcon0.SetActive(false);
			versusIcon1.SetActive(false);
			
			gridPrice.SetActive(isLocalPlayerWinner);

			spriteGame.Load((int) Data.VideoGame.Id, GameRemoteSprite.SpriteType.SmallIcon);
			labelTitle.color = !isLocalPlayerWinner ? LossColor : WinColor;

			List<UserGameCoins> users = Data.UserGameCoinsList;
			// Sorts the game's own list in place, so Data.UserGameCoinsList keeps this order for
			// any later reader.
			users.Sort(UserGameCoins.PreferedSort());

			for (int i = 0; i < avatars.Length; i++ ) {
				// Slots past the player count are hidden; with 2 players, Avatar2 and Avatar3 go
				// inactive. Players beyond the fourth are not shown.
				if (i >= users.Count) {
					avatars[i].SetActive(false);
					continue;
				}

				Avatar avatar = avatars[i];
				var userData = users[i].User;

				avatar.InitImage(userData.Id, 0.362f, 0.362f, 0f, Vector3.zero, avatar.GetSortingLayer(), avatar.GetSortingOrder() - 1);
				// The laurel marks every player whose WonCoins is positive, not only the local
				// player.
				avatar.GetChildSprite("SpriteLaurel").SetActive(users[i].WonCoins > 0);
				var label = avatar.GetChildLabel("LabelAvatarName");
				if (label != null && label.IsActive()) {
					avatar.GetChildLabel("LabelAvatarName").text = userData.Nickname;
				}
			}

			// Spacing depends on the player count: 3 players gives 26.5, 0 to 2 players give 15,
			// and 4 or more give 5.5.
			float colSpacing = Data.UserGameCoinsList.Count <= 3 ? (Data.UserGameCoinsList.Count == 3 ? 26.5f : 15f) : 5.5f;
			gridLayout.ColSpacing = colSpacing;
			gridLayout.LayoutLater();

			// Resets the row to its win or loss palette, so a recycled row never keeps a previous
			// selection tint.
			Unselect();
		}

		/// <summary>
		/// The local player counts as a winner only if their entry has WonCoins above 0; if no
		/// entry matches, the result is false.
		/// </summary>
		private bool IsLocalPlayerWinner() {
			
			for (int i = 0; i < Data.UserGameCoinsList.Count; i++)
			{
				UserGameCoins score = Data.UserGameCoinsList[i];
				long localPlayerId = GameClient.Instance.IdUser;
				if (score.User.Id == localPlayerId)
				{
					return score.WonCoins > 0;
				}
			}
			return false;
		}
		
		private long GetLocalPlayerWonCoins() {
			
			for (int i = 0; i < Data.UserGameCoinsList.Count; i++)
			{
				UserGameCoins score = Data.UserGameCoinsList[i];
				long localPlayerId = GameClient.Instance.IdUser;
				if (score.User.Id == localPlayerId)
				{
					return score.WonCoins;
				}
			}
			// -1 means the local player was not found, since 0 is a valid result for a player who
			// won nothing.
			return -1;
		}

		protected override void CacheUiElements()
		{
			base.CacheUiElements();
			
			button = this.GetOrAddComponent<Button>();
			button.ScaleOnTouch = false;
			button.PropagateTouch = true;
			// Calls whatever handler OnSelected holds at touch time, so the list decides whether a
			// tap selects or unselects this row.
			button.OnTouched = button1 => {
				if (OnSelected != null)
					OnSelected(this);
			};

			labelTitle = GetChildLabel("LabelTitle");
			labelPriceAmount = GetChildLabel("LabelPriceAmount");

			spriteTitleBar = GetChildSlicedSprite("TitleBar");
			spriteGame = GetChildWidget<GameRemoteSprite>("SpriteGameIcon");
			versusIcon0 = GetChildSprite("SpriteVersus0");
			versusIcon1 = GetChildSprite("SpriteVersus1");

			gridPrice = GetChildWidget<GridLayout>("GridPrice");
			gridLayout = GetChildWidget<GridLayout>("GridLayout");

			for (int i = 0; i < avatars.Length; i++) {
				avatars[i] = GetChildAvatar($"Avatar{i}");
			}
		}

		public void Select() {
			spriteTitleBar.color = SelectedColors[0];
			GetComponent<tk2dSlicedSprite>().color = SelectedColors[1];
			// Every avatar slot, including hidden ones, must carry a tk2dSprite, and all of them
			// get tinted.
			foreach(var avatar in avatars) avatar.GetComponent<tk2dSprite>().color = SelectedColors[1];
		}

		public void Unselect() {
			
			Color[] colors = !isLocalPlayerWinner ? LossColors : WinColors;
			
			spriteTitleBar.color = colors[0];
			GetComponent<tk2dSlicedSprite>().color = colors[1];
			foreach (var avatar in avatars) avatar.GetComponent<tk2dSprite>().color = colors[1];
		}
	}
}
