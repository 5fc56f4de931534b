/*
 * Static helpers shared by the game: null-tolerant destruction of Unity objects, turning
 * downloaded data into textures, joining paths and reading files, small number and enum helpers,
 * and opening things outside the game. The browser, store and mail helpers all end in
 * Application.OpenURL through OpenInBrowser, which ignores an empty url. The popup helpers open on
 * Node.CurrentScene and do nothing without a scene, except OpenInWebView, which falls back to the
 * browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TaldaRio.Extensions;
using TaldaRio.Scripts.Popups;
using TalsaVik.Actors.Campaign;
using UnityEngine;

namespace TaldaRio
{
	public static class Utils
	{
		#region Objects

		public static void Destroy(UnityEngine.Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(UnityEngine.Object obj, float delay)
		{
			// Unity's null check, so already destroyed objects are skipped as well as null
			// references.
			if (obj != null)
				UnityEngine.Object.Destroy(obj, delay);
		}

		public static void DestroyObj(UnityEngine.Object obj, float delay)
		{
			Destroy(obj, delay);
		}

		public static void DestroyNow(GameObject go)
		{
			if (go != null)
				UnityEngine.Object.DestroyImmediate(go);
		}

		public static Color ColorWithAlpha(Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		public static Texture2D LoadOrCastTexture(object data, string url)
		{
			var texture = data as Texture2D;
			if (texture != null)
				return texture;
			var bytes = data as byte[];
			if (bytes == null || bytes.Length == 0)
				return null;
			// The 2x2 size is only a start; LoadImage resizes the texture to the image, and a
			// failed decode gives null.
			texture = new Texture2D(2, 2);
			texture.name = url;
			return texture.LoadImage(bytes) ? texture : null;
		}

		#endregion

		#region Paths and files

		// Joins the non-empty parts with single slashes ("a/", "/b" -> "a/b").
		public static string CombinePaths(params string[] parts)
		{
			var sb = new StringBuilder();
			foreach (var part in parts)
			{
				if (string.IsNullOrEmpty(part))
					continue;
				if (sb.Length == 0)
				{
					sb.Append(part.TrimEnd('/', '\\'));
					// A first part made only of slashes becomes the root, so ("/", "x") gives "/x"
					// because the next part already sees a trailing slash.
					if (sb.Length == 0)
						sb.Append('/');
					continue;
				}
				string trimmed = part.Trim('/', '\\');
				// Middle parts made only of slashes add nothing; backslashes inside a part are
				// kept as they are.
				if (trimmed.Length == 0)
					continue;
				if (sb[sb.Length - 1] != '/')
					sb.Append('/');
				sb.Append(trimmed);
			}
			return sb.ToString();
		}

		public static string CombineURL(params string[] parts)
		{
			return CombinePaths(parts);
		}

		public static byte[] ReadFromFile(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		public static Hashtable ReadHashFromFile(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllText(path).FromJSONString() : null;
		}

		public static void CopyTo(Stream input, Stream output)
		{
			input.CopyTo(output);
		}

		// Elements [from, to) of the array; zero-filled past its end.
		public static byte[] CopyOfRange(byte[] src, int from, int to)
		{
			var result = new byte[to - from];
			// from must not exceed to. Example: a 4-byte source with from 2 and to 6 gives 4
			// bytes, the first 2 copied and the last 2 zero.
			Array.Copy(src, from, result, 0, Math.Max(0, Math.Min(src.Length, to) - from));
			return result;
		}

		#endregion

		#region Numbers, enums, types

		// Modulo that is never negative (-1 mod 3 = 2); a modulus of 0 (nothing to wrap over) leaves the value.
		public static int Mod(int value, int modulus)
		{
			if (modulus == 0)
				return value;
			int r = value % modulus;
			return r < 0 ? r + modulus : r;
		}

		public static double Lerpd(double from, double to, float t)
		{
			// t is clamped to 0..1, so t = 1.5 gives to and the result never leaves the from..to
			// range.
			return from + (to - from) * Mathf.Clamp01(t);
		}

		public static T GetAttribute<T>(MemberInfo member) where T : Attribute
		{
			// Looks through inherited attributes too; a null member or no such attribute gives
			// null.
			return member == null ? null : (T)Attribute.GetCustomAttribute(member, typeof(T), true);
		}

		public static IEnumerable<T> GetValues<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<T>();
		}

		public static string[] GetName<TEnum>()
		{
			return Enum.GetNames(typeof(TEnum));
		}

		public static T EnumFromString<T>(string value)
		{
			// Case-insensitive, so "red" matches Red; an unknown name throws from Enum.Parse.
			return (T)Enum.Parse(typeof(T), value, true);
		}

		// True when every bit of flag is set in value.
		public static bool IsEnumFlagPresent<T>(T value, T flag) where T : struct, Enum
		{
			long f = Convert.ToInt64(flag);
			// A zero flag counts as absent. Example: value 6 (110) with flag 2 (010) gives true,
			// and with flag 3 (011) gives false.
			return f != 0 && (Convert.ToInt64(value) & f) == f;
		}

		public static long GetCurrentUnixTimestampMillis()
		{
			return TimeUtils.CurrentTimeMillis();
		}

		public static string ArrayListToString(ArrayList list)
		{
			// A null list prints as "null", an empty one as "[]".
			return list == null ? "null" : "[" + string.Join(", ", list.Cast<object>().Select(o => o.ToSafeString())) + "]";
		}

		#endregion

		#region Outside the game: browser, store, mail, web views

		public static void OpenInBrowser(string url)
		{
			if (!string.IsNullOrEmpty(url))
				Application.OpenURL(url);
		}

		public static void OpenAppPage()
		{
			OpenAppStore(Application.bundleIdentifier);
		}

		// Store page of the app with that id on the platform the game is built for.
		public static void OpenAppStore(string id)
		{
			// Any platform other than iOS gets the Google Play page.
			bool ios = ProjectSettings.GetPlatformSettings().Platform == ProjectSettings.SupportedPlatforms.Ios;
			OpenInBrowser(ios ? "https://itunes.apple.com/app/id" + id : "https://play.google.com/store/apps/details?id=" + id);
		}

		public static void OpenMail(string to, string subject, string body)
		{
			// Subject and body are escaped and null becomes empty; the recipient goes in as given.
			OpenInBrowser(string.Format("mailto:{0}?subject={1}&body={2}", to, Uri.EscapeDataString(subject ?? string.Empty),
				Uri.EscapeDataString(body ?? string.Empty)));
		}

		public static void SendPurchaseValidationFailedSupportMail(PaymentReceipt receipt)
		{
			var body = new StringBuilder();
			body.AppendLineFormat("Product: {0}", receipt.Id);
			body.AppendLineFormat("Transaction: {0}", receipt.TransactionID);
			body.AppendLineFormat("User: {0}", receipt.UserId);
			body.AppendLineFormat("Verify attempts: {0}", receipt.VerifyAttempts);
			body.AppendLineFormat("Last error: {0}", receipt.LastError);
			// The recipient is the game.support.email global, empty when unset, and the body lists
			// the receipt fields one per line.
			OpenMail(GameController.GetGlobalString("game.support.email", string.Empty),
				string.Format("{0}: purchase verification failed", ProjectSettings.GetGameName()), body.ToString());
		}

		// Opens the url in a web view popup of the current scene (in the browser when there is no scene).
		public static void OpenInWebView(string url, bool webViewIsModal = false, bool webViewUseCloseButton = true, bool webViewUseNavigation = true)
		{
			var scene = Node.CurrentScene;
			if (scene == null)
			{
				OpenInBrowser(url);
				return;
			}
			scene.OpenPopup<PopupWebview>(popup =>
			{
				// webViewUseNavigation is applied as the back button setting after Init, not
				// passed to it.
				popup.Init(url, null, false, webViewIsModal, webViewUseCloseButton);
				popup.widgetWebview.BackButtonEnable = webViewUseNavigation;
			});
		}

		public static void OpenMiniGameView(PopupMiniGameWebview.MinigameType type, Transform box, Popup.OnPopupDelegate onClosed = null)
		{
			var scene = Node.CurrentScene;
			if (scene != null)
				scene.OpenPopup<PopupMiniGameWebview>(popup => popup.Init(type, box, onClosed));
		}

		public static void OpenHtmlCampaign(List<ActionDecision> actionDecisions)
		{
			var scene = Node.CurrentScene;
			if (scene != null)
				scene.OpenPopup<PopupCampaignWebview>(popup => popup.Init(actionDecisions));
		}

		// The open campaign web view popup, or null while it is still loading.
		public static PopupCampaignWebview RetrieveHtmlCampaignWebview()
		{
			var scene = Node.CurrentScene;
			// Null also when there is no scene.
			return scene == null ? null : scene.FindPopup<PopupCampaignWebview>();
		}

		#endregion
	}
}
