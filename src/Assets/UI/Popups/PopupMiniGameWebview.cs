/*
 * Shows an HTML5 mini-game from the CDN inside a web view popup. Init sets the popup flags from
 * the game type and attaches a message handler that only logs. It then loads a URL built from the
 * session token and game, audio, version, locale and environment parameters. The popup keeps
 * itself out of the shared popup count. It starts visible only when no other counted popup is
 * showing, and it ignores visibility changes from other popups while the chat is unrolled.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Scripts.Popups
{
	public class PopupMiniGameWebview : PopupWebview
	{
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;

		private const string MiniGameUrl = "html5/minislots/index.html";

		private const string MiniLocoSlotUrl = "html5/minilocoslots/index.html";

		public PopupMiniGameWebview()
		{
		}

		public void Init(PopupMiniGameWebview.MinigameType type, UnityEngine.Transform box = null, Popup.OnPopupDelegate onClosed = null)
		{
			bool isPopup = type == PopupMiniGameWebview.MinigameType.MiniGamePopup;
			// Only MiniGamePopup passes true for the three popup settings; the lobby and loco-slot
			// types pass false.
			this.ConfigurePopupSettings(isPopup, isPopup, isPopup, onClosed);
			this.ConfigureWidgetWebview(box, true);
			this.widgetWebview.OnMessageReceived += new WidgetWebview.MessageHandler(this.HandleMessageReceived);
            // MiniLocoSlot loads its own page, and both other types load the minislots page.
            string baseMinigameUrl = (type != MinigameType.MiniLocoSlot) ? MiniGameUrl : MiniLocoSlotUrl;
			// Animations are always requested as false here.
			this.widgetWebview.LoadUrl(this.BuildUrl(baseMinigameUrl, this.GetDefaultUrlParams(false)));
			// The popup starts hidden when any counted popup is already visible.
			this.ChangeVisibility(Popup.popusVisibleCount < 1);
		}

		public override bool ShouldAddToPopupCount()
		{
			return false;
		}

		private void HandleMessageReceived(string message, Dictionary<string, string> parameters)
		{
			PSLog.L(CommonLogCategories.WebView, true)(PSLog.Format(CommonLogCategories.WebView, "Handling message from PopupMiniGameWebview: {0}", new object[]
			{
				message
			}));
		}

		private string BuildUrl(string baseMinigameUrl, string paramsPostToken)
		{
			// The default parameter string is appended to the token value, so token "abc" is
			// passed as "abc&gameID=…"; the false argument is passed to BuildURL as given.
			return string.Format("{0}/{1}", UriUtils.GetCDNUrl(), baseMinigameUrl).BuildURL(new Dictionary<string, string>
			{
				{
					"talsavikToken",
					PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TalsavikToken + paramsPostToken
				}
			}, false);
		}

		protected override void OnPopupNewVisibilityChanged(Popup popup, bool visible)
		{
			// While the chat is unrolled, other popups' visibility changes are ignored and the web
			// view keeps its current state.
			if (Node.CurrentScene != null && Node.CurrentScene.ChatWidget != null && Node.CurrentScene.ChatWidget.IsChatUnrolled)
			{
				return;
			}
			base.OnPopupNewVisibilityChanged(popup, visible);
		}

		private string GetDefaultUrlParams(bool animations)
		{
			// Booleans are sent in lowercase ("true"/"false"); context is "true" only in the
			// Production environment.
			return string.Format("&gameID={0}&sound={1}&version={2}&serverVersion={3}&gameVersion={4}&locale={5}&animations={6}&context={7}", new object[]
			{
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame,
				PersistentSingleton<AudioManager, ReuseGameObject>.Instance.IsSfxEnabled().ToString().ToLower(),
				DownloadController.CacheVersion,
				PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.DownloadController.CacheServerVersion,
                PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GameVersion,
                Locales.Instance.LocaleCode,
				animations.ToString().ToLower(),
                (ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production).ToString().ToLower()
			});
		}


		public enum MinigameType
		{
			MiniGamePopup,
			MiniGameLobby,
            MiniLocoSlot
		}
	}
}
