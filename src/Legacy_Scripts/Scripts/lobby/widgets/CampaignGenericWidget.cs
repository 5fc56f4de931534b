/*
 * Fills one campaign entry inside a PopupCampaign from a server object and picks one of three
 * modes from its lower-cased "extraInfo" string: a nickname-change layout, a Christmas lottery
 * with a number selector and a currency price, or a generic accept button that goes to a
 * destination byte read from the nested "a" object. Callers run Init, then PostInit, then OnReady
 * for the image. PostInit either sets IsReady and CanShow at once or asks the server about a
 * reward action, and the reply in OnReceivedHaveRewardAction rewires the accept button. A lottery
 * purchase is a delete-currency request whose server callback confirms the ticket, and invite-all
 * campaigns send Facebook friend ids through a coroutine in batches of 50.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;
using Facebook.Unity;
using TaldaRio.FacebookSDK.MiniJSON;
using TaldaRio.Extensions;
using TaldaRio;
using TaldaRio.UI.Widgets;

namespace TaldaRio {
public class CampaignGenericWidget : TaldaRio.Node {
	/// <summary>
	/// Values are cast straight from the "d" byte, so any byte is accepted; values with no case in
	/// MoveToDestination only close the popup.
	/// </summary>
	private enum CampaignDestination {
		STORE = 0,
		ACHIEVEMENT = 1,
		RANK = 2,
		COINS = 3,
		CREDITS = 4,
		MYITEMS = 5,
		HELP = 6,
		LIKE = 7,
		SUBSCRIBE = 8,
		INVITE = 9,
		SHARE = 10,
		SHARE_CUSTOM = 11,
		PLAY = 12,
		URL = 13,
		UNKNOWN = 255,
	}

	/// <summary>
	/// Init stores this lower-cased, and an empty value selects the generic mode.
	/// </summary>
	private string extraInfo = string.Empty;

	private Button buttonSelect;

    private tk2dTextMesh labelTitle, labelDescription;

    private GameObject genericLayout, changeNicknameLayout;

    private Button moreInfoButton;

    private Button acceptNameButton;

    private Button changeNameButton;

    private tk2dTextMesh labelUserName;
	
	/// <summary>
	/// Both flags are set by PostInit, or for reward-action campaigns by the server reply.
	/// </summary>
	public bool IsReady { get; private set; }
	public bool CanShow { get; private set; }
    private CampaignDestination destination;
    private ISFSObject campaign, campaignData;
    private string remoteResource;

	public const string EXTRA_INFO_INVITE_ALL="inviteAllFriendsDirectPrizeMobile";
	public const string INVITE_ALL_REWARD_ACTION="inviteAllFriendsDirectPrizer";

	public const string EXTRA_INFO_NICKNAME = "changenickname";
	public const string EXTRA_INFO_NICKNAME_VIP = "changenicknamevip";

	public const string CHRISTMAS_REWARD_ACTION = "campaign.christmasLottery";
	public const string EXTRA_INFO_CHRISTMAS_LOTTERY = "campaign.christmasLottery";
	public const string CHRISTMAS_DEL_CURENCY = "christmaslottery";
	public const int CHRISTMAS_REWARD_ACTION_USAGE = 0;
	public const int CHRISTMAS_REWARD_ACTION_REQUIRED = 100000;

	private NumberSelectorWidget christmasSelector = null;
	/// <summary>
	/// Holds the chosen ticket between the delete-currency request and its server callback, which
	/// sends it on.
	/// </summary>
	private int cachedLlotteryTicket;
	/// <summary>
	/// Stays null unless Init took the Christmas branch, and RequestLotteryTicket and
	/// OnReceivedDeleteCurrency read it without a null check.
	/// </summary>
	private Pair<CurrencyType, long> lotteryPrice = null;

	public const string EXTRA_INFO_USE_WEBVIEW = "webview";

	private PopupCampaign parentPopup;
	private bool giveReward;

	protected override void OnAwake()
	{
		base.OnAwake();
        // The parent must carry a PopupCampaign, because Close and the selector's sorting layer
        // depend on it.
        parentPopup = transform.parent.GetComponent<PopupCampaign>();
        this.labelTitle = GetChildLabel("LabelTitle");
        this.labelDescription = GetChildLabel("LabelDescription");
        this.changeNicknameLayout = GetChildGameObject("ChangeNicknameLayout");
        this.genericLayout = GetChildGameObject("GenericLayout");

		if (CurrentScene != null) {
			// Removed again in OnDie so the scene stops calling into this widget once it is gone.
			CurrentScene.OnReceivedDeleteCurrencyCallback += OnReceivedDeleteCurrency;
		}
    }

	protected override void OnDie() {
		base.OnDie();
		if (CurrentScene != null) {
			CurrentScene.OnReceivedDeleteCurrencyCallback -= OnReceivedDeleteCurrency;
		}
    }
	
    /// <summary>
    /// Returns true only for the lottery reason, after closing the loading popup that
    /// RequestLotteryTicket opened. The server may report the amount as negative, so Abs is
    /// compared: a price of 20000 and an amount of -20000 match, and the ticket is confirmed. A
    /// different amount opens the currency packs instead.
    /// </summary>
    private bool OnReceivedDeleteCurrency(string reason, long amount) {
		if (reason.Equals(CHRISTMAS_REWARD_ACTION)) {
			ClosePopup<PopupLoading>(CHRISTMAS_REWARD_ACTION);
			if (lotteryPrice.Second == System.Math.Abs(amount)) {
				// The server receives the chosen ticket plus one, so ticket 41 is sent as 42.
				gameClient.RequestLobbyAction(CHRISTMAS_REWARD_ACTION, cachedLlotteryTicket + 1);
				Close();
				ShowErrorMessage(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupCampaign.ChristmasLottery.Confirmed", cachedLlotteryTicket), PopupError.FeedbackType.Success, false);
			} else {
				gameClient.RequestCurrencyPacks(lotteryPrice.First);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// The loading popup is tagged with the action key so OnReceivedDeleteCurrency can close that
	/// exact popup. A player without enough currency is sent to the packs for that currency.
	/// </summary>
	public void RequestLotteryTicket(int ticket) {
		cachedLlotteryTicket = ticket;

		if (gameClient.Player.UserVariables.HasEnoughCurrency(lotteryPrice.First, lotteryPrice.Second)) {
			gameClient.RequestDeleteCurrency(CHRISTMAS_REWARD_ACTION, lotteryPrice.Second, lotteryPrice.First);

			OpenPopup<PopupLoading>(popup => {
				popup.SetText(Singleton<Locales,SingletonNoFeatures>.GetInstance().Get("PopupLoading.waiting"), string.Empty);
			}, null, CHRISTMAS_REWARD_ACTION);
		} else {
			gameClient.RequestCurrencyPacks(lotteryPrice.First);
		}
	}

	public bool CheckExtraInfo(string key) {
		return extraInfo.EqualsIgnoreCase(key);
	}

    public void Init(ISFSObject campaign, string title, string message, string img) {
        this.campaign = campaign;
        this.remoteResource = img;
        this.changeNicknameLayout.SetActive(false);
        
        // Each label is shown only when its text is non-empty.
        this.labelTitle.SetActive(!string.IsNullOrEmpty(title));
        if (this.labelTitle.IsActive()) {
            this.labelTitle.text = title;
        }
        this.labelDescription.SetActive(!string.IsNullOrEmpty(message));
        if (this.labelDescription.IsActive()) {
            
            this.labelDescription.text = message;
        }

        buttonSelect = GetChildButton("ButtonAccept");
		if(buttonSelect != null) {
			// Clears any price so that only the lottery branch below shows one.
			buttonSelect.SetPrice(null);
		}

        this.campaignData = this.campaign.GetSFSObject("a");
        // A missing "a" object or "d" key yields UNKNOWN, and touching the button then only closes
        // the popup.
        destination = (campaignData != null && campaignData.ContainsKey("d")) ? (CampaignDestination)campaignData.GetByte("d") : CampaignDestination.UNKNOWN;

        // CheckExtraInfo compares ignoring case, so mixed-case constants such as
        // CHRISTMAS_REWARD_ACTION still match this lower-cased value.
        extraInfo = campaign.GetString("extraInfo", string.Empty).ToLowerInvariant();

		if (CheckExtraInfo(EXTRA_INFO_NICKNAME) || CheckExtraInfo(EXTRA_INFO_NICKNAME_VIP))
        {
            changeNicknameLayout.SetActive(true);
            genericLayout.SetActive(false);
            labelUserName = GetChildLabel("LabelUserName");
            moreInfoButton = GetChildButton("ButtonMoreInfo");
            acceptNameButton = GetChildButton("ButtonAcceptName");
            changeNameButton = GetChildButton("ButtonChangeName");

            labelUserName.text = gameClient.Player.UserVariables.NickName;

            acceptNameButton.OnTouched = (b) => { Close(); };
            moreInfoButton.OnTouched = (b) =>
            {
                string url = campaignData != null ? campaignData.GetString("url", string.Empty) : string.Empty;
                if (!string.IsNullOrEmpty(url))
                {
                    Utils.OpenInWebView(url, false, true, true);
                }
            };

            changeNameButton.OnTouched = (b) =>
            {
                OpenPopup<PopupChangeNick>(p => p.Init(-1));
                Close();
            };

			// The plain nickname variant hides the change-name button and moves the other two to
			// placeholder positions; the VIP variant keeps all three buttons.
			if (CheckExtraInfo(EXTRA_INFO_NICKNAME)) {
				changeNameButton.gameObject.SetActive(false);
     
				Vector3 posAccept = GetChildGameObject("AcceptButtonVirtualPos").transform.localPosition;
				
				Vector3 posMoreInfo = GetChildGameObject("MoreInfoButtonVirtualPos").transform.localPosition;
				
				acceptNameButton.transform.localPosition = posAccept;
				moreInfoButton.transform.localPosition = posMoreInfo;
			}
            
		} else if (CheckExtraInfo(CHRISTMAS_REWARD_ACTION)) {
			// The selector accepts 0 to 99999 inclusive and arrives through a callback.
			// christmasSelector stays null until then, and CanShow later depends on it having
			// arrived. It copies the parent popup's sorting layer and sits 120 units above this
			// widget's origin.
			NumberSelectorWidget.CreateWidget(IntervalFactory.Build<int>(0, 99999, IntervalBounds.Closed, IntervalBounds.Closed), selector => {
				if (selector != null) {
					selector.gameObject.SetSortingLayerRecursively(parentPopup.GetSortingLayer());
					selector.transform.localPosition = new Vector3(0, 120f, 0);
					christmasSelector = selector;
				}
				}, transform, "LotteryNumberSelectorWidget", false);
				
				// Price comes from the delete-currency settings for "christmaslottery", with Coins
				// and 20000 passed as the fallbacks.
				lotteryPrice = new Pair<CurrencyType, long>(
				gameClient.GetDelCurrencyCurrency(CHRISTMAS_DEL_CURENCY, CurrencyType.Coins),
				gameClient.GetDelCurrencyPrice(CHRISTMAS_DEL_CURENCY, 20000L));

			if(buttonSelect != null) {
				// A shown price also makes the later touch handler skip its confirmation dialog,
				// because that handler checks HasPrice.
				buttonSelect.SetPrice(lotteryPrice);
			}
        } else {
            if (buttonSelect != null) {
            
                // Only the generic mode is bound here; the lottery and invite-all buttons are
                // bound when the server's reward-action reply arrives.
                buttonSelect.OnTouched = (b) => {
                    MoveToDestination();
                };
            }
		}
		
		// override button label with extraInfo.
		string key;
		// Looks up "PopupCampaign.<extraInfo>.AcceptButton", for example
		// "PopupCampaign.webview.AcceptButton". When the key exists, the LocalizedLabel is
		// disabled so it does not overwrite the text.
		if (!string.IsNullOrEmpty(extraInfo)
			&& Singleton<Locales, SingletonNoFeatures>.Instance
			.TryGet(string.Format("PopupCampaign.{0}.AcceptButton", extraInfo), out key)
			&& buttonSelect != null
			&& buttonSelect.ButtonLabel != null) {
			buttonSelect.ButtonLabel.text = key;
			buttonSelect.ButtonLabel.GetComponent<LocalizedLabel>().Map(label => label.enabled = false);
		}
    }
	
	public void PostInit () {
		// Subscribes before sending the request so the reply cannot arrive unhandled. Invite-all
		// and lottery campaigns stay not ready until that reply comes. Any other non-empty
		// extraInfo except "webview" logs a warning and ends up ready but hidden.
		SubscribeToServerExtension("lobby.haveRewardAction", OnReceivedHaveRewardAction);
		if(CheckExtraInfo(EXTRA_INFO_INVITE_ALL)) {
			gameClient.RequestHaveRewardAction(INVITE_ALL_REWARD_ACTION, 1);
		} else if(CheckExtraInfo(CHRISTMAS_REWARD_ACTION)) {
			gameClient.RequestHaveRewardAction(CHRISTMAS_REWARD_ACTION, CHRISTMAS_REWARD_ACTION_USAGE);
		} else if(CheckExtraInfo(EXTRA_INFO_USE_WEBVIEW)){
			IsReady = true;
			CanShow = true;
		} else if (!string.IsNullOrEmpty(extraInfo)) {
			PSLog.W(CommonLogCategories.Campaigns)(PSLog.Format(CommonLogCategories.Campaigns, "Campaing might be broken, unkown extraInfo:{0} found.", extraInfo));
			IsReady = true;
			CanShow = false;
		} else {
			IsReady = true;
			CanShow = true;
		}
	}

    public void OnReady()
    {
		// The image is fetched only when a URL was given, into the child "SpriteCampaignImage",
		// with expire-time caching.
		if(!string.IsNullOrEmpty(remoteResource)) {
			DownloadImage(remoteResource, transform.FindChild("SpriteCampaignImage").gameObject, DownloadController.CacheType.ExpireTime);
		}
    }

    /// <summary>
    /// STORE, MYITEMS, LIKE, SUBSCRIBE, SHARE_CUSTOM and UNKNOWN have no case, and every path ends
    /// by closing the popup.
    /// </summary>
    private void MoveToDestination() {
        switch (this.destination) {
            case CampaignDestination.PLAY:
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestPlayNow();
                break;
            case CampaignDestination.COINS:
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Coins);
                break;
            case CampaignDestination.CREDITS:
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Credits);
                break;
            case CampaignDestination.SHARE:
                TaldaRio.FacebookSDK.FacebookController.ShareStandard();
                break;
            case CampaignDestination.URL:
                string url = campaignData != null ? campaignData.GetString("url", string.Empty) : string.Empty;
                if (!string.IsNullOrEmpty(url))
                {
					// The "webview" extraInfo opens the URL in the in-app web view instead of the
					// external browser; an empty URL opens nothing.
					if(CheckExtraInfo(EXTRA_INFO_USE_WEBVIEW)) {
						Utils.OpenInWebView(url, false, true, true);
					} else {
						Utils.OpenInBrowser(url);
					}
                    
                }
                break;
            case CampaignDestination.INVITE:
                OpenPopup<PopupInviteFriends>(p => p.Init());
                break;
            case CampaignDestination.HELP:
                Utils.OpenInWebView(Singleton<Locales,SingletonNoFeatures>.GetInstance().Get("game.url_help"), false, true, true);
                break;
            case CampaignDestination.ACHIEVEMENT:
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestAchievementList(PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdUser);
                break;
            case CampaignDestination.RANK:
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestRankingStatus();
                break;
        }
        Close();
    }

    /// <summary>
    /// Replies for other action names return early without setting IsReady. Both handled actions
    /// end with IsReady true, but CanShow becomes true only when invite-all gets a "benefits"
    /// array, or when the lottery reply has "required" equal to 100001 and the selector already
    /// exists.
    /// </summary>
    private void OnReceivedHaveRewardAction(ISFSObject obj) {
        string action = obj.GetString("d", string.Empty);
        if (!action.Equals(INVITE_ALL_REWARD_ACTION) && !action.Equals(CHRISTMAS_REWARD_ACTION)) return;
        if (action.Equals(INVITE_ALL_REWARD_ACTION)) {
            ISFSArray benefits = obj.GetArray("benefits", null);
            if (benefits != null) {
                // Friends are loaded now so the list is ready by the time the button is touched.
                GetFacebookFriends();
                buttonSelect = GetChildButton("ButtonAccept");
                buttonSelect.OnTouched = (b) => {
                    InviteFriends((res) => {
                        if (res) {
                            // giveReward stays true once any batch succeeds. The reward count is
                            // the number of batches, not the number of friends: 120 friends give
                            // 3.
                            giveReward = true;
                        }
                        if (giveReward && inviteQueueFinished) {
                            gameClient.RequestLobbyAction(INVITE_ALL_REWARD_ACTION, friendsToInvite.Count);
                        }
                    });
                };
				CanShow = true;
            }
        } else if(action.Equals(CHRISTMAS_REWARD_ACTION)) {
			if(CheckExtraInfo(CHRISTMAS_REWARD_ACTION)) {
				int required = obj.GetInt("required", -1);
				if (required == CHRISTMAS_REWARD_ACTION_REQUIRED + 1) {
					buttonSelect = GetChildButton("ButtonAccept");

					buttonSelect.OnTouched = b => {
						if(christmasSelector != null && lotteryPrice != null) {
							// An invalid selector value shows an error built with the range 1 to
							// 99999.
							if(christmasSelector.IsValid) {
								if(buttonSelect.HasPrice) {
									RequestLotteryTicket(christmasSelector.Value);
								} else {
									ShowDialog(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupCampaign.ChristmasLottery.Confirmation.Title"),
										Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupCampaign.ChristmasLottery.Confirmation.Message", christmasSelector.Value,
									                                                          lotteryPrice.Second.ToStringLocale(),
									                                                          lotteryPrice.First.ToStringLocale(lotteryPrice.Second == 1)),
										res => {
											if(res == PopupGeneric.ResultCode.Accept) {
												RequestLotteryTicket(christmasSelector.Value);
											}
										}, hasCancel: true, locale: false);
								}
							} else
							{
								ShowErrorMessage(Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupCampaign.ChristmasLottery.Errors.InvalidTicket", 1, 99999), PopupError.FeedbackType.Error, false);
							}
						}
					};
					CanShow = christmasSelector != null;
				}
			}
        }

        IsReady = true;
    }

    private void GetFacebookFriends() {		
		// Only Facebook logins load friends. Otherwise listFacebookFriends stays null,
		// InviteFriends makes no batches, and any reward request reports 0.
		if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook) {
			GameController.GetInstance().FBController.ListInvitableFriends(result => {
				// Friends are parsed only when the call reports no error and the raw JSON has a
				// non-empty top-level "data" list.
				Dictionary<string, object> data = string.IsNullOrEmpty(result.Error) && !string.IsNullOrEmpty(result.RawResult) ?
					Json.Deserialize(result.RawResult) as Dictionary<string, object> : null;
				List<object> friends = data != null ? data["data"] as List<object> : null;
				
				if (friends != null && friends.Count > 0) {
					ParseFriends(friends);
				}
			}, () => {
				Debug.Log("Failed to load friends");
			});
		}
    }

    private void ParseFriends(List<object> friends) {
        // Each call replaces the previous list.
        listFacebookFriends = new List<FacebookFriend>(friends.Count);

        foreach (Dictionary<string, object> raw in friends) {
            FacebookFriend friend = new FacebookFriend(raw);
            listFacebookFriends.Add(friend);
        }
    }

    /// <summary>
    /// Groups ids into batches of 50, so 120 friends give batches of 50, 50 and 20. The coroutine
    /// runs on the GameController instance, not on this widget.
    /// </summary>
    private void InviteFriends(System.Action<bool> callback) {
        friendsToInvite = new List<List<string>>();

        List<string> items = new List<string>();

        int size = 0;
        foreach (FacebookFriend friend in listFacebookFriends ?? new List<FacebookFriend>()) {
            items.Add(friend.id);
            size++;

            if(size == 50) {
                friendsToInvite.Add(items);
                items = new List<string>();
                size = 0;
            }
        }

        if(size != 0) {
            friendsToInvite.Add(items);
        }
        
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.StartCoroutine(ProcessInviteQueue(callback));
    }

    /// <summary>
    /// Before each batch it waits in half-second steps while an invitation is still being sent. The
    /// same callback is passed with every batch, so it can run once per batch.
    /// </summary>
    private System.Collections.IEnumerator ProcessInviteQueue(System.Action<bool> callback) {
        int timesToSendInvitation = friendsToInvite.Count;
        List<string> item = new List<string>();

        for (int i = 0; i < timesToSendInvitation; i++) {
            while (GameController.GetInstance().FBController.isSendingInvitation) {
                yield return new WaitForSeconds(.5f);
            }

            item = friendsToInvite[i];

			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.SendInvitation(Singleton<Locales,SingletonNoFeatures>.GetInstance().Get("Facebook.Invitation"), item.ToArray(), callback);

            // ToArray already copied the ids, so clearing leaves the sent batch intact. It empties
            // the list held in friendsToInvite, but the batch count is unchanged.
            item.Clear();
        }

        inviteQueueFinished = true;
        Close();
        yield return null;
    }

    private List<FacebookFriend> listFacebookFriends;
    private List<List<string>> friendsToInvite;

    /// <summary>
    /// Set when the coroutine has sent every batch, and checked by the invite callback before the
    /// reward is requested.
    /// </summary>
    private bool inviteQueueFinished = false;

    public void Close() {
        parentPopup.Close(true);
    }
}
}
