/*
 * Button bar that shows one friend. OnAwake caches the child labels, sprites, grids and avatar,
 * and Init fills them from a FriendExtract, so OnAwake must come first. A friend counts as playing
 * when Server is non-null, which reveals the grid holding the game sprite. The avatar image
 * reloads only when the friend id changes. Select and Unselect change only the background colour.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
	public class WidgetFriendBar : Button
	{
		[UnityEngine.Header("WidgetFriendBar: Bar state colors")]
		public Color SelectedColor;
		public Color UnselectedColor;

		private tk2dTextMesh labelRealName;
		private tk2dTextMesh labelNickname;
		private tk2dSprite spriteFacebook;
		private tk2dSprite spriteFavourite;
		private tk2dSprite spriteGame;
		private Avatar avatar;

		private GridLayout gridBottom;
		private GridLayout gridNick;
		private GridLayout gridPlaying;

		/// <summary>
		/// Transform of the child named NextPosition, resolved in OnAwake.
		/// </summary>
		public Transform nextPosition { get; private set; }
		public FriendExtract friendInfo { get; private set; }
		
		/// <summary>
		/// Fallback nickname text; the nickname label is hidden whenever the real nickname is null.
		/// </summary>
		private readonly string placeholderName = "JohnCena";

		protected override void OnAwake()
		{
			base.OnAwake();
			nextPosition = GetTransform("NextPosition");
			labelRealName = GetChildLabel("LabelRealName");
			labelNickname = GetChildLabel("LabelNickname");
			spriteFacebook = GetChildSprite("SpriteFacebook");
			spriteFavourite = GetChildSprite("SpriteFavourite");
			spriteGame = GetChildSprite("SpriteGame");
			gridBottom = GetChildTransform("GridBottom").GetComponent<GridLayout>();
			gridNick = GetChildTransform("GridNick").GetComponent<GridLayout>();
			gridPlaying = GetChildTransform("GridPlaying").GetComponent<GridLayout>();
			avatar = GetChildAvatar("Avatar");
		}

		public void Init(FriendExtract friend)
		{
			FriendExtract previousInfo = friendInfo;
			friendInfo = friend;

			bool playingGame = friendInfo.Server != null;
			// A friend who is not playing gets a red real name; a playing friend keeps whatever
			// colour the label already has.
			labelRealName.color = !playingGame ? UnityEngine.Color.red : labelRealName.color;
			UserFriend relationship = friendInfo.Relationship;
			labelRealName.text = relationship.GetDisplayName();
			labelNickname.text = relationship.Friend.Nickname ?? placeholderName;

			bool showRealName = relationship.ShouldShowRealName();
			// The nickname appears only when the real name is shown and a nickname exists.
			labelNickname.SetActive(showRealName && relationship.Friend.Nickname != null);
			spriteFacebook.SetActive(relationship.authType == UserFriend.AuthType.Facebook);
			spriteFavourite.SetActive(relationship.Favourite);
			gridPlaying.SetActive(playingGame);
			if (playingGame)
			{
				// The sprite name is the game id as a string; for example, id 7 selects sprite
				// "7".
				spriteGame.SetSprite(friendInfo.VideoGame.Id + $"");
			}
			

			// Re-lays out the grids after the visibility changes above.
			gridNick.Layout();
			gridPlaying.Layout();
			gridBottom.Layout();

			// Reloads the avatar only on the first bind or when the bar is rebound to a different
			// friend, so rebinding the same friend keeps its image.
			if (previousInfo == null || previousInfo.Relationship.Friend.Id != friendInfo.Relationship.Friend.Id)
			{
				tk2dSprite sprite = GetChildSprite("DefaultAvatar");

				float avatarSizeModifier= 0.66f;
				// Sized to 0.66 of the DefaultAvatar sprite's scale (a scale of 1.5 becomes 0.99),
				// placed at its position and drawn one sorting order above it.
				avatar.InitImage(relationship.Friend.Id, sprite.scale.x * avatarSizeModifier, sprite.scale.y * avatarSizeModifier, 0f, sprite.transform.localPosition,
					sprite.GetSortingLayer(), sprite.GetSortingOrder() + 1);
			}
		}

		public void Select()
		{
			GetComponent<tk2dSlicedSprite>().color = SelectedColor;
		}

		public void Unselect() 
		{
			GetComponent<tk2dSlicedSprite>().color = UnselectedColor;
		}
	}
}
