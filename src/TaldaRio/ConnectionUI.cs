/*
 * Each notification first closes the tagged loading popup through JobFinished, then opens a dialog
 * or popup under the same tag on the current scene. With no scene, it logs or does nothing. Retry
 * dialogs set IsReconnectPending until the player answers, then run the given action or retry the
 * connection. Message keys that add an error code, or use the error's own key, fall back to a
 * general key when the locale lacks them. Platform auth failures get no such fallback.
 */
using System;

namespace TaldaRio
{
	// What the player sees of the connection jobs: the loading popup and the error dialogs (with their retry).
	public static class ConnectionUI
	{
		public const string POPUP_TAG = "ConnectionUI";

		// A dialog offering to retry the connection is open and the player has not answered it yet
		public static bool IsReconnectPending { get; private set; }

		private static Scene CurrentScene
		{
			get { return GameController.GetCurrentScene(); }
		}

		public static void OpenLoadingPopup(TalsavikConnection.JobType jobType)
		{
			var scene = CurrentScene;
			// Only one loading popup is open at a time: a second job while one is open keeps the
			// first popup and its text.
			if (scene == null || scene.IsPopupOpen<PopupLoading>(POPUP_TAG))
			{
				return;
			}
			// Disconnect-type jobs say loading; every other job type says connecting.
			string key = jobType == TalsavikConnection.JobType.Disconnect || jobType == TalsavikConnection.JobType.SfsDisconnect || jobType == TalsavikConnection.JobType.OfflineDisconnect
				? "PopupLoading.loading" : "PopupLoading.connecting";
			scene.OpenPopup<PopupLoading>(p => p.SetText(Locales.Instance.Get(key), string.Empty), null, POPUP_TAG);
		}

		public static void JobFinished()
		{
			var scene = CurrentScene;
			if (scene != null)
			{
				scene.ClosePopup<PopupLoading>(POPUP_TAG);
			}
		}

		public static void NotifyNetworkError(Action onRetry = null)
		{
			ShowRetry("ConnectionUI.NetworkError", onRetry);
		}

		public static void NotifyConnectionLost()
		{
			ShowRetry("ConnectionUI.ConnectionLost", null);
		}

		public static void NotifyConfigurationFailed(TalsavikConfiguration.Maintenance? maintenance)
		{
			if (maintenance == null)
			{
				NotifyNetworkError();
			}
			else
			{
				// The game is in maintenance: its popup retries the connection or leaves the game.
				JobFinished();
				var scene = CurrentScene;
				// Skipped when the maintenance popup is already open, so repeated failures do not
				// stack popups.
				if (scene != null && !scene.IsPopupOpen<PopupMaintenance>(POPUP_TAG))
				{
					IsReconnectPending = true;
					scene.OpenPopup<PopupMaintenance>(p => p.Init(() =>
					{
						IsReconnectPending = false;
						GameController.Instance.Connection.Retry();
					}), null, POPUP_TAG);
				}
			}
		}

		public static void NotifyCredentialsFailed(TalsavikConnection.LoginType loginType, TalsavikCredentials.Error error)
		{
			JobFinished();
			PSLog.W(CommonLogCategories.Connection, true)(PSLog.Format(CommonLogCategories.Connection, "Credentials failed ({0}): {1}", loginType, error.DebugText()));
			// A cancelled login, such as one with no saved token, closes the popup and logs, but
			// shows no dialog.
			if (error.Type == TalsavikCredentials.Error.Kind.Cancelled)
			{
				return;
			}
			string key = Locales.Instance.HasKey(error.GetLocaleKey()) ? error.GetLocaleKey() : "ConnectionUI.CredentialsFailed";
			ShowMessage(key);
		}

		public static void NotifyPlatformAuthFailed(TalsavikConnection.LoginType loginType)
		{
			JobFinished();
			// The enum name is appended as it is; unlike the other messages, a missing key has no
			// fallback.
			ShowMessage("ConnectionUI.PlatformAuthFailed." + loginType);
		}

		public static void NotifyOldVersion()
		{
			JobFinished();
			var scene = CurrentScene;
			if (scene != null)
			{
				scene.OpenPopup<PopupUpdateVersion>(p => p.Init(), null, POPUP_TAG);
			}
		}

		public static void NotifySFSLoginError(short errorCode)
		{
			JobFinished();
			// Error code 2 looks for ConnectionUI.SFSLoginError.2 and falls back to the general
			// key when that is missing.
			string key = "ConnectionUI.SFSLoginError." + errorCode;
			ShowMessage(Locales.Instance.HasKey(key) ? key : "ConnectionUI.SFSLoginError");
		}

		private static void ShowMessage(string messageKey)
		{
			var scene = CurrentScene;
			if (scene == null)
			{
				PSLog.W(CommonLogCategories.Connection, true)(PSLog.Format(CommonLogCategories.Connection, "No scene to show {0}", messageKey));
				return;
			}
			// A plain error dialog with no result callback, so answering it starts no retry.
			scene.ShowDialog("PopupError.GenericTitle", messageKey, null, false, true, POPUP_TAG, null, null, false);
		}

		// Shows the message with a retry button; retrying runs onRetry, or the connection job again.
		private static void ShowRetry(string messageKey, Action onRetry)
		{
			JobFinished();
			var scene = CurrentScene;
			if (scene == null)
			{
				PSLog.W(CommonLogCategories.Connection, true)(PSLog.Format(CommonLogCategories.Connection, "No scene to show {0}", messageKey));
				return;
			}
			// Set before the dialog opens and cleared inside its callback, whichever action the
			// answer takes.
			IsReconnectPending = true;
			scene.ShowDialog("PopupError.GenericTitle", messageKey, result =>
			{
				IsReconnectPending = false;
				if (onRetry != null)
				{
					onRetry();
				}
				else
				{
					GameController.Instance.Connection.Retry();
				}
			}, false, true, POPUP_TAG, "ConnectionUI.Retry", null, false);
		}
	}
}
