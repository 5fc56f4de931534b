/*
 * Renders one friend as a pooled, selectable row in a scroll list. CacheUiElements looks up the
 * child widgets once and routes a touch on the row to OnSelected. UpdateElements fills those
 * widgets from the bound FriendExtract, and Select and Unselect recolor the bar. A friend counts
 * as online when Data.Server is non-null, and that one test drives the offline mask, the nickname
 * versus offline label, and the playing grid. UpdateElements uses the fields cached by
 * CacheUiElements, so it needs that method to have run first.
 */
using UnityEngine;
using FyberPlugin;
using System;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;


namespace TaldaRio.UI.Friends
{
    [UIWidget("UICoreLib", "Friends", false, false)]
    [UIWidgetPooled(false, false, 10, -1, GameObjectPool.PoolBehaviorType.AutoGrow)]
    public class FriendListElementWidget : ScrollListPooledElement<FriendExtract>
    {
        private Button button;
        public Action<FriendListElementWidget> OnSelected;

        private tk2dSlicedSprite offlineMask;

        private tk2dTextMesh labelRealName;
        private tk2dTextMesh labelNickname;
        private tk2dTextMesh labelGameName;

        private tk2dSprite spriteFacebook;
        private tk2dSprite spriteFavourite;

        private GameRemoteSprite spriteGame;
        private Avatar avatar;

        private GridLayout gridPlaying;

        [Header("Friend: Bar state colors")]
        public Color SelectedColor = new Color32(0xae, 0xe5, 0xfe, 255);
        public Color UnselectedColor = new Color32(0xeb, 0xeb, 0xeb, 255);

        protected override void UpdateElements()
        {
            base.UpdateElements();

            bool isOnline = Data.Server != null;
            offlineMask.SetActive(!isOnline);

            UserFriend relationship = Data.Relationship;

            labelRealName.text = relationship.GetDisplayName();
            labelNickname.text = relationship.Friend.Nickname;
            // Uses the game type's own name when it is non-empty. Otherwise it falls back to
            // localizing by the numeric video game id.
            labelGameName.text = !string.IsNullOrEmpty(Data.VideoGameType.GameName) ? Locales.LocalizedGameName(Data.VideoGameType.GameName) : Locales.LocalizedGameName((int)Data.VideoGame.Id);
            // The branches below override this. Online rows show the nickname and offline rows
            // hide it.
            labelNickname.SetActive(!relationship.ShouldShowRealName());
            spriteFacebook.SetActive(relationship.authType == UserFriend.AuthType.Facebook);
            spriteFavourite.SetActive(relationship.Favourite);

            if (isOnline)
            {
                // Applies the same name-or-id fallback as the label, but loads the icon by a
                // localization key rather than by a localized name.
                spriteGame.Load(!string.IsNullOrEmpty(Data.VideoGameType.GameName) ? Data.VideoGameType.GameName : Locales.LocalizedGameNameKey(Data.VideoGame.Id));
                labelNickname.SetActive(true);
                GetChildLabel("LabelOffline").SetActive(false);
            }
            else
            {
                labelNickname.SetActive(false);
                GetChildLabel("LabelOffline").SetActive(true);
            }
            // The grid is switched on while LayoutLater is queued, then set to the online flag, so
            // offline rows end up with the grid hidden.
            gridPlaying.SetActive(true);
            gridPlaying.LayoutLater();
            gridPlaying.SetActive(isOnline);

            tk2dSprite defaultSprite = GetChildSprite("DefaultAvatar");

            // The avatar is drawn at 66% of the placeholder's scale, at its local position and one
            // sorting order above it. For example, a placeholder scale of 1.5 gives 0.99.
            const float scale = 0.66f;
            avatar.InitImage(relationship.Friend.Id,
                             defaultSprite.scale.x * scale,
                             defaultSprite.scale.y * scale,
                             0f,
                             defaultSprite.transform.localPosition,
                             defaultSprite.GetSortingLayer(),
                             defaultSprite.GetSortingOrder() + 1);
        }

        protected override void CacheUiElements()
        {
            base.CacheUiElements();
            button = this.GetOrAddComponent<Button>();
            button.ScaleOnTouch = false;
            // The handler is wired once per cached element. With no OnSelected subscriber, a touch
            // does nothing.
            button.OnTouched = (_) =>
            {
                if (OnSelected != null)
                {
                    OnSelected(this);
                }
            };
            labelRealName = GetChildLabel("LabelRealName");
            labelNickname = GetChildLabel("LabelNickname");
            labelGameName = GetChildLabel("LabelGameName");

            offlineMask = GetChildSlicedSprite("OfflineMask");

            spriteFacebook = GetChildSprite("SpriteFacebook");
            spriteFavourite = GetChildSprite("SpriteFavourite");

            spriteGame = GetChildWidget<GameRemoteSprite>("SpriteGame");
            gridPlaying = GetChildTransform("GridPlaying").GetComponent<GridLayout>();
            avatar = GetChildAvatar("Avatar");
        }

        public void Select()
        {
            // Tints both the bar and the avatar. Hiding the mask keeps a selected offline friend
            // from looking dimmed.
            GetComponent<tk2dSlicedSprite>().color = SelectedColor;
            avatar.GetComponent<tk2dSprite>().color = SelectedColor;
            offlineMask.SetActive(false);
        }

        public void Unselect()
        {
            GetComponent<tk2dSlicedSprite>().color = UnselectedColor;
            avatar.GetComponent<tk2dSprite>().color = UnselectedColor;
            // Reapplies the same online test as UpdateElements to restore the mask.
            offlineMask.SetActive(Data.Server == null);
        }
    }
}
