/*
 * Daily bonus popup: InitPopup reads the server packet's per-day array and fills one
 * DailyBonusDayWidget per day. On the day that carries a friend count it also shows today's share
 * reward details, and it lists extra coin or credit benefits. The gameClient.dailyBonusOpen flag
 * guards against a second copy: a popup opened while the flag is set closes itself, and OnDie
 * clears the flag. Accepting marks the bonus shown, asks the client to collect it, optionally
 * spawns a particle effect, then closes.
 */
using System;
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;

public class PopupDailyBonus : Popup
{
	protected Button shareBut = null;
	protected DailyBonus bonus;
	public GameObject particles;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		InitButtons ();
	}

	protected virtual void InitButtons ()
	{
		GetChildButton("ButtonClose").Map(button => {
			button.OnTouched = (_) =>
			{
				Close ();
			};
		});

		var buttonAccept = GetChildButton("ButtonAccept");
		if (buttonAccept != null)
		{
			buttonAccept.OnTouched += delegate(Button Button) {
				
				gameClient.dailyBonusShowed = true;
				gameClient.CollectDailyBonus();

				if(particles != null){
					// The effect is parented to the current scene rather than to this popup, so it
					// outlives Close; its sorting order is offset by the popup's, and it is
					// destroyed after 5.1 seconds.
					var go = InstantiateObject(particles, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.transform, buttonAccept.transform.position);

					go.IncSortingOrderRecursively(this.GetSortingOrder(), null);
					Destroy(go, 5.1f);
				}

				Close ();
			};
		}
		
		shareBut = GetChildButton ("ButtonShare");
		var buttonInvite = GetChildButton ("ButtonInvite");
		if (buttonInvite != null) {
			buttonInvite.OnTouched += delegate(Button Button) {
				OpenPopup<PopupInviteFriends>(p =>
				{
					p.Init (null, null, null, null);
				});
			};
		}
	}

	public virtual void InitPopup (DailyBonus bonus)
	{
		if (!gameClient.dailyBonusOpen) {
			gameClient.dailyBonusOpen = true;

			this.bonus = bonus;

			try{

				ISFSObject responsePacket = this.bonus.GetRawObject();

				ISFSArray days = responsePacket.GetSFSArray ("db");

				// shareStatus tracks position relative to the share day: -1 before it, 0 on it, 1
				// on the next day, then 2 for every later day; e.g. if day 3 has an "f" key, days
				// 1-2 get -1, day 3 gets 0, day 4 gets 1 and days 5 onward get 2.
				int shareStatus = -1;
		
				for (int i = 0; i < days.Size (); i++) {

					ISFSObject dayStatus = days.GetSFSObject(i);
					
					ISFSArray array = dayStatus.GetSFSArray ("b");
					int coins = 0;
					string currency = null;

					// Only the first benefit of each day is read; a day with no benefits gets 0
					// and a null currency.
					if (array != null && array.Size () > 0) {
						ISFSObject benefit = array.GetSFSObject (0);
						coins = benefit.GetInt ("int");
						currency = benefit.GetUtfString ("de");
					}

					if (dayStatus.ContainsKey ("f")) {

						var spritePriceShare = GetSprite ("SpriteTodaysPrice");
						// Credits and other non-coin currencies swap the icon; coins keep the
						// sprite already set.
						if ("lobby.credits".Equals (currency)) {
							spritePriceShare.SetSprite ("item_creditos_grande");
						} else if (!"lobby.coins".Equals (currency)) {
							spritePriceShare.SetSprite ("item_regalo_grande");
						}
					
						if (coins != 0) {
							var labelPriceToday = GetLabel("LabelTodaysPrice");
							labelPriceToday.text = coins.ToStringLocale();
						}
					
						int friends = dayStatus.GetInt ("f");
						int coinsFriend = dayStatus.GetInt ("cf");
					
						var labelNumFriends = GetLabel ("LabelNumFriends");
						labelNumFriends.text = friends.ToString ();
					
						var labelFriendPrice = GetLabel ("LabelFriendsPrice");
						labelFriendPrice.text = coinsFriend.ToStringLocale();
					
						var labelTotalShare = GetLabel ("LabelFriendsTotal");
						labelTotalShare.text = (friends*coinsFriend).ToStringLocale();
					
						shareStatus = 0;
						shareBut.gameObject.SetActive (true);
					
						// The handler captures this day's coins for the text of the post.
						shareBut.OnTouched += delegate(Button _) {

							if (Node.CurrentScene.CheckFacebookLoginOrError ("PopupSystem.FacebookShareReminder"))
							{
								var gameName = Locales.Instance.Get("game.presentationName");
								var title = Locales.Instance.Get("PopupDailyBonus.ShareTitle", gameName, coins.ToStringLocale(), gameName);
								var description = Locales.Instance.Get("PopupDailyBonus.ShareDescription");
								FacebookController.PostFeed(title, description);
							}
						};
					}

					// Widgets are named Day1, Day2 and so on by 1-based day index.
					var widget = GetWidget<DailyBonusDayWidget> ("Day" + (i + 1)); 

					PSLog.D(CommonLogCategories.CoreGameplay)(PSLog.Format(CommonLogCategories.CoreGameplay, "Day: {0}, {1}", i+1, widget));

					widget.updateInfo (shareStatus, coins, currency, i + 1);

					if (shareStatus == 0){
						shareStatus = 1;
					}else if (shareStatus == 1){
						shareStatus = 2;
					}
				}
			
				UpdateExtraBenefits(responsePacket.GetSFSArray("extraBenefits"));

			}catch(Exception exception){
				Debug.LogError (":DailyBonus: Failed to show daily bonus, check for the exception below.");
				Debug.LogException (exception);
				Close ();
			}
		} else {
			Debug.LogError (":DailyBonus: Already open so we will close the duplciated popup.");
			Close ();
		}
	}

	protected override void OnDie()
	{
		base.OnDie();

		if (gameClient != null) {
			gameClient.dailyBonusOpen = false;
		}
	}

	private void UpdateExtraBenefits(ISFSArray benefits)
	{		
		// Both panels start hidden and are shown only when a nonzero coins or credits entry is
		// found; with several entries of one currency, the last one's amount wins.
		var spriteCoins = GetChildSprite("PanelExtraBonusCoins");
		spriteCoins.SetActive(false);

		var spriteCredits = GetChildSprite("PanelExtraBonusCredits");
		spriteCredits.SetActive(false);

		if (benefits != null && benefits.Size() > 0)
		{
			var labelCoins = GetChildLabel("LabelCoinsExtraBonus");
			var labelCredits = GetChildLabel("LabelCreditsExtraBonus");

			int coins = 0;
			string currency = null;

			for (int i = 0; i < benefits.Size(); ++i)
			{
				ISFSObject benefit = benefits.GetSFSObject(i);
				coins = benefit.GetInt("int");
				currency = benefit.GetUtfString("de");

				if (coins != 0) {
					if ("lobby.coins".Equals (currency)) {
						spriteCoins.SetActive(true);
						labelCoins.text = coins.ToStringLocale();
					} else if("lobby.credits".Equals (currency)){
						spriteCredits.SetActive(true);
						labelCredits.text = coins.ToStringLocale();
					}
				}


			}
		}
	}

}
