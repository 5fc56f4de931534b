/*
 * Slide-in friends panel that hosts the friend list, match log, notifications and a shared context
 * menu. Init must run once with a FriendListManager: it creates the menu, initializes the child
 * lists and builds the dim overlay, then force-hides both menu and panel. ShowWidget and
 * HideWidget slide the panel in from the left while fading the dim, and isActing blocks input
 * while they animate. ShowMenu and HideMenu move the menu. A touch that both begins and ends
 * outside the panel and menu closes the menu, or the panel when no menu is open. FriendListDirty
 * defers a friend-list change notification until the menu is hidden.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Match;
using TaldaRio.Scripts.Popups;
using TaldaRio.UI;
using UnityEngine;
using Locales = TaldaRio.Locales;

namespace TaldaRio.UI.Friends
{
	public class WidgetFriendList : WidgetContainer
	{
		[UnityEngine.Header("WidgetFriendList: Instantiable widgets")]
		public GameObject PrefabMenuWidget;

		public bool IsMenuActive { get; private set; }
		/// <summary>
		/// True while a show or hide animation runs; GetInputWidgetList then returns null, so no
		/// input is handled.
		/// </summary>
		private bool isActing;

		/// <summary>
		/// Set when a touch begins outside, and cleared when a touch ends inside.
		/// </summary>
		private bool isOutside;
		private GameObject dim;
		private WidgetFriendMenu menuWidget;

		public FriendListManager FriendListManager;
		[HideInInspector] public FriendListWidget ContentFriendList;
		public MatchListWidget ContentMatchLog;
		public FriendsNotificationPanel ContentNotifications;

		public bool FriendListDirty;

		public GameObject NoFriendsLabel;
		
		public void Init(FriendListManager friendListManager) {
			// Only a root-level panel is kept across scene loads.
			if (gameObject.transform.parent == null)
			{
				DontDestroyOnLoad(this.gameObject);
			}
			FriendListManager = friendListManager;

			menuWidget = InstantiateMenu().GetComponent<WidgetFriendMenu>();
			menuWidget.Init(this);

			ContentFriendList = GetChildWidget<FriendListWidget>("ContentFriends");
			ContentFriendList.InitializeElementTemplate();
			ContentFriendList.Init(this);
			ContentMatchLog = GetChildWidget<MatchListWidget>("ContentMatchLog");
			ContentMatchLog.InitializeElementTemplate();
			ContentMatchLog.Init(this);
			
			ContentNotifications = GetChildWidget<FriendsNotificationPanel>("ContentNotifications");
			ContentNotifications.Init(this);

			AddDim();
			// Forced, so both menu and panel start offscreen and inactive with no animation.
			HideMenu(true);
			HideWidget(true);
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			GameController.RegisterUpdateCallback(this);
			
			NoFriendsLabel.Map(obj =>
			{
				obj.SetActive(false);
			});
		}

		public override int GetContainerSortingOrder() {
			return 1; // Draw under the PopupContainer but above Scene Widgets
		}

		protected override void OnTouchBegan(UITypes.InputData input) {
			base.OnTouchBegan(input);

			if (CheckOutside(input.TouchPos)) {
				isOutside = true;
			}
		}

		protected override void OnTouchEnded(UITypes.InputData input)
		{
			base.OnTouchEnded(input);

			if (CheckOutside(input.TouchPos))
			{
				// The touch must begin and end outside. With the menu open, the lists'
				// OnHideWidget is called; the match log's unselects its row, which hides the menu.
				// Otherwise the whole panel hides.
				if (isOutside)
				{
					if (IsMenuActive)
					{
						ContentFriendList.OnHideWidget();
						ContentMatchLog.OnHideWidget();
					}
					else
					{
						HideWidget();
					}
				}
			}
			else {
				isOutside = false;
			}
		}

		private bool CheckOutside(Vector2 pos) {
			// A point is outside only if it misses both the panel's bounds and the menu's bounds.
			return !this.GetMaxBounds(new[] { "DimFade" }).Contains2D(pos) && !menuWidget.GetMaxBounds(new[] { "DimFade" }).Contains2D(pos);
		}

		protected override List<UITypes.IInputHandler> GetInputWidgetList()
		{
			return isActing ? null : base.GetInputWidgetList();
		}

		private void AddDim() {

			// Dark grey at 10/255 (about 0.039) per channel, with 0.6 alpha.
			Color color = new Color(10f / (byte.MaxValue), 10f / (byte.MaxValue), 10f / (byte.MaxValue), 0.6f);
			tk2dCamera cam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();

			// A 1x1 texture at 1 pixel per unit, later scaled to the camera's screen extents so it
			// covers the whole screen.
			Texture2D texture = new Texture2D(1, 1);
			texture.SetPixel(0, 0, color);
			texture.Apply();

			dim = new GameObject("DimFade");
			// The dim is a sibling of the panel, not a child, so it does not slide with the panel.
			dim.transform.parent = this.transform.parent;

			SpriteRenderer renderer = dim.AddComponent<SpriteRenderer>();

			Rect rect = new Rect(0, 0, texture.width, texture.height);
			Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1f);
			renderer.sortingLayerName = this.gameObject.GetComponent<Renderer>().sortingLayerName;
			// Drawn 11 sorting orders below the panel, so it sits beneath it.
			renderer.sortingOrder = this.GetSortingOrder() - 11;
			renderer.material.mainTexture = texture;
			renderer.sprite = sprite;

			{
				// Starts fully transparent; ShowWidget fades it in.
				Color newColor = renderer.color;
				newColor.a = 0;
				renderer.color = newColor;
			}

			dim.transform.position = new Vector3(0, 0, -1);
			dim.transform.localScale = new Vector3(cam.ScreenExtents.width, cam.ScreenExtents.height, 1);
		}

		public void ShowWidget()
		{
			this.SetActive(true);
			StopAllActions();
			isActing = true;

			tk2dCamera cam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			float cameraWidth = cam.ScreenExtents.width;
			// With screen width W and panel width w, the panel starts at -(W + w) and slides to
			// -(W/2 - w/2). For W=20 and w=8, it moves from -28 to -6, so its left edge ends at
			// -10, the screen's left edge.
			float offbounds = -(cameraWidth + this.GetComponent<Renderer>().bounds.size.x);
			float onbounds = -(cam.ScreenExtents.width / 2 - this.GetComponent<Renderer>().bounds.size.x / 2);
			
			this.transform.position = new Vector3(offbounds, 0, this.transform.position.z);

			NodeAction moveAction = new NodeActionMoveTo(0.314f, new Vector3(onbounds, 0, this.transform.position.z), false, new Interpolator.Fade());
			NodeAction showDimAction = new NodeActionInvoke(() => {
				Node dimNode = dim.GetOrAddComponent<Node>();
				dimNode.gameObject.SetActive(true);
				NodeAction showDimAnim = new NodeActionFadeIn(0.314f);
				dimNode.RunAction(showDimAnim);
			});

			NodeActionParallel showAction = new NodeActionParallel(moveAction, showDimAction);
			showAction.OnFinish(_ => {
				EnableInput(true);
				isActing = false;
				// Hides an open mini-game webview popup while the panel is shown; HideWidget makes
				// it visible again.
				if (GameController.Instance.CurrentScene.IsPopupOpen<PopupMiniGameWebview>()) {
					GameController.Instance.CurrentScene.FindPopup<PopupMiniGameWebview>().ChangeVisibility(false);
				}
			});
			RunAction(showAction);
		}

		public void HideWidget(bool force = false)
		{
			StopAllActions();
			
			ContentFriendList.OnHideWidget();
			HideMenu(force);
			isActing = true;

			Vector3 vector = GetOffscreenPosition(this);
			
			// The animated path slides the panel out and fades the dim; the forced path below
			// snaps everything into its hidden state at once.
			if (!force) {
				NodeAction moveAction = new NodeActionMoveTo(0.314f, new Vector3(vector.x, 0), false, new Interpolator.Fade());

				NodeAction hideDimFade = new NodeActionInvoke(() => {
					Node dimNode = dim.GetOrAddComponent<Node>();                 
					NodeAction dimFade = new NodeActionFadeOut(0.314f)
                    .OnFinish(_ => {
						dimNode.gameObject.SetActive(false);
				    });
					dimNode.RunAction(dimFade);
				});

				NodeActionParallel hideAction = new NodeActionParallel(moveAction, hideDimFade);
				hideAction.OnFinish(_ => {
					EnableInput(false);
					isActing = false;
					this.SetActive(false);
					if (GameController.Instance.CurrentScene.IsPopupOpen<PopupMiniGameWebview>()) {
						GameController.Instance.CurrentScene.FindPopup<PopupMiniGameWebview>().ChangeVisibility(true);
					}
				});

				RunAction(hideAction);
			}
			else
			{
				Node dimNode = dim.GetOrAddComponent<Node>();
				this.transform.position = new Vector3(vector.x, 0, vector.y);
				dimNode.SetOpacity(0f);
				dim.gameObject.SetActive(false);

				EnableInput(false);
				isActing = false;
				this.SetActive(false);
			}
		}

		public void HideMenu(bool force = false) {
			menuWidget.StopAllActions();
			menuWidget.EnableInput(false);

			// Both paths clear IsMenuActive and flush a pending FriendListDirty notification; the
			// animated path does so only after the exit move finishes.
			if (force) {
				menuWidget.transform.position = GetOffscreenPosition(menuWidget);
				IsMenuActive = false;
				if (FriendListDirty)
				{
					FriendListDirty = false;
					PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.FriendList.NotifyChanged();
				}
			} 
			else {
				NodeActionMoveTo hideAction = menuExitAction();
				hideAction.OnFinish(_ => {
					IsMenuActive = false;
					if (FriendListDirty)
					{
						FriendListDirty = false;
						PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.FriendList.NotifyChanged();
					}
				});

				menuWidget.RunAction(hideAction);
			}
		}

		private NodeActionMoveTo menuExitAction() {
			return new NodeActionMoveTo(0.125f, GetOffscreenPosition(menuWidget), true, new Interpolator.Fade());
		}

		public void ShowMenu(Transform requestingWidget, FriendExtract friend) {
			menuWidget.ActiveFriendMenu(friend);
			ShowMenu(requestingWidget);
		}

		public void ShowMenu(Transform requestingWidget, Game game) {
			menuWidget.ActiveMatchMenu(game);
			ShowMenu(requestingWidget);
		}

		/// <summary>
		/// Runs in sequence: slide the menu offscreen, snap it to the requesting row's height in
		/// 0.001s, then slide it to the MenuPosition child's x at that height. Input and
		/// IsMenuActive return only when the final move finishes.
		/// </summary>
		private void ShowMenu(Component requestingWidget) {
			menuWidget.StopAllActions();
			menuWidget.EnableInput(false);

			bool is4x3 = GameController.GetCurrentScene().AspectRatio == ScreenAspectRatio.Ratio4X3;

			string menuPositionName = is4x3 ? "MenuPosition4x3" : "MenuPosition";
			var widgetTransform = GetChildTransform(menuPositionName);
			float posHideMenuActionX = (widgetTransform.position).x;
			float posHideMenuActionY = (requestingWidget.transform.position).y;
			Vector2 posHideMenuPos = new Vector2(posHideMenuActionX, posHideMenuActionY);
			Vector2 posInitialPos = new Vector2(menuWidget.transform.position.x, posHideMenuActionY);

			// On 4:3 screens the menu is scaled to 0.83 and placed at MenuPosition4x3.
			menuWidget.transform.localScale = !is4x3 ? Vector2.one : new Vector2(0.83f, 0.83f);

			NodeActionMoveTo hideMenuAction = menuExitAction();
			NodeActionMoveTo relocateToStart = new NodeActionMoveTo(0.001f, posInitialPos);
			NodeActionMoveTo moveToNewPosAction = new NodeActionMoveTo(0.314f, posHideMenuPos, true, new Interpolator.Fade());

			moveToNewPosAction.OnFinish(_ => {
				menuWidget.EnableInput(true);
				IsMenuActive = true;
			});

			NodeActionSequence showAction = new NodeActionSequence(hideMenuAction, relocateToStart, moveToNewPosAction);

			menuWidget.RunAction(showAction);
		}

		private GameObject InstantiateMenu() {
			GameObject gameObject = InstantiateObject(PrefabMenuWidget.gameObject, this.transform, Vector3.zero);
			// Created under this panel, then reparented to the panel's parent so the menu moves
			// independently of it.
			gameObject.transform.parent = this.transform.parent;
			gameObject.transform.localScale = Vector3.one;
			gameObject.name = "WidgetFrienMenu";
			return gameObject;
		}

		private static Vector3 GetOffscreenPosition(Component container)
		{
			tk2dCamera cam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			float cameraWidth = cam.ScreenExtents.width / 2;
			// Places the container half the screen width plus its own width left of centre; for a
			// width of 20 and a container width of 6, the x is -16.
			float offscreen = -(cameraWidth + container.GetMaxBounds().size.x);
			return new Vector3(offscreen, container.transform.position.y, container.transform.position.z);
		}

		/// <summary>
		/// Shows or hides the no-friends label; passing true makes it visible.
		/// </summary>
		public void SetActiveFriendsLabel(bool active)
		{
			NoFriendsLabel.Map(obj =>
			{
				obj.SetActive(active);
			});
		}
	}
}
