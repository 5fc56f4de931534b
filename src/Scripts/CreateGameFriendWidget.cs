/*
 * Shows one friend in the lobby's game-creation list and keeps that view current. Init stores the
 * friend and a depth value, subscribes to the player's friends-updated event and draws the widget;
 * each later event swaps in the fresh friend record and redraws. Online friends in a room get a
 * join checkbox, online friends without a room get an orange room-change button, and offline
 * friends get a blue invite button. OnDie removes the subscription.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// Represents a friend in the lobby.
/// </summary>
public class CreateGameFriendWidget : Node
{
    private Friend friend;
    private CheckBox joinCheckBox;
    private Button buttonAction;
    private tk2dTextMesh labelAction;
    private int widgetZ;

    protected override void OnAwake()
    {
        base.OnAwake();
        joinCheckBox = GetChildCheckBox("CheckBoxJoin");
        buttonAction = GetChildButton("ButtonAction");
        labelAction = GetChildLabel("LabelAction");
    }

    /// <summary>
    /// Initialize Friend for the widget
    /// </summary>
    public void Init(Friend friend, int _widgetZ)
    {
        // Removing before adding keeps repeated Init calls from attaching the handler twice;
        // removing a handler that is not attached has no effect.
        gameClient.Player.OnFriendsUpdated -= new Action(OnFriendsUpdated);
        gameClient.Player.OnFriendsUpdated += new Action(OnFriendsUpdated);

        this.friend = friend;
        this.widgetZ = _widgetZ;

        UpdateWidget();
    }

    protected override void OnDie()
    {
        base.OnDie();
        // Detaching here stops the friends-updated event from calling back into a widget that has
        // died.
        gameClient.Player.OnFriendsUpdated -= new Action(OnFriendsUpdated);
    }

    private void UpdateWidget()
    {
        GetChildSprite("ImageOnline").SetSprite(friend.Online ? "create_game-connected" : "create_game-disconnected");
        // The avatar is drawn two layers above the widget's depth, for example at 12 when Init got
        // 10.
        GetChildAvatar("ImageAvatar").InitImage(friend.TalsavikId, .4f, .4f, 0, Vector3.zero, "Game popups", widgetZ + 2);
        GetChildLabel("LabelNickname").text = friend.GetDisplayName();

        CustomShader sp = buttonAction.GetComponent<CustomShader>();
        if (friend.Online)
        {
            if (friend.Room != null)
            {
                joinCheckBox.SetActive(true);
                buttonAction.SetActive(false);
            }
            else
            {
                joinCheckBox.SetActive(false);
                buttonAction.SetActive(true);

                labelAction.text = Locales.Instance.Get("PopupCreateGame.changeRoom");
                ShaderPreset buttonPreset = ShaderPreset.LoadOrNull("Buttons/SimpleButtonRoundOrange");
                if (buttonPreset != null)
                {
                    sp.SetPreset(buttonPreset);
                }
                // Assigning OnTouched replaces any earlier handler, so after each redraw the
                // button runs only the action of the friend's current state.
                buttonAction.OnTouched = (Button button) =>
                {
                    RequestRoomChange();
                };
            }
        }
        else
        {
            joinCheckBox.SetActive(false);
            buttonAction.SetActive(true);

            labelAction.text = Locales.Instance.Get("PopupCreateGame.invite");
            ShaderPreset buttonPreset = ShaderPreset.LoadOrNull("Buttons/SimpleButtonRoundBlue");
            if (buttonPreset != null)
            {
                sp.SetPreset(buttonPreset);
            }

            buttonAction.OnTouched = (Button button) =>
            {
                RequestInvite();
            };
        }
    }

    /// <summary>
    /// The checkbox is only shown for online friends in a room, so only those can be picked through
    /// the widget.
    /// </summary>
    public bool IsSelected()
    {
        return joinCheckBox.IsChecked();
    }

    public string GetNickname()
    {
        return friend.Nickname;
    }

    private void OnFriendsUpdated()
    {
        // Friends are matched by TalsavikId because the list holds new Friend objects after an
        // update; if none matches, the old record is kept and redrawn.
        for (int i = 0; i < gameClient.Player.Friends.Count; i++)
        {
            Friend playerFriend = gameClient.Player.Friends[i];
            if (playerFriend.TalsavikId == friend.TalsavikId)
            {
                friend = playerFriend;
                break;
            }
        }
        UpdateWidget();
    }

    private void RequestInvite()
    {
        // The invitation result is not used.
        GameController.GetInstance().FBController.SendInvitation(Locales.Instance.Get("Facebook.Invitation"), new string[] { friend.PlatformId.ToString() }, (res) =>
        {

        });
    }

    private void RequestRoomChange()
    {
        if (friend != null && friend.Online == true)
        {
            // The friend's server is looked up among known hosts: no host means the room is
            // unavailable, the current host means both are already together, and any other host
            // triggers a migration.
            HostItem host = gameClient.FindHostWithId(friend.Server);
            if (host != null)
            {
                if (!host.IsCurrentHost())
                {
                    GameController.Instance.Connection.MigrateHost(host, null);
                }
                else
                {
                    ShowErrorMessage("RankingPlayerWidget.AlreadyInSameRoom", PopupError.FeedbackType.Neutral, true, null);
                }
            }
            else
            {
                ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error, true, null);
            }
        }
        else
        {
            ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error, true, null);
        }
    }
}
