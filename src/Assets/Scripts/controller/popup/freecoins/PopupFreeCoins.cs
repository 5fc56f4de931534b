/*
 * Builds the free-coins popup by attaching a touch handler to each button in OnAwake: a rewarded
 * video, friend invites, an offer wall, a liked page and a share. Server flags on the game client
 * decide whether the video and offers buttons stay active. The share button is shrunk to zero
 * scale in OnStart and stays hidden until the server answers the "social.share" reward-action
 * request sent from OnAwake. CheckIfRewardIsAvailable, subscribed to "lobby.haveRewardAction",
 * then either grows the button in or deactivates it.
 */
using System.Collections.Generic;

using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio;
using Sfs2X.Entities.Data;
using TaldaRio.FacebookSDK;

public class PopupFreeCoins : Popup
{
    /// <summary>
    /// Kept as a field because OnStart and the server reply handler both reach the share button
    /// after OnAwake has looked it up.
    /// </summary>
    Button    shareButton;
    
    protected override void OnAwake()
    {
        base.OnAwake();

        GetChildButton("ButtonClose").OnTouched = delegate(Button _)
        {
            Close();
        };

        GetChildButton("ButtonVideo").OnTouched = delegate(Button _)
        {
            // The popup closes before the ad starts, so the failure callback looks up the current
            // scene itself instead of relying on this popup.
            Close();

            AdController.Instance.PlayAd("reward", true, delegate(bool ok)
            { 
                // A false result means no ad was shown; the player gets a neutral error with the
                // localized no-videos text.
                if (!ok)
                {
                    Scene scene = GameController.GetCurrentScene();

                    if (scene)
                    {
                        scene.OpenPopup<PopupError>(delegate(PopupError p)
                        {
                            p.SetText(Locales.Instance.Get("PopupError.NoVideosAvailable"));
                            p.SetFeedback(PopupError.FeedbackType.Neutral);
                        });
                    }
                }
            });
        };

        GetChildButton("ButtonInviteFriends").OnTouched = delegate(Button _)
        {
            Scene scene = GameController.GetCurrentScene();

            // Closing and opening the invite popup happen only when a scene exists and the
            // Facebook login check passes; otherwise this popup stays open.
            if (scene && scene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder"))
            {
                Close();

                scene.OpenPopup<PopupInviteFriends>(delegate(PopupInviteFriends p)
                {
                    p.Init();
                });
            }
        };

        GetChildButton("ButtonMoreOffers").OnTouched = delegate(Button _)
        {
            // Unlike the invite button, this one closes first and captures the scene before the
            // offer is shown, so the failure callback opens its error on that same scene.
            Close();

            Scene scene = GameController.GetCurrentScene();

            if (scene)
            {
                AdController.Instance.Find<TrialPayProvider>().Map(delegate(TrialPayProvider trialpay)
                {
                    trialpay.ShowAd("coins", false, null, delegate(bool ok)
                    { 
                        if (!ok)
                        {                    
                            scene.OpenPopup<PopupError>(delegate(PopupError p)
                            {
                                p.SetText(Locales.Instance.Get("PopupError.NoVideosAvailable"));
                                p.SetFeedback(PopupError.FeedbackType.Neutral);
                            });
                        }
                    });
                });
            }
        };
        
        // configurar el botón de acuerdo a lo del servidor 
        if (!GameController.Instance.Client.ShowOfferwalls)
        {
            GetChildButton("ButtonMoreOffers").SetActive(false);
        }
        
        GetChildButton("ButtonLike").OnTouched = delegate(Button _)
        {            
            // The handler is attached before Close() so that it is already in place when closing
            // raises OnPostDie; the page opens from that event, not at the touch.
            OnPostDie += delegate(Node __)
            {
                Utils.OpenInWebView("https://www.facebook.com/ExampleGamesPage");
            };

            Close();
        };

        shareButton = GetChildButton("ButtonShare");

        shareButton.OnTouched = delegate(Button _)
        {           
            Scene scene = GameController.GetCurrentScene();

            if (scene && scene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder"))
            {
                Close();

                FacebookController.ShareStandard();
            }
        };
        
        // configurar el botón de acuerdo a lo del servidor 
        if (!GameController.Instance.Client.ShowRewards)
        {
            GetChildButton("ButtonVideo").SetActive(false);
        }
        
        // The answer arrives as "lobby.haveRewardAction" and decides whether the share button is
        // shown.
        GameClient.Instance.RequestHaveRewardAction("social.share", 0);
        
        // Lays out the grid after the video and offers buttons may have been deactivated above.
        GetChildWidget<GridLayout>("Buttons").Map(delegate(GridLayout b)
        {
            b.Layout();
        });
    }
           
    protected override void OnStart()
    {
        base.OnStart();

        // The share button starts collapsed; CheckIfRewardIsAvailable scales it back to 1 when
        // sharing pays coins.
        shareButton.transform.localScale = UnityEngine.Vector3.zero;
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerEvent("lobby.haveRewardAction", CheckIfRewardIsAvailable);
    }

    void OnRewardAction(ServerCommand command)
    {
        // Reads the same payload shape as CheckIfRewardIsAvailable but only logs each benefit; no
        // widget is changed.
        SFSObject data = command.SmartFoxEvent.Params["params"] as SFSObject;

        if (data.ContainsKey("benefits"))
        {
            List<Benefit> benefits;
            benefits = SFSObjectWrapper<Benefit>.CreateFromArray(data.GetSFSArray("benefits"));

            for (int k = 0; k < benefits.Count; k += 1)
            {
                Debug.Log(benefits[k].ToString());
            }
        }
    }

    /// <summary>
    /// The first coins benefit shows the button and returns at once. A missing "benefits" key, an
    /// empty array or a list without coins falls through to hiding. For example, with benefits
    /// [gems, coins], k=0 is skipped and k=1 shows the button.
    /// </summary>
    void CheckIfRewardIsAvailable(ServerCommand command)
    {
        SFSObject data = command.SmartFoxEvent.Params["params"] as SFSObject;

        if (data.ContainsKey("benefits"))
        {
            List<Benefit> benefits;
            benefits = SFSObjectWrapper<Benefit>.CreateFromArray(data.GetSFSArray("benefits"));

            for (int k = 0; k < benefits.Count; k += 1)
            {
                if (benefits[k].IsCoins())
                {
                    // animar para mostrar
                    shareButton.SetActive(true);
                    shareButton.Enable();
                    // Scales from the zero set in OnStart to 1 over one time unit with an elastic
                    // overshoot; when it finishes, the grid is laid out again so the button takes
                    // its place.
                    shareButton.RunAction(
                        new NodeActionScaleTo(1, 1).SetInterpolator(new Interpolator.ElasticOut(1)).OnFinish(_ => {
                            GetChildWidget<GridLayout>("Buttons").LayoutLater();
                        })
                    );
                    return;
                }
            }    
        }
        
        // ocultar inmediatamente
        shareButton.gameObject.SetActive(false);
        shareButton.Disable();
    }
}
