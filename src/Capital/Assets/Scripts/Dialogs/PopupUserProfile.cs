/*
 * Shows a player's profile popup with coins, credits, level progress, weekly game stats, avatar,
 * name and a scrolling list of achievements. OnAwake caches child widgets and wires the tabs and
 * currency buttons, then InitPopup takes the server's profile parameters and sets up the buttons
 * differently for the local player and for anyone else. InitPopup also sends the inventory,
 * user-variable and achievement requests whose replies arrive in the handlers subscribed in
 * RegisterServerCommands. Achievement categories are queued by InitAchievementList and turned into
 * bar widgets by OnUpdate, one per frame, while OnLateUpdate clears IsLoading once the queue is
 * empty. Tapping an achievement pops one of two bubbles with its details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using static TaldaRio.Interpolator;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using TaldaRio.UI.Behaviours;
using TaldaRio.UI.Shaders;
using TaldaRio.Model.Friend;



	public class PopupUserProfile : Popup
	{
		/// <summary>
		/// Category of the most recently spawned bar; a category header is added only when the next
		/// bar's category differs from it, compared case-insensitively.
		/// </summary>
		[NonSerialized] public string lastCategoryName;

    	private const string CHANGE_NICK_FOR_ALL_PROP = "change_nick_for_all";
    	private const string CHANGE_NICK_IS_ACTIVE_PROP = "change_nick_is_active";

    	private tk2dTextMesh userName;
    	private tk2dTextMesh userLevel;
    	private tk2dTextMesh currentCoins;
    	private tk2dTextMesh totalCoins;
    	private tk2dTextMesh credits;

    	private tk2dTextMesh playedGamesWeekly;
    	private tk2dTextMesh winsWeekly;
    	private tk2dTextMesh victoriesWeekly;

    	private Avatar userAvatar;
    	private Friend friend;
    	private Button buttonChangeNick;
    	private ProgressBar spinBar;
		private GridLayout gridLayout;

		[NonSerialized]
		private Bubble bubbleLeft;
		[NonSerialized]
		private Bubble bubbleRight;

		private tk2dSprite tabsArrow;

        private CustomShader levelBarShader;
        private tk2dTextMesh labelExpPercentage;

        public Shader StencilContentShader;

		public Vector2 avatarPosition = new Vector2(5.2f, 5.7f);
		public float avatarRotation = 358.88f;
		public float avatarScale = 1.09f;

		public List<Button> tabButtons;

		public GameObject WidgetAchievementBar;
        public const int SPAWN_RATE = 1;

		/// <summary>
		/// True from InitAchievementList until OnLateUpdate sees the pending queue empty.
		/// </summary>
		public bool IsLoading { get; private set; }

		private Transform achievementsHolder;
		private readonly List<GameObject> achievementsBars = new List<GameObject>();
		/// <summary>
		/// Stored in reverse order so that OnUpdate, which always takes the last entry, spawns
		/// categories in their original order; each inner dictionary is drained as bars are
		/// created.
		/// </summary>
		private List<KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>>> pendingAchievements = new List<KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>>>();


		/// <summary>
		/// While loading, spawns at most one achievement bar per frame from the last pending
		/// category. An empty category is dropped and costs a frame of its own, so a category with
		/// three subcategories takes four frames in total.
		/// </summary>
		protected override void OnUpdate()
		{
			base.OnUpdate();
			if(!CheckInputs()) return;

			if (IsLoading && pendingAchievements.Count > 0)
			{
				int lastIndex = pendingAchievements.Count - 1;
				KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>> pair = pendingAchievements[lastIndex];
				if (pair.Value.Count > 0)
				{
					// The size guard lets only the first subcategory in the dictionary's
					// enumeration through; the loop then breaks.
					int size = 0;
					var tmpList = new List<KeyValuePair<AchievementList.Subcategory, AchievementExt[]>>();
					foreach (KeyValuePair<AchievementList.Subcategory, AchievementExt[]> pair2 in pair.Value)
					{
						if (size < 1)
						{
							size++;
							tmpList.Add(pair2);

							// The first bar goes under the achievements holder, and every later
							// bar is parented to the previous bar's "VirtualPositionNext" child,
							// so the bars chain one after another without explicit layout.
							GameObject widgetAch = achievementsBars.Count != 0 ? InstantiateObject(WidgetAchievementBar, achievementsBars[achievementsBars.Count - 1].transform.FindChild("VirtualPositionNext").transform, Vector3.zero) : InstantiateObject(WidgetAchievementBar, achievementsHolder.transform, Vector3.zero);
							widgetAch.name = "WidgetAchievementBar" + achievementsBars.Count;
							var widgetAchLocal = widgetAch.GetComponent<WidgetAchievementsBar>();

							// When the category changes, the header text is set and the bar is
							// pushed down by 1.3 times the header label's height, for example 26
							// units for a 20-unit label, so the header has room above the bar.
							if (String.IsNullOrEmpty(lastCategoryName) || !lastCategoryName.Equals(pair.Key.LocalizedName, StringComparison.OrdinalIgnoreCase))
							{ 
								lastCategoryName = pair.Key.LocalizedName;
								widgetAchLocal.SetLabelCategoryText(pair.Key.LocalizedName);
								float heightWidget = widgetAchLocal.LabelCategory.GetBounds().size.y * 1.3f;
								Vector3 localPosicion = widgetAch.transform.localPosition;
								Vector3 localWidgetPosicion = new Vector3(localPosicion.x, (localPosicion.y - heightWidget), localPosicion.z);
								widgetAch.transform.localPosition = localWidgetPosicion;
							}
							widgetAchLocal.ButtonListener = AchievementListener;
							widgetAchLocal.SetAchievements(pair2.Value);
							achievementsBars.Add(widgetAch);
						}
						else
							break;	
					}
					// The spawned subcategory is removed only after enumeration ends, because
					// removing it from the dictionary inside the foreach would invalidate the
					// enumerator.
					foreach(var el in tmpList)
					{
						pair.Value.Remove(el);
					}
				}
				else
				{
					pendingAchievements.RemoveAt(lastIndex);
				}
			}
		}
	
		protected override void OnLateUpdate()
		{
			base.OnLateUpdate();
			// Runs after OnUpdate in the same frame, so loading ends on the frame the last empty
			// category is removed. If the list had no categories, it ends on the first late
			// update.
			if (IsLoading && pendingAchievements.Count == 0)
			{
				OnAchievementsSpawned();
			}
		}
	
		/// <summary>
		/// Writes "Achievements: achieved / total" and queues the categories. The whole pending
		/// list is reversed so that taking from the end follows the list's original order.
		/// </summary>
		public void InitAchievementList(AchievementList achievementList){
			GetChildLabel("LabelAchievements").text = String.Format("{0}: {1} / {2}", Locales.Instance.Get("PopupUserProfile.Achievements"), achievementList.Achieved , achievementList.Total);
			IsLoading = true;
			pendingAchievements.AddRange(achievementList.Categories);
			pendingAchievements.Reverse();
		}

		private void OnAchievementsSpawned(){
			IsLoading = false;
		}

		/// <summary>
		/// Shows the tapped achievement in one bubble and shrinks the other; the right bubble is
		/// used when last is true and the left one otherwise.
		/// </summary>
		private void AchievementListener(Button b, AchievementExt achievement, bool last)
		{
			Bubble bubbleShowing = last ? bubbleRight : bubbleLeft;
			Bubble bubbleHiding = last ? bubbleLeft : bubbleRight;

			Node bubbleShowingRoot = bubbleShowing.GetOrAddComponent<Node>();
			Node bubbleHidingRoot = bubbleHiding.GetOrAddComponent<Node>();

			if(!bubbleShowing.IsActive) {
				bubbleShowing.SetActive(true);
			}

			// The showing bubble first collapses to zero in 0.2 seconds, so its content is swapped
			// while it is invisible.
			var beginAction = new NodeActionScaleTo(0.2f, 0.0f)
			{
				Interpolator = new ElasticIn(1.0f)
			};

			// Reparents the bubble to the tapped button and offsets it by 0.4331 of the bubble's
			// own width, to the left unless last. For a 200-unit-wide bubble that is x = -86.62 or
			// +86.62.
			var updateBindings = new NodeActionInvoke(()=>{
				bubbleShowing.ResetCoinsLabel();
				bubbleShowing.transform.parent = b.transform;
				Bounds buttonbounds = bubbleShowing.GetComponent<tk2dSlicedSprite>().GetBounds();
				int var = !last?-1:1;
				float posX = buttonbounds.size.x*0.4331f*var;
				bubbleShowing.transform.localPosition = new Vector3(posX, 0 );

				bubbleShowing.ResetCoinsLabel();
				bubbleShowing.LabelName.text = achievement.Title;
				bubbleShowing.LabelDescription.text = achievement.Description;
				bubbleShowing.LabelPoints.text = achievement.Points + string.Empty;
				// The coin badge stays hidden unless a benefit is coins; if several benefits are
				// coins, the last one's value is shown.
				for (int j = 0; j < achievement.benefits.Length; j++) {
					if (achievement.benefits[j].IsCoins()) {
						bubbleShowing.SetLabelCoinsText (achievement.benefits[j].GetValue ().ToString ());
					}
				}
			});

			var outroAction = new NodeActionScaleTo(OutroAnimationDuration, 1.0f)
			{
				Interpolator = new ElasticOut(1.0f)
			};


			var delay = new NodeActionDelay(5.0f);
			var endAction = new NodeActionScaleTo(OutroAnimationDuration, 0.0f)
			{
				Interpolator = new ElasticIn(1.0f)
			};
			// Shrink, rebind, grow with an elastic ease, hold for 5 seconds, then shrink again.
			var action = new NodeActionSequence(beginAction,updateBindings, outroAction,delay, endAction);

			var hideAction = new NodeActionScaleTo(OutroAnimationDuration, 0.0f)
			{
				Interpolator = new ElasticOut(1.0f)
			};

			// Stopping the running actions first makes a repeated tap restart the sequence instead
			// of letting two sequences fight over the bubble's scale.
			bubbleShowingRoot.StopAllActions();
			bubbleShowingRoot.RunAction(action);

			bubbleHiding.StopAllActions();
			bubbleHidingRoot.RunAction(hideAction);
		}

		/// <summary>
		/// Inventory replies may reveal the change-nick button, user-variable replies fill the
		/// level bar for other players, and achieved-achievement events queue the achievement list.
		/// </summary>
		protected override void RegisterServerCommands ()
		{
			base.RegisterServerCommands ();

    		SubscribeToServerExtension ("store.inventory", OnReceivedInventory);
    		SubscribeToServerEvent ("lobby.achievedAchievements", OnReceivedAchievedAchievements);
    		SubscribeToServerExtension ("lobby.userVariables", OnReceivedUserVariables);
    	}

    	/// <summary>
    	/// Scans every inventory item's equipment types for "changenickname". On the first match it
    	/// shows the button in the lobby, with the item's maxUses passed to the change-nick popup,
    	/// and returns whether or not the scene is the lobby.
    	/// </summary>
    	private void OnReceivedInventory(ISFSObject obj)
    	{
			var inventory = obj.GetSFSArray("inventory");
    		if (inventory != null) {
				foreach (SFSObject gameInventory in inventory) {
					var item = gameInventory.GetSFSObject ("item");
					var equipmentTypes = item.GetUtfStringArray ("equipmentTypes");
					foreach (string equipment in equipmentTypes) {
						if (equipment.Equals ("changenickname")) {
							Scene scene = GameController.GetCurrentScene ();
							if(scene.IsLobby)
							{
								buttonChangeNick.gameObject.SetActive (true);
								int uses = item.GetInt ("maxUses");
								buttonChangeNick.OnTouched =  delegate(Button _) {
									OpenPopup<PopupChangeNick> (delegate(PopupChangeNick p) {
										p.Init (uses);
									});
								};
							}
							return;
						}
					}
				}
    		}
    	}

    	/// <summary>
    	/// Index 2 of the "p" array is the percentage toward the next level. It drives the bar
    	/// shader's _Alpha as a 0–1 value (45 becomes 0.45) and the percentage label.
    	/// </summary>
    	private void OnReceivedUserVariables(ISFSObject parameters)
    	{
			long nextPercentage = parameters.GetLongArray("p")[2];

            // The shader is looked up only once and then cached; it stays null if the bar sprite
            // or its CustomShader is absent, and the bar update is then skipped.
            levelBarShader    = levelBarShader ?? (!GetChildSprite("levelBarBar") ? null : GetChildSprite("levelBarBar").GetComponent<CustomShader>());
            if (levelBarShader) { 
                levelBarShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, nextPercentage / 100f));
                levelBarShader.Dirty = true; 
            }

    		labelExpPercentage  = GetChildLabel("levelUpPercentage");
            labelExpPercentage.text = nextPercentage + "%";
    	}
		
    	/// <summary>
    	/// Caches child widgets and wires the buttons that do not depend on whose profile is shown.
    	/// The grid stays hidden until IntroTweenFinished activates it.
    	/// </summary>
    	protected override void OnAwake()
    	{
    		base.OnAwake();

    		spinBar = GetChildGameObject("SpriteRate").GetComponent<ProgressBar>();
    		GetChildButton("ButtonClose").OnTouched += delegate(Button _) {
				Close();
    		};
    		GetChildButton("ButtonInviteFriends").OnTouched += delegate(Button _) {
				OpenPopup<PopupInviteFriends>(delegate(PopupInviteFriends p) {
					p.Init(null, null, null, null);
				});
    		};

			gridLayout = GetChildWidget<GridLayout>("GridLayout");
			gridLayout.Map(gl => gl.SetActive(false));

			Button buttonBuyCoins = GetChildButton("ButtonBuyCoins");
			if (buttonBuyCoins) {
				buttonBuyCoins.OnTouched += delegate (Button b) {
						gameClient.RequestCurrencyPacks (CurrencyType.Coins, null, null);
				};
			}

			Button buttonBuyCredits = GetChildButton("ButtonBuyCredits");
			if (buttonBuyCredits) {
				buttonBuyCredits.OnTouched += delegate (Button b) {
						gameClient.RequestCurrencyPacks (CurrencyType.Credits, null, null);
				};
			}

			Button buttonPlusCoins = GetChildButton("ButtonPlusCoins");
			if (buttonPlusCoins) {
				buttonPlusCoins.OnTouched += delegate (Button b) {
					gameClient.RequestCurrencyPacks (CurrencyType.Coins, null, null);
				};
			}

			Button buttonPlusCredits = GetChildButton("ButtonPlusCredits");
			if (buttonPlusCredits) {
				buttonPlusCredits.OnTouched += delegate (Button b) {
					gameClient.RequestCurrencyPacks (CurrencyType.Credits, null, null);
				};
			}

    		userAvatar = GetChildAvatar ("SpriteUserAvatar");
    		userName = GetChildLabel("LabelUserName");
    		userLevel = GetChildLabel("levelStarLabel");
    		currentCoins = GetChildLabel("LabelCurrentCoins");
    		credits = GetChildLabel("LabelCredits");

    		playedGamesWeekly = GetChildLabel("LabelWeeklyPlayedNumber");
    		winsWeekly = GetChildLabel("LabelWeeklyWinsNumber");
    		victoriesWeekly = GetChildLabel("LabelWeeklyVictoryNumber");

			// These assignments override whatever values the avatar fields held, so every avatar
			// is drawn at scale 1.9 with no rotation or offset.
			avatarScale = 1.9f;
			avatarRotation = 0f;
			avatarPosition = Vector2.zero;
			
			var snapWidget = GetChildWidget<ScrollSnap>("Body");

			tabsArrow = GetChildSprite("Arrow");

			// Removing the handler before adding it keeps OnTabsChanged subscribed only once even
			// if this runs again.
			snapWidget.OnTabChanged -= OnTabsChanged;
			snapWidget.OnTabChanged += OnTabsChanged;

			if(tabButtons!= null)
			for(int i = 0; i < tabButtons.Count; i++){
				// Each closure needs its own copy of the index; the loop variable itself is shared
				// by all iterations, so without the copy every tab button would see the loop's
				// final value.
				var screen = i;
				tabButtons[i].OnTouched = ( b) =>{
					snapWidget.MoveTo(screen, true);
				};	
			}

			Transform bubbleLeftObj = GetChildTransform("BubbleLeft");
			bubbleLeft = bubbleLeftObj.GetOrAddComponent<Bubble>();

			Transform rubbleRightObj = GetChildTransform("BubbleRight");
			bubbleRight = rubbleRightObj.GetOrAddComponent<Bubble>();

			achievementsHolder = GetChildTransform("AchievementsContent");
			GameController.RegisterUpdateCallbackPriotity(this, false);
		}
    	
        /// <summary>
        /// Reads the profile id from "id" and sets up the buttons according to whether the profile
        /// is the local player's. The change-nick button starts hidden and is shown only by the
        /// branches below or by OnReceivedInventory.
        /// </summary>
        public void InitPopup(SFSObject parameters)
        {
			long id = parameters.GetLong("id");

            Button buttonFriendRequest  = GetChildButton("ButtonFriendRequest");
            Button buttonBuyCoins       = GetChildButton("ButtonBuyCoins");
            Button buttonBuyCredits     = GetChildButton("ButtonBuyCredits");
            Button buttonInvite         = GetChildButton("ButtonInvite");
            Button buttonChallenge      = GetChildButton("ButtonChallenge");
			Button buttonBlock		    = GetChildButton("ButtonBlock");
			Button buttonGiveCard		= GetChildButton("ButtonGiveCard");
			bool changeNickForAll      	= GameController.GetGlobalFlag (CHANGE_NICK_FOR_ALL_PROP);
			buttonChangeNick			= GetChildButton("ButtonChangeNick");
			buttonChangeNick.gameObject.SetActive (false);

			buttonInvite.gameObject.SetActive(false);

			// Own profile: social buttons are hidden, and credits and level progress come from the
			// local player's variables instead of a server request.
			if(gameClient.Player.UserVariables.TalsavikId == id) {

				buttonBlock.Map(obj => obj.SetActive(false));
				buttonInvite.gameObject.SetActive(false);
				buttonChallenge.gameObject.SetActive(false);
				buttonFriendRequest.SetActive(false);
				buttonGiveCard.Map(obj => obj.SetActive(false));

				credits.text = string.Format("{0:#,###0}", gameClient.Player.UserVariables.Credits);
                levelBarShader = levelBarShader ?? (!GetChildSprite("levelBarBar") ? null : GetChildSprite("levelBarBar").GetComponent<CustomShader>());
                if (levelBarShader) { 
                    levelBarShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct / 100f));
                    levelBarShader.Dirty = true; 
                }
        		labelExpPercentage = GetChildLabel("levelUpPercentage");
                labelExpPercentage.text = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct + "%";

				// With the all-players flag, the button opens the change-nick popup with -1 uses.
				// Otherwise, if the active flag is set, the inventory is requested and
				// OnReceivedInventory decides whether the button appears.
				if (changeNickForAll) {
					Scene scene = GameController.GetCurrentScene ();
					if(scene.IsLobby)
					{
						buttonChangeNick.gameObject.SetActive (true);
						buttonChangeNick.OnTouched =  delegate(Button _) {
							OpenPopup<PopupChangeNick> (delegate(PopupChangeNick p) {
								p.Init (-1);
							});
						};
					}
				}else{

					bool isChangeNickActive = GameController.GetGlobalFlag (CHANGE_NICK_IS_ACTIVE_PROP);
					if (isChangeNickActive) {
						gameClient.RequestInventory (ItemScope.Game, null, (int)gameClient.GetPlayerTalsavikId());
					}
				}
			} else {
				// Another player's profile: their variables are requested for the level bar, and
				// the currency boxes and purchase buttons are hidden.
				gameClient.RequestUserVariables(id);
				bool isFriend = IsFriend (id);

				GetChildSlicedSprite("CurrentCoinsBox").gameObject.SetActive(false);
				GetChildSlicedSprite("CreditsBox").gameObject.SetActive(false);
				GetChildTransform("GridLayout").localPosition = Vector3.zero;

				buttonBuyCredits.gameObject.SetActive(false);
				GetChildButton("ButtonInviteFriends").gameObject.SetActive(false);
				buttonBuyCoins.gameObject.SetActive(false);
				buttonChallenge.gameObject.SetActive(gameClient.FeaturesChallengeButton());
				// IsFriend has stored the matching Friend in the friend field. An online friend
				// can be challenged by nickname; for an offline friend the challenge button is
				// hidden and the invite is sent by platform id.
				if (isFriend) {
					buttonFriendRequest.SetActive(false);
					if (friend.Online) {
						buttonInvite.gameObject.SetActive(false);
						buttonChallenge.OnTouched += delegate(Button _) {
							RequestChallenge(friend.Nickname);
						};
					} else {
						buttonChallenge.gameObject.SetActive(false);
						buttonInvite.OnTouched += delegate(Button _) {
							RequestInvite(friend.PlatformId.ToString());
						};
					}
				} else {
					// For a non-friend, the challenge button takes the hidden buy-coins button's
					// position and challenges using the "n" nickname.
					buttonChallenge.transform.position = buttonBuyCoins.transform.position;
					buttonChallenge.OnTouched += delegate(Button _) {
						RequestChallenge(parameters.GetUtfString("n"));
					};
					buttonInvite.gameObject.SetActive(false);
				}

				if (buttonFriendRequest != null) {
					// The friend-request button cancels a sent request, accepts a received one, or
					// sends a new one, checked in that order.
					if (!isFriend) {
						if (HasSendedFriendRequest(id)) {
							buttonFriendRequest.GetChildWidget<LocalizedLabel>("LabelFriendRequest").SetLabelText("CancelRequestedFriend");
							buttonFriendRequest.OnTouched = delegate(Button _) {
								FriendListManager.DeleteFriendRequest(id);
							};
						} else if (HasBeenFriendRequested(id)) {
							buttonFriendRequest.GetChildWidget<LocalizedLabel>("LabelFriendRequest").SetLabelText("AcceptFriendRequest");
							buttonFriendRequest.OnTouched = delegate(Button _) {
								FriendListManager.AcceptFriendRequest(id);
							};
						} else {
							buttonFriendRequest.GetChildWidget<LocalizedLabel>("LabelFriendRequest").SetLabelText("RequestFriend");
							buttonFriendRequest.OnTouched = delegate(Button _) {
								FriendListManager.SendFriendRequest(id);
							};
						}
					}
					// Appended with += after any assignment above, so each tap on the
					// friend-request button also closes the popup.
					buttonFriendRequest.OnTouched += delegate(Button _) {
						Close();
					};
				}

				// Red with the block icon when not blocked, blue with the unblock icon when
				// blocked. Each tap updates the label and the friend-request button and then hands
				// the next tap to ReloadBlockButton.
				if (buttonBlock != null) {
					var blocked = IsBlocked(id);
					buttonBlock.GetComponent<tk2dSlicedSprite>().SetSprite(!blocked ? "btnRed" : "btnBlue");
					buttonBlock.GetChildSprite("icon").SetSprite(!blocked ? "blockFriendsIcon" : "unblockFriendsIcon");
					if (blocked) {
						buttonFriendRequest.SetActive(false);
						buttonBlock.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText("UnblockFriend");
						buttonBlock.OnTouched = delegate (Button _) {
							buttonBlock.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText("BlockFriend");
							FriendListManager.UnblockFriend(id);
							buttonFriendRequest.SetActive(true);
							ReloadBlockButton(buttonBlock, buttonFriendRequest, true, id);
						};
					} else {
						buttonBlock.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText("BlockFriend");
						buttonBlock.OnTouched = delegate (Button _) {
							buttonBlock.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText("UnblockFriend");
							FriendListManager.BlockFriend(id);
							buttonFriendRequest.SetActive(false);
							ReloadBlockButton(buttonBlock, buttonFriendRequest, false, id);
						};
					}
				}
				
				GetChildSprite("CurrentCoinsBox").Map(obj => obj.SetActive(false));

				// Give card is offered only when the feature is on and the current scene is named
				// "BingoGameScene"; it sends a one-element id array and closes.
				if(gameClient.FeaturesGiveCardButton() && GameController.Instance.CurrentScene.name.Equals("BingoGameScene")){

					buttonGiveCard.OnTouched = (sender) => { 
						gameClient.RequestGiveCard(new long[] {id});
						Close(); 
					};
				}else {
					buttonGiveCard.Map(obj => obj.SetActive(false));
				}
			}

			// Achievements are requested for every profile, the local player's included.
			gameClient.RequestAchievementList(id);
    		InitCommonInfo(id, parameters);
    	}

    	/// <summary>
    	/// The block argument says what the next tap does: true blocks and shows the red sprite.
    	/// Each tap rebinds with the opposite value, so the button keeps alternating between block
    	/// and unblock; the grid is re-laid out after the sprite change.
    	/// </summary>
    	void ReloadBlockButton(Button blockButton, Button friendRequestButton, bool block, long userToBlockId)
    	{
    		GridLayout grid = GetChildWidget<GridLayout>("GridLayout");
            blockButton.GetComponent<tk2dSlicedSprite>().SetSprite(!block ? "btnBlue" : "btnRed");
            blockButton.GetChildSprite("icon").SetSprite(!block ? "unblockFriendsIcon" : "blockFriendsIcon");
            if (grid) {
            	grid.Layout();
            }
			blockButton.OnTouched = delegate (Button _) {
				if (block) {
					blockButton.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText("UnblockFriend");
					FriendListManager.BlockFriend(userToBlockId);
					friendRequestButton.SetActive(false);
				} else {
					blockButton.GetChildWidget<LocalizedLabel>("LabelBlock").SetLabelText("BlockFriend");
					FriendListManager.UnblockFriend(userToBlockId);
					friendRequestButton.SetActive(true);
				}
				ReloadBlockButton(blockButton, friendRequestButton, !block, userToBlockId);
			};
    	}

    	/// <summary>
    	/// Sends the localized invitation to a single platform id; the result passed to the
    	/// callback is not used.
    	/// </summary>
    	private void RequestInvite(string _platformId){
    		GameController.GetInstance().FBController.SendInvitation(Locales.GetInstance().Get("Facebook.Invitation"), new string[]{_platformId}, delegate(bool res) {
  
			});
    	}

    	/// <summary>
    	/// Returns quietly without a controller or scene. The default game mode is clamped into the
    	/// scene's mode range, so a default of 5 with three modes selects index 2, and that mode's
    	/// server key goes with the invite.
    	/// </summary>
    	private void RequestChallenge(string _nickName){
			if(GameController.Instance == null || GameController.Instance.CurrentScene == null){
				return;
			}

    		int gameModeIdx = Mathf.Clamp(gameClient.GetDefaultGameMode(), 0, GameController.Instance.CurrentScene.FinalGameModes.Length - 1);
    		PopupCreateGame.GameMode gameMode = GameController.Instance.CurrentScene.FinalGameModes[gameModeIdx];

			GameController.GetInstance().Client.RequestInvite(_nickName, gameMode.ServerKey);

    	}

    	/// <summary>
    	/// Returns false when the friends feature is off. The id must appear in the friend
    	/// manager's list and then in the player's own Friends list; the match found in the latter
    	/// is stored in the friend field for InitPopup and ShouldShowRealName.
    	/// </summary>
    	private bool IsFriend(long _id){
			if (!PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends ()) {
				return false;
			}
			List<FriendExtract> friends = FriendListManager.Instance.FriendList.GetListData();

    		bool isFriend = false;
    		for (int i = 0; i < friends.Count; i++) {
				FriendExtract f = friends[i];
				if (f.Relationship.Friend.Id == _id) {
    				isFriend = true;
					break;
    			}
			}

			if(!isFriend) {
				return false;
			}

			List<Friend> playerFriends = gameClient.Player.Friends;
    		foreach(Friend f in playerFriends) {
    			if (f.TalsavikId == _id) {
    				friend = f;
    				return true;
    			}
    		}

			return false;
    	}

    	/// <summary>
    	/// Linear scan of the sent-request list; false when the friends feature is off.
    	/// </summary>
    	private bool HasSendedFriendRequest(long _id){
			if (!PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends ()) {
				return false;
			}
			List<UserNotifcation> sentRequests = FriendListManager.Instance.SentRequestList.GetListData();
			for (int i = 0; i < sentRequests.Count; i++) {
    			if (sentRequests[i].User.Id == _id) {
    				return true;
    			}
    		}

    		return false;
    	}

    	/// <summary>
    	/// Same scan over received requests, so a pending incoming request makes the button offer
    	/// acceptance.
    	/// </summary>
    	private bool HasBeenFriendRequested(long _id){
			if (!PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends ()) {
				return false;
			}
			List<UserNotifcation> receivedRequests = FriendListManager.Instance.ReceivedRequestList.GetListData();
    		for (int i = 0; i < receivedRequests.Count; i++) {
    			if (receivedRequests[i].User.Id == _id) {
    				return true;
    			}
    		}

    		return false;
    	}

    	/// <summary>
    	/// Same scan over the blocked list; it decides the block button's first state in InitPopup.
    	/// </summary>
    	private bool IsBlocked(long _id){
			if (!PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.FeaturesFriends ()) {
				return false;
			}
			List<UserNotifcation> blockedList = FriendListManager.Instance.BlockedList.GetListData();
    		for (int i = 0; i < blockedList.Count; i++) {
    			if (blockedList[i].User.Id == _id) {
    				return true;
    			}
    		}
    		return false;
    	}

    	/// <summary>
    	/// Fills the stats shared by both kinds of profile. "p"[1] is the level, "cl" the current
    	/// coins (0 when missing), "wg"[0] the weekly games played and "wg"[1] the weekly wins.
    	/// </summary>
    	private void InitCommonInfo(long _id, SFSObject parameters)
    	{
    		int id = (int)_id;
			long[] playerInfo = parameters.GetLongArray("p");
    		userLevel.text = playerInfo[1].ToString();
			currentCoins.text = parameters.GetLong("cl", 0).ToStringLocale();
			int[] weeklyStats = parameters.GetIntArray("wg");
			float won = (float)weeklyStats[1];
			// Zero games gives a ratio of 0 rather than a division by zero; 3 wins in 8 games
			// gives 0.375.
			float victoryRatio = weeklyStats[0] < 1 ? 0.0f : (float)won / (float)weeklyStats[0];

			// The real name is shown with the nickname in parentheses; otherwise the nickname
			// label is hidden and the nickname becomes the name.
			if (ShouldShowRealName(_id, parameters)) {
				userName.text = parameters.GetUtfString ("realName");
				var nickname = GetChildLabel ("LabelNickName");
				nickname.text = "(" + parameters.GetUtfString ("n") + ")";
			} else {
				var nickName = GetChildLabel ("LabelNickName");
				nickName.gameObject.SetActive(false);
				userName.text = parameters.GetUtfString ("n");
			}
			// An empty name falls back to a fixed placeholder string.
			if (String.IsNullOrEmpty (userName.text)) {
				userName.text = "JohnCena";
			}
			
			// The avatar id is the profile id cast to int. The image is drawn one sorting step
			// below the avatar renderer and gets StencilContent and the stencil shader once it
			// loads.
			userAvatar.InitImage(id, avatarScale, avatarScale, avatarRotation, avatarPosition, "Game popups", userAvatar.GetComponent<Renderer>().sortingOrder - 1, delegate(bool complete, GameObject obj) {
				obj.AddComponent<StencilContent>();
				obj.GetComponent<Renderer>().material.shader = StencilContentShader;
			});

			winsWeekly.text = Locales.GetInstance().Get("PopupUserProfile.VictoriesNumber", weeklyStats[1].ToStringLocale());
			playedGamesWeekly.text = Locales.GetInstance().Get("PopupUserProfile.PlayedNumber", weeklyStats[0].ToStringLocale());

			// Capped at 1 so the percentage label and the spin bar never exceed full.
			victoryRatio = Mathf.Min(1, victoryRatio);
			victoriesWeekly.text = victoryRatio.Percentage();
			spinBar.DefaultProgress = (float)victoryRatio;
    	}

		/// <summary>
		/// True for the local player's own profile, or for a friend who allows it when the
		/// parameters carry "realName".
		/// </summary>
		bool ShouldShowRealName(long id, SFSObject parameters)
		{
			return gameClient.Player.UserVariables.TalsavikId == id || (friend != null && friend.ShouldShowRealName() && parameters.ContainsKey("realName"));
		}

		/// <summary>
		/// The grid is activated and laid out only after the intro animation.
		/// </summary>
		protected override void IntroTweenFinished ()
		{
			base.IntroTweenFinished ();
			gridLayout.Map(gl =>
				{
					gl.SetActive(true);
					gl.Layout();
				});
		}

		#region Achievenments
		
		/// <summary>
		/// Takes the "params" object from the server event, wraps it in an AchievementList and
		/// queues it for incremental spawning.
		/// </summary>
		protected virtual void OnReceivedAchievedAchievements(ServerCommand command)
		{
			BaseEvent ev = command.SmartFoxEvent;
			SFSObject response = ev.Params["params"] as SFSObject;
			var achievementList = new AchievementList(response);
			InitAchievementList (achievementList);
		}

	    #endregion

		#region Helpers		
		/// <summary>
		/// Tooltip bubble with name, description and points labels, plus a coin badge that is
		/// hidden on awake and after each reset, and shown only when coin text is set.
		/// </summary>
		private class Bubble : Node
		{
			public tk2dTextMesh LabelName;
			public tk2dTextMesh LabelDescription;
			public tk2dTextMesh LabelPoints;
			private tk2dTextMesh labelCoins;
			private GameObject spriteCoins;
			private GameObject spriteLabelCoinsBg;

			protected override void OnAwake ()
			{
				base.OnAwake ();

				LabelName = GetChildLabel("LabelName");
				LabelDescription = GetChildLabel("LabelDescription");
				LabelPoints = GetChildLabel("LabelPoints");
				labelCoins = GetChildLabel ("LabelCoins");
				spriteCoins = transform.FindChild ("BubbleSpriteCoins").gameObject;
				spriteLabelCoinsBg = transform.FindChild ("SpriteCoinsLabelBg").gameObject;
				spriteCoins.SetActive (false);
				spriteLabelCoinsBg.SetActive (false);
			}

			public void ResetCoinsLabel()
			{
				spriteCoins.SetActive (false);
				spriteLabelCoinsBg.SetActive (false);
			}
			public void SetLabelCoinsText(string coins)
			{
				spriteCoins.SetActive (true);
				spriteLabelCoinsBg.SetActive (true);
				labelCoins.text = coins+string.Empty;
			}
		}
		#endregion

		#region EFFECTS

		/// <summary>
		/// Slides the arrow over 0.8 seconds to the new tab's x, keeping its own y; stopping
		/// earlier actions keeps quick tab changes from conflicting.
		/// </summary>
		private void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
		{
			var arrowNode = tabsArrow.GetOrAddComponent<Node>();
			arrowNode.StopAllActions ();

			NodeActionMoveTo moveArrow = new NodeActionMoveTo(0.8f, new Vector2(newTab.transform.localPosition.x, tabsArrow.transform.localPosition.y));
			moveArrow.Interpolator = new ElasticOut (0.7f);

			arrowNode.RunAction(moveArrow);
		

			// Tabs are matched by name. The selected tab gets the highlight colors and all others
			// the dimmer ones, and each tab's text is found under "<tab name>/Label".
			for(int i = 0 ; i < tabs.Count; i++)
			{
				if(tabs[i].name.Equals(newTab.name))
				{
					var buttonBg = newTab.GetComponent<tk2dBaseSprite>();
					var buttonText = GetChildLabel(newTab.name+"/Label");
					buttonBg.color =  new Color32(27, 48, 115, 255);
					buttonText.color = new Color32(255, 172, 0, 255);
				}
				else
				{
					var buttonBg = tabs[i].GetComponent<tk2dBaseSprite>();
					var buttonText = GetChildLabel(tabs[i].name+"/Label");

					buttonBg.color = new Color32(36, 64, 145, 255);
					buttonText.color = new Color32(74, 100, 158, 255);
				}
			}
		}
		#endregion
	}
