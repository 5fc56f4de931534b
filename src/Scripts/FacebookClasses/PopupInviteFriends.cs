/*
 * Shows the player's invitable Facebook friends one page at a time, lets the player select them,
 * and sends invitations in batches of at most 50. Init wires the invite button and the callbacks.
 * Once a Facebook login is confirmed, either at once or through the OnFacebookLoginComplete server
 * event, RefreshSocialUI requests the list, parses it into listFacebookFriends and draws the first
 * page. Paging only moves posFriendList and redraws the same widgets. Inviting splits the selected
 * ids into friendsToInvite, and a coroutine sends each batch after the previous one finishes, then
 * reports the result and closes the popup.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using TaldaRio.FacebookSDK.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GridLayout = TaldaRio.GridLayout;

public class PopupInviteFriends : Popup
{
    /// <summary>
    /// Prefab cloned once per page slot; it must carry an InviteFriendsFriendWidget component,
    /// because InitFriendsList reads that component from every clone.
    /// </summary>
    public GameObject InviteFriendsFriendWidget;

    /// <summary>
    /// Number of widgets created and friends shown per page, and also the step the left and right
    /// buttons move posFriendList by.
    /// </summary>
    public int  PlayerPerPage = 10;

    private CheckBox checkBoxSelectAll;
    private List<InviteFriendsFriendWidget> listFriendsWidget;
    private List<FacebookFriend> listFacebookFriends;
    /// <summary>
    /// Index in listFacebookFriends of the friend shown in the first widget; Init sets it to 0 and
    /// only the paging buttons change it, in steps of PlayerPerPage.
    /// </summary>
    private int posFriendList;

    private Button buttonLeft;
    private Button buttonRight;

    private Action<string, List<string>> onInviteSuccess;
    private Action onInviteCancel;
    private Action<Exception> onInviteFailure;

    /// <summary>
    /// Init sets this flag without checking it, so only the event handler is guarded by it.
    /// </summary>
    private bool isLoggedIn; // Flag to prevent method "OnFacebookLoginComplete" from calling methods more than once

    private GridLayout         virtualListFriends;
    /// <summary>
    /// Selected friend ids split into batches of up to 50, built by InviteFriends and read by
    /// ProcessInviteQueue.
    /// </summary>
    private List<List<string>> friendsToInvite;

    protected override void OnAwake()
    {
        base.OnAwake();

        virtualListFriends = GetChildWidget<GridLayout>("VirtualListFriends");

        // Make the buttons point to the right method
        Button buttonClose = GetChildButton("ButtonClose");
        // Closing through this button reports a cancel to the caller before the popup closes.
        buttonClose.OnTouched += delegate (Button Button)
        {
            OnInviteCancel();
            Close();
        };

        checkBoxSelectAll = GetChildCheckBox("CheckBoxSelectAll");
        // CheckAll reads the box's current state and applies it to every friend and every widget.
        checkBoxSelectAll.OnTouched += delegate (Button CheckBox)
        {
            CheckAll();
        };

        buttonRight = GetChildButton("ButtonRight");
        buttonRight.OnTouched += delegate (Button Button)
        {
            ButtonRightPressed();
        };

        buttonLeft = GetChildButton("ButtonLeft");
        buttonLeft.OnTouched += delegate (Button Button)
        {
            ButtonLeftPressed();
        };
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        // Lets a login that completes after Init still load the friends list.
        SubscribeToServerEvent("OnFacebookLoginComplete", OnFacebookLoginComplete);
    }

    protected virtual void OnFacebookLoginComplete(ServerCommand command)
    {
        // The flag stops a repeated event from creating a second set of widgets, and the
        // controller check ignores events where no login exists.
        if (!isLoggedIn && FacebookController.IsLoggedIn)
        {
            isLoggedIn = true;
            RefreshSocialUI();
        }
    }

    public void Init(Action<string, List<string>> onSuccess = null, Action onCancel = null, Action<Exception> onFailure = null, Action<bool> callback = null)
    {
        Button buttonInvite = GetChildButton("ButtonInvite");
        // When no callback is given, a no-op is passed, because ProcessInviteQueue calls it on
        // every batch without a null check.
        buttonInvite.OnTouched += delegate (Button Button)
        {
            if (callback != null)
                InviteFriends(callback);
            else
                InviteFriends(_ => { });
        };

        // Only the capacity is set here; InitFriendsList creates the widgets once friends are
        // loaded.
        listFriendsWidget = new List<InviteFriendsFriendWidget>(PlayerPerPage);
        posFriendList = 0;

        onInviteSuccess = onSuccess;
        onInviteCancel = onCancel;
        onInviteFailure = onFailure;

        // Hide FB panel
        GetChildTransform("PanelFriends").gameObject.SetActive(false);

        // Load the facebook error message
        GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.LoadingFriends");

        // If we're logged in, we can proceed to FB invitable friends
        if (Node.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder", accept =>
        {
            // Runs when the login reminder is answered: a refusal shows the failure text, and in
            // either case the popup becomes closable again.
            if (!accept) GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.FailedToLoadFriends");
            Closable = true;
        }))
        {
            isLoggedIn = true;
            RefreshSocialUI();
        }
        else
        {
            // While waiting for the login the popup cannot be closed; the reminder callback above
            // restores Closable.
            Closable = false;
        }

        // Hides the friend-count box for logins other than Facebook, which also covers the case
        // where RefreshSocialUI is not called because the login check failed.
        if (GameController.Instance.Connection.CurrentLoginType != TalsavikConnection.LoginType.Facebook)
        {
            GameObject friendsBoxInvite = GetChildGameObject("FriendsBox");
            if (friendsBoxInvite != null)
                friendsBoxInvite.SetActive(false);
        }
    }

    /// <summary>
    /// With true the title goes to a fixed local position of (0, 221); with false it copies the
    /// local position of the scene object named VirtualTitlePosition, found by a scene-wide search.
    /// </summary>
    private void AdjustTitleLable(bool center)
    {
        tk2dTextMesh titleLabel = GetChildLabel("LabelTitle");

        if (center)
        {
            titleLabel.transform.localPosition = new Vector2
            {
                x = 0f,
                y = 221f
            };
        }
        else
        {
            GameObject virtualLabelPos = GameObject.Find("VirtualTitlePosition");
            titleLabel.transform.localPosition = virtualLabelPos.transform.localPosition;
        }
    }

    private void RefreshSocialUI()
    {
        // A login event can arrive after the popup has started closing, in which case no Graph
        // request is started.
        if (IsClosing)
            return;

        AdjustTitleLable(true);

        if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
        {
            // Load the facebook error message
            GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.LoadingFriends");

            // Request the facebook invitable friends
            GameController.GetInstance().FBController.ListInvitableFriends(delegate (Facebook.Unity.IGraphResult result)
            {
                // The result counts as missing when an error is set or the raw text is empty;
                // otherwise the JSON must be an object whose "data" entry is a list, and any other
                // shape leads to the error label.
                Dictionary<string, object> dictionaryResult = (string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult)) ? Json.Deserialize(result.RawResult) as Dictionary<string, object> : null;
                List<object> dictionaryData = dictionaryResult != null ? dictionaryResult["data"] as List<object> : null;

                if (dictionaryData == null)
                {
                    GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.LoadingFriendsError");
                    AdjustTitleLable(true);
                }
                // If we have invitable friends
                else if (dictionaryData.Count > 0)
                {
                    // Hide the facebook label
                    GetChildGameObject("PanelFacebook").SetActive(false);

                    // Show the panel for FB invitable friends
                    GetChildGameObject("PanelFriends").SetActive(true);

                    // Widgets must exist before DrawFriends, which walks listFriendsWidget.
                    InitFriendsList();

                    ParseFriends(dictionaryData);
                    DrawFriends();

                    // Check all by default
                    checkBoxSelectAll.Check(true);
                    CheckAll();

                    AdjustTitleLable(false);
                }
                // If there are no invitable friends, all friends are already in the game
                else
                {
                    GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.NoInvitableFriends");                
                }
            },
            delegate ()
            {
                GetChildLabel("LabelFacebook").text = Locales.Instance.Get("PopupInviteFriends.FailedToLoadFriends");
            });

            // Shows the count of the player's existing game friends right away, while the Graph
            // request is still pending.
            GetChildLabel("FriendsNum").text = gameClient.Player.Friends != null ? gameClient.Player.Friends.Count.ToString() : "0";
        }
        else
        {
            GameObject friendsBox = GetChildGameObject("FriendsBox");
            if (friendsBox != null)
                friendsBox.SetActive(false);
        }
    }

    private void ParseFriends(List<object> friends)
    {
        listFacebookFriends = new List<FacebookFriend>(friends.Count);

        // Each element must be a JSON object; the foreach casts every element to a dictionary.
        foreach (Dictionary<string, object> item in friends)
        {
            FacebookFriend facebookFriend = new FacebookFriend(item);
            listFacebookFriends.Add(facebookFriend);
        }
    }

    private void InitFriendsList()
    {
        // Always creates PlayerPerPage widgets, even for fewer friends; they stay hidden until
        // DrawFriends fills them.
        for (int i = 0; i < PlayerPerPage; ++i)
        {
            GameObject obj = InstantiateObject(InviteFriendsFriendWidget, virtualListFriends.transform);
            obj.transform.localScale = Vector3.one;

            InviteFriendsFriendWidget widget = obj.GetComponent<InviteFriendsFriendWidget>();
            widget.gameObject.SetActive(false);
            listFriendsWidget.Add(widget);
        }

        virtualListFriends.LayoutLater();
    }

    private void DrawFriends()
    {
        UpdateButtonsState();

        // Example: with 10 per page, 23 friends and posFriendList 20, the first three widgets show
        // friends 20 to 22 and the other seven are hidden; pos is passed to each widget as its
        // index.
        int pos = posFriendList;
        foreach (InviteFriendsFriendWidget widget in listFriendsWidget)
        {
            if (listFacebookFriends.Count > pos)
            {
                widget.gameObject.SetActive(true);
                widget.Init(listFacebookFriends[pos], defaultZ, pos);
                ++pos;
            }
            else
            {
                widget.gameObject.SetActive(false);
                ++pos;
            }
        }
    }

    private void UpdateButtonsState()
    {
        buttonLeft.gameObject.SetActive(posFriendList > 0);
        // With 23 friends and 10 per page, at position 10 the right button shows because 23 > 20;
        // at position 20 it hides because 23 > 30 is false.
        buttonRight.gameObject.SetActive(listFacebookFriends.Count > posFriendList + PlayerPerPage);
    }

    /// <summary>
    /// Does nothing before the list is loaded; the friend objects hold the selection that
    /// InviteFriends reads, while the widgets only mirror it.
    /// </summary>
    private void CheckAll()
    {
        if (listFacebookFriends != null)
        {
            bool isChecked = checkBoxSelectAll.IsChecked();

            foreach (FacebookFriend fbFriend in listFacebookFriends)
            {
                fbFriend.Select(isChecked);
            }

            foreach (InviteFriendsFriendWidget fbFriendWidget in listFriendsWidget)
            {
                fbFriendWidget.Select(isChecked);
            }
        }
    }

    // Launch the invitation
    private void InviteFriends(Action<bool> callback)
    {
        // Example: 120 selected friends give batches of 50, 50 and 20.
        friendsToInvite = new List<List<string>>();

        var batchFriends = new List<string>();
        var allFriends = new List<string>();

        int totalFriends = 0;

        foreach (FacebookFriend fbFriend in listFacebookFriends ?? new List<FacebookFriend>())
        {
            if (fbFriend.selected)
            {
                batchFriends.Add(fbFriend.id);
                allFriends.Add(fbFriend.id);
                ++totalFriends;
            }

            // The check runs after every friend, selected or not, but the count only grows on a
            // selection, so a batch closes exactly at its 50th selected id.
            if (totalFriends == 50)
            {
                friendsToInvite.Add(batchFriends);

                batchFriends = new List<string>();
                totalFriends = 0;
            }
        }

        // Adds the partial last batch; with nothing selected, friendsToInvite stays empty, nothing
        // is sent and the coroutine reports a cancel.
        if (totalFriends != 0)
        {
            friendsToInvite.Add(batchFriends);
        }

        StartCoroutine(ProcessInviteQueue(callback, allFriends));
    }

    private IEnumerator ProcessInviteQueue(Action<bool> callback, List<string> totalFriendsInvited)
    {
        int timesToSendInvitation = friendsToInvite.Count;
        List<string> currentBatch = new List<string>();
        List<string> sentFriends = new List<string>();

        for (int i = 0; i < timesToSendInvitation; ++i)
        {
            // Wait Sending invitation
            while (GameController.GetInstance().FBController.isSendingInvitation)
            {
                yield return new WaitForSeconds(0.5f);
            }

            currentBatch = friendsToInvite[i];
   
            // A copy is needed because currentBatch is cleared right after SendInvitation returns,
            // which also empties the list stored in friendsToInvite, before the success callback
            // can add its ids to sentFriends.
            List<string> batch = new List<string>(currentBatch);
            GameController.GetInstance().FBController.SendInvitation(Locales.Instance.Get("Facebook.Invitation"), currentBatch.ToArray(), success =>
            {
                if (success)
                    sentFriends.AddRange(batch);
                // The caller's callback receives every batch result, so it can run several times
                // per invite.
                callback(success);
            });
            currentBatch.Clear();
        }

        // Wait for the last invitation result
        while (GameController.GetInstance().FBController.isSendingInvitation)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // Any successful batch counts as success, and only the ids of batches that succeeded are
        // reported.
        if (sentFriends.Count > 0)
        {
            OnInviteSuccess(string.Empty, sentFriends);
        }
        else
        {
            OnInviteCancel();
        }

        Close();

        yield return null;
    }

    /// <summary>
    /// Returns 0 before the friend list is loaded.
    /// </summary>
    private int GetNumFriendsChecked()
    {
        int total = 0;
        foreach (FacebookFriend fbFriend in listFacebookFriends ?? new List<FacebookFriend>())
        {
            if (fbFriend.selected)
            {
                ++total;
            }
        }
        return total;
    }

    private void ButtonLeftPressed()
    {
        // The left and right buttons are shown only when the move keeps at least one friend on the
        // page, which keeps posFriendList in range.
        posFriendList -= PlayerPerPage;
        DrawFriends();
    }

    private void ButtonRightPressed()
    {
        posFriendList += PlayerPerPage;
        DrawFriends();
    }

    /// <summary>
    /// Notifies the game client with the number invited first, then the optional caller;
    /// ProcessInviteQueue passes an empty request id.
    /// </summary>
    private void OnInviteSuccess(string requestId, List<string> to)
    {
        Debug.Log($"????? OnInviteSuccess id {requestId}, send to {to.Count}");
        if (gameClient.OnFriendsInvited != null)
        {
            gameClient.OnFriendsInvited(to.Count);
        }

        if (onInviteSuccess != null)
        {
            onInviteSuccess(requestId, to);
        }
    }

    private void OnInviteCancel()
    {
        Debug.Log($"????? OnInviteCancel");
        if (onInviteCancel != null)
        {
            onInviteCancel();
        }
    }

    /// <summary>
    /// Passes the exception to the failure callback given to Init, if there is one.
    /// </summary>
    private void OnInviteFailure(Exception exception)
    {
        Debug.Log($"????? OnInviteFailure");
        if (onInviteFailure != null)
        {
            onInviteFailure(exception);
        }
    }
}
