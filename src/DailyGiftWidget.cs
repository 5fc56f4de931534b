/*
 * Shows one daily-gift choice. Init fills the label and sprite from a Benefit, then binds the
 * choose button to the action for the given RewardType: a Facebook link, permissions, a share,
 * friend invites or a video ad. On success the handlers open the received popup and close the
 * daily-gift popup; most also send a lobby action carrying this widget's benefit id, and some keep
 * flags in PlayerPrefs. The invite path runs in two asynchronous stages: GetFacebookFriends fills
 * listFacebookFriends during Init, and a later touch splits those ids into batches that a
 * coroutine sends one at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using Facebook.Unity;
using TaldaRio.FacebookSDK;

public class DailyGiftWidget : Widget
{
    public enum RewardType
    {
        FBLogin,
        Permissions,
        Share,
        InviteFriends,
        Video,
        LoginGoogle
    }

    tk2dTextMesh labelDescription;
    tk2dSprite spriteItem;
    Button chooseButton;
    public ShaderPreset normalPreset;
    public ShaderPreset creditsPreset;

    /// <summary>
    /// Benefit id from Init; it is sent with the gift request and, for the Facebook link, stored in
    /// PlayerPrefs.
    /// </summary>
    private int id;
    RewardType reward;
    /// <summary>
    /// Latches true once any invitation batch reports success and is never cleared, so later batch
    /// callbacks still take the reward path.
    /// </summary>
    bool giveReward = false;

    protected override void OnAwake()
    {
        base.OnAwake();
        labelDescription = GetChildLabel("LabelDescription");
        spriteItem = GetChildSprite("Item");
        chooseButton = GetChildButton("ButtonChoose");

        this.PropagateTouch = true;
        this.PropagateTouchPassThrough = true;
    }

    public void Init(Benefit benefit, RewardType typeOfReward)
    {
        this.id = benefit.GetId();
        this.reward = typeOfReward;

        // Any other description leaves the label and sprite unchanged.
        switch (benefit.Description)
        {
            case Benefit.BenefitDesc.LobbyItem:
                var item = benefit.GetValue() as Item;

                labelDescription.text = item.Title;
                // The image download fills the item sprite; its completion callback is empty, so
                // nothing else happens when it finishes.
                DownloadImage(item.StoreGraphic, spriteItem.gameObject, DownloadController.CacheType.ExpireTime, null, new Vector2(), (result, go) =>
                {
                });
                break;
            case Benefit.BenefitDesc.LobbyCoins:
                labelDescription.text = Locales.GetInstance().Get("Generic.Currency.Coins") + "\n" + benefit.GetValue().ToString();
                spriteItem.SetSprite("coins");
                break;
            case Benefit.BenefitDesc.LobbyCredits:
                labelDescription.text = Locales.GetInstance().Get("Generic.Currency.Credits") + "\n" + benefit.GetValue().ToString();
                spriteItem.SetSprite("credits");
                break;
        }

        switch (reward)
        {
            case RewardType.FBLogin:
                // Each handler captures benefit and typeOfReward, so the received popup shows the
                // same gift this widget displays.
                chooseButton.OnTouched = _ =>
                {
                    GameController.Instance.Connection.MatchFacebookAccount(success =>
                    {
                        if (!success) return;
                        // Only the first linked gift's id is stored; later links leave the
                        // existing value in place.
                        if (!PlayerPrefs.HasKey("dailyGift.facebook"))
                        {
                            PlayerPrefs.SetInt("dailyGift.facebook", this.id);
                        }
                        GameController.Instance.CurrentScene.OpenPopupUnique<PopupDailyGiftReceived>(p =>
                        {
                            p.Init(benefit, typeOfReward);
                        });
                        ClosePopup<PopupDailyGift>();
                    });
                };
                break;
            case RewardType.InviteFriends:
                // Friend loading starts at Init so the list can arrive before the player touches
                // the button; a touch before it arrives finds no friends to invite.
                GetFacebookFriends();

                chooseButton.OnTouched = _ =>
                {
                    // This callback runs once for each invitation batch.
                    InviteFriends(res =>
                    {
                        if (res)
                        {
                            giveReward = true;
                        }

                        // The reward needs both a successful batch and the finished flag, which
                        // ProcessInviteQueue sets only after its loop has handed off every batch.
                        if (giveReward && inviteQueueFinished)
                        {
                            // GetInt returns 0 when the key is absent, so the first reward earned
                            // by inviting stores 1.
                            int invited = PlayerPrefs.GetInt("dailyGift.invite");
                            invited++;

                            PlayerPrefs.SetInt("dailyGift.invite", invited);
                            
                            gameClient.RequestLobbyAction("social.dailyGift", 10, this.id);
                            GameController.Instance.CurrentScene.OpenPopupUnique<PopupDailyGiftReceived>(p =>
                            {
                                p.Init(benefit, typeOfReward);
                            });
                            ClosePopup<PopupDailyGift>();
                        }
                    });
                };
                break;
            case RewardType.LoginGoogle:
                chooseButton.OnTouched = _ =>
                {
                };
                break;
            case RewardType.Permissions:
                chooseButton.OnTouched = _ =>
                {
                    FacebookController fbController = GameController.Instance.FBController;
                    // The read scopes are checked only after the publish scope check runs its
                    // action, and the gift is requested only after both have run.
                    fbController.CheckScopeAndRun("publish_actions", false, () =>
                    {
                        fbController.CheckScopeAndRun("email,user_birthday,user_friends", true, () =>
                        {
                            gameClient.RequestLobbyAction("social.dailyGift", 10, this.id);
                            GameController.Instance.CurrentScene.OpenPopupUnique<PopupDailyGiftReceived>(p =>
                            {
                                p.Init(benefit, typeOfReward);
                            });

                            ClosePopup<PopupDailyGift>();
                        });
                    });
                };
                break;
            case RewardType.Share:
                chooseButton.OnTouched = _ =>
                {
                    FacebookController.ShareStandard(res =>
                    {
                        // A result whose raw text reports cancellation, or one that carries an
                        // error, grants nothing and leaves the popup open.
                        if (!res.RawResult.Contains("\"cancelled\":true") && string.IsNullOrEmpty(res.Error))
                        {
                            gameClient.RequestLobbyAction("social.dailyGift", 10, this.id);
                            PlayerPrefs.DeleteKey("dailyGift.video"); //Reset the flag in order to allow the player to collect again the video reward
                            GameController.Instance.CurrentScene.OpenPopupUnique<PopupDailyGiftReceived>(p =>
                            {
                                p.Init(benefit, typeOfReward);
                            });
                            ClosePopup<PopupDailyGift>();
                        }
                    });
                };
                break;
            case RewardType.Video:
                chooseButton.OnTouched = _ =>
                {
                    AdController.Instance.PlayAd("idle", false, ok =>
                    {
                        // With no ad available the player sees an error popup, but the video flag
                        // is still set and RequestHaveRewardAction is sent from inside that
                        // popup's init callback.
                        if (!ok)
                        {
                            OpenPopup<PopupError>(p =>
                            {
                                p.SetText(Locales.GetInstance().Get("PopupError.NoVideosAvailable"));
                                p.SetFeedback(PopupError.FeedbackType.Neutral);

                                PlayerPrefs.SetString("dailyGift.video", "done");
                                gameClient.RequestHaveRewardAction("social.dailyGift", 0);
                            });
                        }
                        else
                        {
                            PlayerPrefs.SetString("dailyGift.video", "done");
                            gameClient.RequestLobbyAction("social.dailyGift", 10, this.id);

                            GameController.Instance.CurrentScene.OpenPopupUnique<PopupDailyGiftReceived>(p =>
                            {
                                p.Init(benefit, typeOfReward);
                            });
                        }

                        // The daily-gift popup closes whether or not the ad played.
                        ClosePopup<PopupDailyGift>();
                    });
                };
                break;
            default:
                // Reached only by values outside the six members, since each member has its own
                // case.
                Debug.LogError("Reward not supported.");
                break;
        }
    }
    
    /// <summary>
    /// Filled asynchronously by ParseFriends and null until the friend list has arrived.
    /// </summary>
    List<FacebookFriend> listFacebookFriends;
    /// <summary>
    /// Invitation batches of at most 50 ids each, rebuilt on every invite touch.
    /// </summary>
    List<List<string>> friendsToInvite;

    /// <summary>
    /// Requests invitable friends only for Facebook logins. The raw result is parsed as JSON only
    /// when there is no error and the text is non-empty, and its "data" array goes to ParseFriends
    /// only if it has entries, so a failed or empty response leaves listFacebookFriends unchanged.
    /// </summary>
    void GetFacebookFriends()
    {
        if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
        {
            GameController.GetInstance().FBController.ListInvitableFriends(result =>
            {
                Dictionary<string, object> dictFacebookFriends = string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult) ? MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object> : null;
                List<object> friends = dictFacebookFriends != null ? dictFacebookFriends["data"] as List<object> : null;

                if (friends != null && friends.Count > 0)
                {
                    ParseFriends(friends);
                }
            },
            () =>
            {
                Debug.Log("Failed to load friends");
            });
        }
    }

    private void ParseFriends(List<object> friends)
    {
        listFacebookFriends = new List<FacebookFriend>(friends.Count);

        if (friends.Count > 0)
        {
            // Each entry is cast to a JSON object dictionary, from which FacebookFriend builds
            // itself.
            foreach (Dictionary<string, object> f in friends)
            {
                FacebookFriend ff = new FacebookFriend(f);
                listFacebookFriends.Add(ff);
            }
        }
    }

    /// <summary>
    /// Splits friend ids into batches of 50. For example, 120 friends give batches of 50, 50 and
    /// 20, while exactly 100 give two batches and no empty third one because inv is back at 0. With
    /// no friends the queue is empty, the coroutine only sets the finished flag, and the callback
    /// is never invoked.
    /// </summary>
    private void InviteFriends(Action<bool> callback)
    {
        friendsToInvite = new List<List<string>>();
        List<string> invitations = new List<string>();

        int inv = 0;

        if (listFacebookFriends != null && listFacebookFriends.Count > 0)
        {
            for (int i = 0; i < listFacebookFriends.Count; i++)
            {
                FacebookFriend f = listFacebookFriends[i];
                invitations.Add(f.id);

                inv++;

                if (inv == 50)
                {
                    friendsToInvite.Add(invitations);
                    invitations = new List<string>();
                    inv = 0;
                }
            }
        }

        if (inv != 0)
        {
            friendsToInvite.Add(invitations);
        }

        // The coroutine is hosted on the GameController, so it keeps running even if this widget's
        // object goes away.
        GameController.Instance.StartCoroutine(ProcessInviteQueue(callback));
    }

    /// <summary>
    /// Set to true by ProcessInviteQueue once every batch has been handed to SendInvitation, and
    /// never reset.
    /// </summary>
    bool inviteQueueFinished;

    IEnumerator ProcessInviteQueue(Action<bool> callback)
    {
        int timesToSendInvitation = friendsToInvite.Count;
        List<string> list = new List<string>();

        if (timesToSendInvitation > 0)
        {
            for (int i = 0; i < timesToSendInvitation; i++)
            {
                // Polls every half second while the controller is still sending an earlier
                // invitation, so only one request is in flight at a time.
                while (GameController.Instance.FBController.isSendingInvitation)
                {
                    yield return new WaitForSeconds(0.5f);
                }

                list = friendsToInvite[i];
                // ToArray copies the ids before the batch list is cleared on the next line. The
                // same callback is passed for every batch.
                GameController.GetInstance().FBController.SendInvitation(Locales.GetInstance().Get("Facebook.Invitation"), list.ToArray(), callback);
                list.Clear();
            }
        }

        // The reward check in Init reads this flag inside each batch callback.
        inviteQueueFinished = true;
        yield return null;
    }
}
