/*
 * Drives a menu with three alternative layouts under one container: a friend's action menu, a
 * yes/no confirmation and a match summary, only one of which is shown at a time. Init must be
 * called with the owning friend list before any button is touched, because the favourite, join and
 * delete handlers clear that list's selected bar. ActiveFriendMenu reassigns each button's
 * OnTouched on every call, so handlers close over the friend shown last. The delete button hands
 * off to ActiveConfirmMenu, whose cancel path calls ActiveFriendMenu again to restore the same
 * friend.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
    public class WidgetFriendMenu : WidgetContainer
    {
        /// <summary>
        /// Set by Init and read only inside button handlers, so it must be assigned before the user
        /// can touch those buttons.
        /// </summary>
        private WidgetFriendList widgetFriendList;
        /// <summary>
        /// Index 0 is the tint for an enabled join button and index 1 the tint for a disabled one;
        /// both indexes are read below, so the array needs at least two entries.
        /// </summary>
        public Color[] ChallengeColors = new Color[]
        {
            new Color32(115, 193, 000, 255), new Color32(188, 188, 188, 255)
        };

        /// <summary>
        /// Sized to the child count of BoxContainer; OnAwake fills slots 0 to 2 with the three
        /// layouts that ActiveLayout toggles.
        /// </summary>
        private Transform[] layouts;
        private Transform layoutFriend;
        private Transform layoutConfirmMessage;
        private Transform layoutMatch;

        public void Init(WidgetFriendList friendList)
        {
            widgetFriendList = friendList;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // All child transforms are looked up by name, so renaming them in the prefab breaks
            // this lookup.
            Transform boxContainerTransform = GetChildTransform("BoxContainer");
            layouts = new Transform[boxContainerTransform.childCount];

            layoutFriend = GetChildTransform("LayoutFriend");
            layoutConfirmMessage = GetChildTransform("LayoutConfirmMessage");
            layoutMatch = GetChildTransform("LayoutMatch");

            layouts[0] = layoutFriend;
            layouts[1] = layoutConfirmMessage;
            layouts[2] = layoutMatch;
        }
        
        public override int GetContainerSortingOrder() { return 2; }

        /// <summary>
        /// Compares by reference: the matching layout is activated and every other slot
        /// deactivated, so a transform not in the array hides all of them.
        /// </summary>
        private void ActiveLayout(Transform layoutToActive)
        {
            for (int i = 0; i < layouts.Length; i++)
            {
                var layoutItem = layouts[i];
                layoutItem.SetActive(layoutItem == layoutToActive);
            }
        }

        public void ActiveFriendMenu(FriendExtract friend)
        {
            ActiveLayout(layoutFriend);

            // The label and the sprite show the action the button will perform: a friend who is
            // already a favourite gets the unfavourite text and the "off" sprite.
            GetChildWidget<LocalizedLabel>("LabelFavourite")
                .SetLabelText(friend.Relationship.Favourite ? "Friends.Friend.Unfavourite" : "Friends.Friend.Favourite");

            var favouriteButton = GetChildButton("FavouriteButton");
            favouriteButton.SetSprite(friend.Relationship.Favourite ? "button-favourite-off" : "button-favourite-on");
            // Sends the negation of the favourite flag as it stands when touched; this method does
            // not redraw the menu afterwards.
            favouriteButton.OnTouched = _ =>
            {
                widgetFriendList.ContentFriendList.BarUnselected();
                long friendId = friend.Relationship.Friend.Id;
                bool favourite = !friend.Relationship.Favourite;
                FriendListManager.ChangeFriendFavourite(friendId, favourite);
            };

            var profileButton = GetChildButton("ProfileButton");
            profileButton.OnTouched = delegate { GameClient.Instance.RequestUserProfile(friend.Relationship.Friend.Id); };

            // A non-null Server means the friend is in a game, so the join button is configured;
            // otherwise it is disabled below.
            if (friend.Server != null)
            {
                bool isSameGame = (GameClient.Instance.IdVideoGame == friend.VideoGame.Id);
                var currentHost = GameClient.Instance.FindHostWithId(friend.Server.Id);
                // A host not found by FindHostWithId counts as the same host, so an unknown server
                // id leads to the invite branch whenever the game matches.
                bool isSameHost = currentHost == null || currentHost.IsCurrentHost();

                var joinButton = GetChildButton("JoinButton");
                joinButton.Enable();
                joinButton.CurrentSprite.color = ChallengeColors[0];
                // Three cases: same game and host sends an invite by nickname; same game on
                // another host migrates to that host and then clears the selection; a different
                // game opens a web page built from the game's localized name key.
                if (isSameGame && isSameHost)
                {
                    joinButton.OnTouched = _ =>
                    {
                        GameController.GetInstance().Client.RequestInvite(friend.Relationship.Friend.Nickname);
                    };
                }
                else if (isSameGame)
                {
                    joinButton.OnTouched = _ =>
                    {
                        GameController.Instance.Connection.MigrateHost(currentHost, delegate
                        {
                            widgetFriendList.ContentFriendList.BarUnselected();
                        });
                    };
                }
                else
                {
                    joinButton.OnTouched = _ =>
                    {
                        Application.OpenURL(string.Format("https://www.games.example/home/game/{0}/redirect",
                            Locales.LocalizedGameNameKey(friend.VideoGame.Id)));
                    };
                }

                // Runs after OnTouched is assigned, so for current video game ids 3 and 4 the
                // button is disabled and greyed even though a handler is set.
                if (isSameGame)
                {
                    if (GameClient.Instance.IdVideoGame == 4 || GameClient.Instance.IdVideoGame == 3)
                    {
                        joinButton.Disable();
                        joinButton.CurrentSprite.color = ChallengeColors[1];
                    }
                }

                // The label follows the same three cases as the handlers: Challenge, ChangeRoom or
                // JoinGame.
                joinButton.GetChildWidget<LocalizedLabel>("Label")
                    .SetLabelText(isSameGame && isSameHost
                        ? "Friends.Friend.Challenge"
                        : (isSameGame ? "PopupConfiguration.ChangeRoom" : "Friends.Friend.JoinGame"));
            }
            else
            {
                var joinButton = GetChildButton("JoinButton");
                joinButton.Disable();
                joinButton.CurrentSprite.color = ChallengeColors[1];
                joinButton.GetChildWidget<LocalizedLabel>("Label").SetLabelText("Friends.Friend.Challenge");
            }

            var deleteButton = GetChildButton("DeleteButton");
            // Puts the friend's nickname into the confirmation text and swaps to the confirm
            // layout; confirming clears the selection and deletes by id, cancelling rebuilds this
            // friend's menu.
            deleteButton.OnTouched = delegate(Button _)
            {
                GetChildWidget<LocalizedLabel>("LabelConfirmMessage").SetLabelText("Friends.Friend.AskRemove", friend.Relationship.Friend.Nickname);
                ActiveConfirmMenu(delegate
                {
                    widgetFriendList.ContentFriendList.BarUnselected();
                    long friendId = friend.Relationship.Friend.Id;
                    FriendListManager.DeleteFriend(friendId);
                }, delegate { ActiveFriendMenu(friend); });
            };
        }

        /// <summary>
        /// Both handlers are replaced on each call, dropping earlier actions; neither handler
        /// switches layout itself, so callers decide what is shown next.
        /// </summary>
        public void ActiveConfirmMenu(Action confirm, Action cancel)
        {
            ActiveLayout(layoutConfirmMessage);

            var acceptButton = GetChildButton("AcceptButton");
            acceptButton.OnTouched = delegate { confirm(); };

            var cancelButton = GetChildButton("CancelButton");
            cancelButton.OnTouched = delegate { cancel(); };
        }

        public void ActiveMatchMenu(TaldaRio.Model.Match.Game game)
        {
            ActiveLayout(layoutMatch);

            GetChildWidget<GameRemoteSprite>("SpriteGame").Load((int)game.VideoGame.Id);

            // The Pairs and Fast flags only toggle the visibility of these labels.
            GetChildLabel("LabelPairs").SetActive(game.GameConfig.Pairs);
            GetChildLabel("LabelTurbo").SetActive(game.GameConfig.Fast);

            // The player count is the number of entries in UserGameCoinsList.
            GetChildWidget<LocalizedLabel>("LabelNumPlayers").SetLabelText("Friends.Match.NumPlayers", game.UserGameCoinsList.Count);

            // Shows -1 when the local user has no entry in the game.
            GetChildWidget<LocalizedLabel>("LabelBetAmount").SetLabelText("Friends.Match.BetAmount", GetLocalPlayerBetCoins(game));

            GetChildWidget<LocalizedLabel>("LabelGameId").SetLabelText("Friends.Match.GameId", game.Id);

            var roundsLabel = GetChildWidget<LocalizedLabel>("LabelRounds");
            roundsLabel.SetLabelText("Friends.Match.Rounds", game.GameConfig.Rounds);
            // The text is always set, but the label is shown only for games with more than one
            // round.
            roundsLabel.SetActive(game.GameConfig.Rounds > 1);

            // Games with id 3 or 4 show the room name as raw text; any other game resets the label
            // to its own locale key.
            if (game.VideoGame.Id == 3 || game.VideoGame.Id == 4)
            {
                GetChildLabel("LabelConfigTitle").text = game.GameConfig.RoomName;
            }
            else
            {
                var labelConfigTitleWidget = GetChildWidget<LocalizedLabel>("LabelConfigTitle");
                labelConfigTitleWidget.SetLabelText(labelConfigTitleWidget.LocaleKey);
            }
        }

        /// <summary>
        /// Linear search by user id: for entries {User 7, 50} and {User 9, 20} with local id 9 it
        /// returns 20; an empty list or no match returns -1.
        /// </summary>
        private long GetLocalPlayerBetCoins(TaldaRio.Model.Match.Game game)
        {
            for (int i = 0; i < game.UserGameCoinsList.Count; i++)
            {
                var playerCoins = game.UserGameCoinsList[i];
                var localPlayerId = GameClient.Instance.IdUser;
                if (playerCoins.User.Id == localPlayerId)
                {
                    return playerCoins.Coins;
                }
            }
            return -1;
        }
    }
}
