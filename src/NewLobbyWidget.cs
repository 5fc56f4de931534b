/*
 * Drives the lobby's action buttons and keeps the daily bonus, daily gift and quiz buttons in step
 * with server replies and the local clock. OnAwake sets the starting visuals,
 * RegisterServerCommands routes the reward-action replies and the daily bonus event to their
 * handlers, and InitButtons requests the daily bonus and binds the touch handlers. Each handler
 * either enables its button or starts a one-second countdown coroutine. When a countdown reaches
 * zero it asks the server again, and the reply comes back into the same handler. The gift visuals
 * depend on buttonDailyGift, so OnAwake must assign it before EnableDailyGift runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using static TaldaRio.Interpolator;
using TaldaRio.Model.Quiz;
using TaldaRio.Scripts.Popups;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;

public class NewLobbyWidget : Node
{
	/// <summary>
	/// Found once in OnAwake; EnableDailyGift and OnReceivedHaveRewardAction read its child label
	/// directly, so it must be assigned before either runs.
	/// </summary>
	private Button buttonDailyGift;
	private GameObject lockedLayer;
	private GameObject unlockedLayer;
	/// <summary>
	/// Handles to the running countdowns, kept so a newer server reply can stop the old coroutine
	/// before starting another that writes the same label.
	/// </summary>
	private IEnumerator dailyBonusCountdown;
	private IEnumerator dailyGiftCountdown;

	protected override void OnAwake()
	{
		base.OnAwake();
		buttonDailyGift = GetChildButton("ButtonDailyGift");
		// The gift stays disabled until a reward-action reply says it is available.
		EnableDailyGift(false);
		Button childButton = GetChildButton("ButtonCreateGame");
		lockedLayer = childButton.GetChildGameObject("LockedLayer");
		unlockedLayer = childButton.GetChildGameObject("UnlockedLayer");
		// The bool cast uses Unity's object test, so a missing or destroyed layer is skipped
		// instead of throwing.
		if ((bool)lockedLayer)
		{
			lockedLayer.SetActive(false);
		}
		if ((bool)unlockedLayer)
		{
			unlockedLayer.SetActive(true);
		}
		// The create button starts unlocked; InitButtons can lock it once the player's level is
		// known.
		childButton.Enable();
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("lobby.haveRewardAction", OnReceivedHaveRewardAction);
		SubscribeToServerExtension("lobby.onRewardAction", OnRewardAction);
		SubscribeToServerEvent("lobby.dailybonus", OnReceivedDailyBonus);
	}

	public void InitButtons(bool lockCreateButton)
	{
		// The answer arrives later through OnReceivedDailyBonus, which sets up the daily bonus
		// button.
		GameClient.Instance.RequestDailyBonus();
		Button childButton = GetChildButton("ButtonCreateGame");
		if (lockCreateButton)
		{
			childButton.Disable();
			if ((bool)unlockedLayer)
			{
				unlockedLayer.SetActive(false);
			}
			if ((bool)lockedLayer)
			{
				lockedLayer.SetActive(true);
			}
			tk2dTextMesh childLabel = childButton.GetChildLabel("LockedLayer/LockLabel");
			if ((bool)childLabel)
			{
				// The lock label shows the localized minimum-level text, formatted with
				// LevelRanges[1].
				childLabel.text = Locales.Instance.Get("LobbySceneNewUI.MinLevel", gameClient.LevelRanges[1]);
			}
		}
		else
		{
			if ((bool)unlockedLayer)
			{
				unlockedLayer.SetActive(true);
			}
			if ((bool)lockedLayer)
			{
				lockedLayer.SetActive(false);
			}
			childButton.OnTouched = delegate
			{
				gameClient.RequestCreateGame();
			};
		}
		GetChildButton("ButtonPlayNow").OnTouched = delegate
		{
			CurrentScene.OnPlayNowRequest();
		};
		GetChildButton("ButtonBuyCoins").OnTouched = delegate
		{
			gameClient.RequestCurrencyPacks(CurrencyType.Coins);
		};
		Button childButton2 = GetChildButton("ButtonDailyOffer");
		if (childButton2 != null)
		{
			childButton2.OnTouched = delegate
			{
				// Taps are ignored while a campaign is already on screen.
				if (!CurrentScene.IsShowingCampaign)
				{
					if (CampaignManager.GameFeaturesV2Campaigns)
					{
						CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.OPEN_OFFERS_LOBBY, null);
					}
					else
					{
						// ShowCampaigns gets one frame to raise IsShowingCampaign; if no campaign
						// appeared by then, the coin store opens instead.
						StartCoroutine(CurrentScene.ShowCampaigns(Scene.CampaignZone.Lobby, false));
						this.WaitForFramesAndExec(1, delegate
						{
							if (!CurrentScene.IsShowingCampaign)
							{
								gameClient.RequestCurrencyPacks(CurrencyType.Coins);
							}
						});
					}
				}
			};
		}
		Button childButton3 = GetChildButton("ButtonMiniGame");
		if (childButton3 != null)
		{
			childButton3.OnTouched = delegate(Button b)
			{
				Transform childTransform = GetChildTransform("MiniGameBounds");
				NodeActionScaleTo hideAction = new NodeActionScaleTo(0.33f, 0f)
				{
					Interpolator = new BounceIn()
				};
				NodeActionScaleTo showAction = new NodeActionScaleTo(0.33f, 1f)
				{
					Interpolator = new BounceOut()
				};
				// While the button bounces down to scale 0 over 0.33 s, its idle animation is
				// stopped; the close callback of the mini-game view restarts it and bounces the
				// button back to scale 1.
				Animation buttonAnimation = b.GetComponent<Animation>();
				buttonAnimation.Map(delegate(Animation a)
				{
					a.Stop();
				});
				b.RunAction(hideAction);
				Utils.OpenMiniGameView(PopupMiniGameWebview.MinigameType.MiniGamePopup, null, delegate
				{
					buttonAnimation.Map((Animation a) => a.Play());
					b.RunAction(showAction);
				});
			};
		}
	}

	public void UpdateButtonQuizz()
	{
		// With no NextQuizInfo nothing changes. Once NextFreeQuiz has passed, the timer and cost
		// icon are hidden and the free text shows. Otherwise the cost shows and the countdown
		// restarts.
		tk2dTextMesh childLabel = GetChildLabel("LabelQuizzTime");
		tk2dSprite childSprite = GetChildSprite("SpriteQuizzCost");
		tk2dTextMesh childLabel2 = GetChildLabel("LabelQuizzCost");
		NextQuizInfo nextQuizInfo = QuizManager.Instance.NextQuizInfo;
		if (nextQuizInfo != null)
		{
			if (TimeUtils.CurrentTimeMillis() >= nextQuizInfo.NextFreeQuiz)
			{
				childLabel.SetActive(false);
				childSprite.SetActive(false);
				childLabel2.text = Locales.Instance.Get("LobbyScene.QuizzGHFree");
				return;
			}
			childLabel2.text = nextQuizInfo.Quiz.Config.Cost.ToStringLocale();
			// "lobby.coins" selects the coins icon; any other currency selects the credits icon.
			childSprite.SetSprite((!(nextQuizInfo.Quiz.Config.CostCurrency == "lobby.coins")) ? "Lobby_Credits_Icon" : "Lobby_Coins_Icon");
			childSprite.SetActive(true);
			childLabel.SetActive(true);
			// StopCoroutine with a string only stops coroutines started by name, which is why the
			// StartCoroutine call below passes the name too.
			StopCoroutine("QuizzCountdown");
			StartCoroutine("QuizzCountdown");
		}
	}

	private void OnButtonMiniGame2Touched()
	{
		tk2dTextMesh childLabel = GetChildLabel("LabelQuizzTime");
		NextQuizInfo nextQuizInfo = QuizManager.Instance.NextQuizInfo;
		CurrencyType currencyType = ((!(nextQuizInfo.Quiz.Config.CostCurrency == "lobby.coins")) ? CurrencyType.Credits : CurrencyType.Coins);
		// An active timer label means the quiz is not yet free. If the balance is short, the store
		// for that currency opens and the quiz does not.
		if (childLabel.IsActive() && !gameClient.Player.UserVariables.HasEnoughCurrency(currencyType, nextQuizInfo.Quiz.Config.Cost))
		{
			gameClient.RequestCurrencyPacks(currencyType);
			return;
		}
		if (childLabel.IsActive())
		{
			// The cost is deducted locally before the popup opens; a free quiz, with the label
			// hidden, is not charged.
			gameClient.Player.UserVariables.IncrementCurrency(currencyType, -nextQuizInfo.Quiz.Config.Cost);
		}
		OpenPopup<PopupQuizz>(delegate(PopupQuizz p)
		{
			p.Init();
		});
	}

	private IEnumerator QuizzCountdown()
	{
		tk2dTextMesh label = GetChildLabel("LabelQuizzTimeValue");
		// The remaining time is computed once and then reduced by one second per tick, while the
		// loop checks the real clock. For example, NextFreeQuiz 5000 ms ahead shows 00:00:05, then
		// 00:00:04, and so on.
		TimeSpan time = TimeSpan.FromMilliseconds(QuizManager.Instance.NextQuizInfo.NextFreeQuiz - TimeUtils.CurrentTimeMillis());
		label.text = GetQuizzTimeFormatted(time);
		while (TimeUtils.CurrentTimeMillis() < QuizManager.Instance.NextQuizInfo.NextFreeQuiz)
		{
			yield return new WaitForSeconds(1f);
			time = time.Subtract(TimeSpan.FromSeconds(1.0));
			label.text = GetQuizzTimeFormatted(time);
		}
		// Re-evaluating here switches the button to its free state.
		UpdateButtonQuizz();
	}

	private string GetQuizzTimeFormatted(TimeSpan time)
	{
		// Only the Hours, Minutes and Seconds components are used, so 1 day 2 h 3 min 4 s prints
		// "02:03:04".
		return string.Format("{0}:{1}:{2}", time.Hours.ToString("D2"), time.Minutes.ToString("D2"), time.Seconds.ToString("D2"));
	}

	private void OnReceivedDailyBonus(ServerCommand command)
	{
		BaseEvent smartFoxEvent = command.SmartFoxEvent;
		// "ncc" is compared with TimeUtils.CurrentTimeMillis, so both values are in milliseconds
		// on the same clock base.
		SFSObject parameters = (SFSObject)smartFoxEvent.Params["params"];
		long nextBonusTime = parameters.GetLong("ncc");
		Button childButton = GetChildButton("ButtonDailyBonus");
		tk2dTextMesh childLabel = GetChildLabel("DailyBonusCollectedLabel");
		GameObject childGameObject = GetChildGameObject("DailyBonusImage");
		GameObject childGameObject2 = GetChildGameObject("DailyBonusImageDisabled");
		GameObject childGameObject3 = GetChildGameObject("ParticleDailyBonus");
		if ((bool)childButton)
		{
			tk2dTextMesh childLabel2 = childButton.GetChildLabel("NextDailyBonusLabel");
			if (TimeUtils.CurrentTimeMillis() >= nextBonusTime)
			{
				childButton.Enable(true);
				childLabel2.text = Locales.Instance.Get("PopupDailyBonus.accept");
				childLabel.SetActive(false);
				childGameObject.SetActive(true);
				childGameObject2.SetActive(false);
				childGameObject.GetComponent<Animation>().Map(delegate(Animation anim)
				{
					anim.Rewind();
					anim.Play();
				});
				childGameObject3.SetActive(true);
				childButton.OnTouched = delegate
				{
					// The popup receives a DailyBonus built from the same event parameters.
					OpenDailyBonusPopup(new DailyBonus(parameters));
				};
			}
			else
			{
				childButton.Disable();
				// The empty handler replaces an earlier popup handler, so a stale handler cannot
				// open the popup during the countdown.
				childButton.OnTouched = delegate
				{
				};
				childLabel.SetActive(true);
				childGameObject3.SetActive(false);
				childGameObject.GetComponent<Animation>().Map(delegate(Animation anim)
				{
					anim.Rewind();
					// Sample applies the rewound first frame before stopping, so the image is not
					// left frozen mid-animation.
					anim.Sample();
					anim.Stop();
				});
				childGameObject.SetActive(false);
				childGameObject2.SetActive(true);
				// For example, a bonus due in 90 000 ms gives a countdown starting at 00:01:30.
				TimeSpan time = TimeSpan.FromMilliseconds(nextBonusTime - TimeUtils.CurrentTimeMillis());
				if (dailyBonusCountdown != null)
				{
					StopCoroutine(dailyBonusCountdown);
				}
				dailyBonusCountdown = DailyBonusCountdown(childLabel2, time);
				StartCoroutine(dailyBonusCountdown);
			}
		}
	}

	/// <summary>
	/// Virtual, so a subclass can open a different popup for the same bonus.
	/// </summary>
	protected virtual void OpenDailyBonusPopup(DailyBonus bonus)
	{
		OpenPopup<PopupDailyBonus>(delegate(PopupDailyBonus p)
		{
			p.InitPopup(bonus);
		});
	}

	private IEnumerator DailyBonusCountdown(tk2dTextMesh label, TimeSpan time)
	{
		label.text = GetTimeFormatted(time);
		// The loop ends when the hours, minutes and seconds components sum to zero or less; days
		// do not count. For example, 00:00:02 shows 00:00:01 after one second, then 00:00:00, then
		// exits.
		while ((double)time.Hours + (double)time.Minutes + (double)time.Seconds > 0.0)
		{
			yield return new WaitForSeconds(1f);
			time = time.Subtract(TimeSpan.FromSeconds(1.0));
			label.text = GetTimeFormatted(time);
		}
		// The fresh request leads back into OnReceivedDailyBonus, which either enables the button
		// or starts a new countdown.
		gameClient.RequestDailyBonus();
	}

	private void CheckForDailyGift(ISFSArray benefits)
	{
		// The reward type depends on login and stored state. A login other than Facebook gives
		// FBLogin. Missing publish or read scopes give Permissions. Fewer than three invites give
		// InviteFriends. With three or more, a stored video key gives Share, ShowRewards gives
		// Video, and otherwise Share.
		if ((bool)buttonDailyGift)
		{
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
			{
				FacebookController fBController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
				fBController.CheckScope("publish_actions", false, delegate(bool publish_res, List<string> publish_permissions)
				{
					if (publish_res)
					{
						fBController.CheckScope("email,user_birthday,user_friends", true, delegate(bool read_res, List<string> read_permissions)
						{
							if (read_res)
							{
								// PlayerPrefs.GetInt returns 0 for a missing key, so a player with
								// no recorded invites gets InviteFriends.
								if (PlayerPrefs.GetInt("dailyGift.invite") >= 3)
								{
									if (PlayerPrefs.HasKey("dailyGift.video"))
									{
										buttonDailyGift.OnTouched = delegate
										{
											OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
											{
												p.Init(benefits, DailyGiftWidget.RewardType.Share);
											});
										};
									}
									else if (gameClient.ShowRewards)
									{
										buttonDailyGift.OnTouched = delegate
										{
											OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
											{
												p.Init(benefits, DailyGiftWidget.RewardType.Video);
											});
										};
									}
									else
									{
										buttonDailyGift.OnTouched = delegate
										{
											OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
											{
												p.Init(benefits, DailyGiftWidget.RewardType.Share);
											});
										};
									}
								}
								else
								{
									buttonDailyGift.OnTouched = delegate
									{
										OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
										{
											p.Init(benefits, DailyGiftWidget.RewardType.InviteFriends);
										});
									};
								}
							}
							else
							{
								buttonDailyGift.OnTouched = delegate
								{
									OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
									{
										p.Init(benefits, DailyGiftWidget.RewardType.Permissions);
									});
								};
							}
						});
					}
					else
					{
						buttonDailyGift.OnTouched = delegate
						{
							OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
							{
								p.Init(benefits, DailyGiftWidget.RewardType.Permissions);
							});
						};
					}
				});
			}
			else
			{
				buttonDailyGift.OnTouched = delegate
				{
					OpenPopup<PopupDailyGift>(delegate(PopupDailyGift p)
					{
						p.Init(benefits, DailyGiftWidget.RewardType.FBLogin);
					});
				};
			}
			// If CheckScope answers later, the button is enabled before its new handler is set.
			EnableDailyGift(true);
		}
	}

	private void OnReceivedHaveRewardAction(ISFSObject obj)
	{
		// Replies for other action ids are ignored; a missing "d" reads as empty and is also
		// ignored.
		if (!obj.GetString("d", string.Empty).Equals("social.dailyGift")) return;
		ISFSArray benefits = obj.GetSFSArray("benefits");
		bool giveUniqueBenefit = obj.GetBool("giveUniqueBenefit", false);
		long remainingTime = obj.GetLong("time");
		// A time of zero or less means the gift is ready, but it is offered only when
		// giveUniqueBenefit is set and the benefits list is non-empty.
		if (remainingTime <= 0)
		{
			if (giveUniqueBenefit && benefits != null && benefits.Count > 0)
			{
				int facebookGift = PlayerPrefs.GetInt("dailyGift.facebook");
				if (facebookGift > 0 && facebookGift != -1)
				{
					// A positive stored Facebook gift is claimed with action 10 and then set to
					// -1, so the next ready reply goes to CheckForDailyGift instead of claiming
					// again.
					gameClient.RequestLobbyAction("social.dailyGift", 10, facebookGift);
					PlayerPrefs.SetInt("dailyGift.facebook", -1);
				}
				else
				{
					CheckForDailyGift(benefits);
					EnableDailyGift(true);
				}
			}
			return;
		}
		EnableDailyGift(false);
		tk2dTextMesh childLabel = buttonDailyGift.GetChildLabel("NextDailyGiftLabel");
		TimeSpan time = TimeSpan.FromMilliseconds(remainingTime);
		if (dailyGiftCountdown != null)
		{
			StopCoroutine(dailyGiftCountdown);
		}
		dailyGiftCountdown = DailyGiftCountdown(childLabel, time);
		StartCoroutine(dailyGiftCountdown);
	}

	private IEnumerator DailyGiftCountdown(tk2dTextMesh label, TimeSpan time)
	{
		label.text = GetTimeFormatted(time);
		while ((double)time.Hours + (double)time.Minutes + (double)time.Seconds > 0.0)
		{
			yield return new WaitForSeconds(1f);
			time = time.Subtract(TimeSpan.FromSeconds(1.0));
			label.text = GetTimeFormatted(time);
		}
		// The reply returns to OnReceivedHaveRewardAction, which re-enables the gift or restarts
		// this countdown.
		gameClient.RequestHaveRewardAction("social.dailyGift", 0);
	}

	private void OnRewardAction(ISFSObject obj)
	{
		Debug.LogError(obj.GetDump());
		string action = obj.GetUtfString("d");
		if (action.Equals("social.dailyGift"))
		{
			// After the server reports a daily gift action, the state is requested again so the
			// button moves to its countdown.
			gameClient.RequestHaveRewardAction("social.dailyGift", 0);
		}
	}

	private void EnableDailyGift(bool enable)
	{
		tk2dTextMesh childLabel = GetChildLabel("DailyGiftCollectedLabel");
		GameObject childGameObject = GetChildGameObject("DailyGiftImage");
		GameObject childGameObject2 = GetChildGameObject("DailyGiftImageDisabled");
		GameObject childGameObject3 = GetChildGameObject("ParticleDailyGift");
		GameObject childGameObject4 = GetChildGameObject("ParticleShining");
		tk2dTextMesh childLabel2 = buttonDailyGift.GetChildLabel("NextDailyGiftLabel");
		childLabel.SetActive(!enable);
		childGameObject3.SetActive(enable);
		childGameObject4.SetActive(enable);
		// The label is reset to the accept text in both cases; when disabled, the countdown
		// started afterwards overwrites it.
		childLabel2.text = Locales.Instance.Get("PopupDailyBonus.accept");
		buttonDailyGift.Enable(enable);
		if (enable)
		{
			childGameObject2.SetActive(false);
			childGameObject.SetActive(true);
			childGameObject.GetComponent<Animation>().Map(delegate(Animation anim)
			{
				anim.Rewind();
				anim.Play();
			});
		}
		else
		{
			childGameObject.GetComponent<Animation>().Map(delegate(Animation anim)
			{
				anim.Rewind();
				anim.Sample();
				anim.Stop();
			});
			childGameObject.SetActive(false);
			childGameObject2.SetActive(true);
		}
	}

	private string GetTimeFormatted(TimeSpan time)
	{
		return GetQuizzTimeFormatted(time);
	}
}
