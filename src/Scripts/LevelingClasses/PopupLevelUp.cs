/*
 * Builds the level-up popup. OnAwake wires the buttons, then caches and hides the reward icons and
 * both neighbour slots, so InitPopup must run after it. InitPopup fills the slots for the level
 * below and above with a friend at that level, or with a plain level number, and switches on one
 * icon for each reward kind it finds.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.FacebookSDK;
using UnityEngine;
using Sfs2X.Entities.Data;

public class PopupLevelUp : Popup
{
	tk2dSprite coinsSprite;
	tk2dSprite creditsSprite;
	tk2dSprite itemSprite;
	
	Avatar avatarBefore;
	Avatar avatarAfter;

	tk2dTextMesh friendBeforeText;
	tk2dTextMesh friendAfterText;
	
	GameObject friendBeforeObj;
	GameObject friendAfterObj;
	
	GameObject levelBeforeObj;
	GameObject levelAfterObj;
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		// The close button is optional and is wired only when found, while accept and share are
		// used without a check.
		Button buttonClose = GetChildButton("ButtonClose");
		if (buttonClose)
		{
			buttonClose.OnTouched += delegate(Button Button)
			{
				Close();
			};
		}
		
		Button buttonAccept = GetChildButton("ButtonAccept");
		buttonAccept.OnTouched += delegate(Button Button)
		{
			Close();
		};
		
		Button buttonShare = GetChildButton("ButtonShare");
		buttonShare.OnTouched += delegate(Button Button)
		{
            // The reminder key goes to the login check, and the feed is posted only when that
            // check returns true.
            if (Node.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder"))
            {
                string gameName = Locales.Instance.Get("game.presentationName");
                string title = Locales.Instance.Get("PopupLevelUp.ShareTitle", gameName, gameName);
                string description = Locales.Instance.Get("PopupLevelUp.ShareDescription");

                FacebookController.PostFeed(title, description);
            }
        };
		
		coinsSprite   = GetChildSprite("SpriteRewardCoins");   coinsSprite.gameObject.SetActive(false);
		creditsSprite = GetChildSprite("SpriteRewardCredits"); creditsSprite.gameObject.SetActive(false);
		itemSprite    = GetChildSprite("SpriteRewardItemBg");  itemSprite.gameObject.SetActive(false);
		
		// GameObject.Find searches the whole scene by name and skips inactive objects. That is why
		// every lookup happens before the objects are hidden below.
		friendBeforeObj = GameObject.Find("SpriteUserBefore");
		friendAfterObj  = GameObject.Find("SpriteUserAfter");
		
		levelBeforeObj = GameObject.Find("SpriteLevelBefore");
		levelAfterObj  = GameObject.Find("SpriteLevelAfter");
		
		avatarBefore = friendBeforeObj.GetComponent<Avatar>();
		avatarAfter  = friendAfterObj.GetComponent<Avatar>();
		
		friendBeforeText = GameObject.Find("LabelUserBeforeNick").GetComponent<tk2dTextMesh>();
		friendAfterText  = GameObject.Find("LabelUserAfterNick").GetComponent<tk2dTextMesh>();

		// Each side starts hidden, and InitPopup turns on exactly one of the friend slot or the
		// plain-level slot for that side.
		friendBeforeObj.SetActive(false);
		friendAfterObj.SetActive(false);
		levelBeforeObj.SetActive(false);
		levelAfterObj.SetActive(false);
	}

	public void InitPopup(SFSObject parameters, List<Friend> listFriends)
	{
		int level = parameters.GetInt("l");

		GetChildLabel("LabelLevel").text = level.ToString();

		bool beforeCompleted = false;
		bool afterCompleted  = false;
		
		// The first friend in list order at each neighbouring level wins. For example, at level 5
		// with friends at 6, 4 and 4, the after slot takes the first and the before slot takes the
		// second, and the loop breaks before the third.
		foreach(Friend friend in listFriends)
		{
			if (!beforeCompleted && level - 1 == friend.Level)
			{
				beforeCompleted = true;

				friendBeforeObj.SetActive(true);
				friendBeforeText.text = friend.Nickname;

				GetChildLabel("LabelUserBeforeLevel").text = friend.Level.ToString();
				avatarBefore.InitImage(friend.TalsavikId, 1.3f, 1.3f, 0f, Vector2.zero, "Game popups", avatarBefore.GetComponent<tk2dSprite>().SortingOrder - 1);
			}
			
			if (!afterCompleted && level + 1 == friend.Level)
			{
				afterCompleted = true;

				friendAfterObj.SetActive(true);
				friendAfterText.text = friend.Nickname;

				GetChildLabel("LabelUserAfterLevel").text = friend.Level.ToString();
				avatarAfter.InitImage(friend.TalsavikId, 1.3f, 1.3f, 0f, Vector2.zero, "Game popups", avatarBefore.GetComponent<tk2dSprite>().SortingOrder - 1);
			}
			
			if (beforeCompleted && afterCompleted)
			{
				break;
			}
		}
		
		// With no friend one level below, the number alone is shown, for example "4" for level 5.
		if (!beforeCompleted)
		{
			levelBeforeObj.SetActive(true);

			int levelBefore = level - 1;
			GameObject.Find("LabelLevelBefore").GetComponent<tk2dTextMesh>().text = "" + levelBefore;
		}
		
		if (!afterCompleted)
		{
			levelAfterObj.SetActive(true);

			int levelAfter = level + 1;
			GameObject.Find("LabelLevelAfter").GetComponent<tk2dTextMesh>().text = "" + levelAfter;
		}
		
		// Each entry holds a text key in "de" and an amount in "int". A missing or empty array
		// leaves every reward icon hidden.
		ISFSArray rewards = parameters.GetSFSArray("ben");
		if (rewards != null && rewards.Size() > 0)
		{
			for (int i = 0; i < rewards.Size(); ++i)
			{
				ISFSObject reward = rewards.GetSFSObject(i);
				String str        = reward.GetUtfString("de");
				int    rewardCount  = reward.GetInt("int");
				
				// A missing or unknown key is skipped. If a kind repeats, the label keeps the last
				// amount: coins 50 then 20 shows "+20".
				if (str != null)
				{
					if (str.Equals("lobby.coins"))
					{
						GetChildLabel("LabelRewardCoins").text = "+" + rewardCount;
						coinsSprite.gameObject.SetActive(true);
					}
					else if (str.Equals("lobby.credits"))
					{
						GetChildLabel("LabelRewardCredits").text = "+" + rewardCount;
						creditsSprite.gameObject.SetActive(true);
					}
					else if (str.Equals("lobby.item"))
					{
						itemSprite.gameObject.SetActive(true);
					}
				}
			}
		}
	}
}
