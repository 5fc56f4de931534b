/*
 * Turns GET, POST, form and asset-bundle requests into engine WWW objects and hands each one to a
 * coroutine that polls it once per frame until it is done or its deadline passes. The coroutine
 * then builds a ResponseData and passes it to the caller's callback, whether the request
 * succeeded, failed or timed out. After each plain request it updates the shared IsConnected flag,
 * which raises OnConnectionChanged only when the value flips. Bundle downloads run the same
 * polling coroutine nested inside RunBundle with a longer deadline. RunBundle then loads the
 * downloaded bytes into an AssetBundle before calling back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	// HTTP requests of the game (GET, POST, forms, asset bundles) run as coroutines over the engine's WWW, with timeouts.
	public class HTTPClient : PersistentSingleton<HTTPClient, ReuseGameObject>
	{
		/// <summary>
		/// Result handed to every callback; a null or empty Error means success, and Bundle is set
		/// only by bundle downloads.
		/// </summary>
		public class ResponseData
		{
			public string Url { get; internal set; }
			public string Data { get; internal set; }
			public string Error { get; internal set; }
			public AssetBundle Bundle { get; internal set; }

			public bool HasData { get { return !string.IsNullOrEmpty(Data); } }
			public bool HasError { get { return !string.IsNullOrEmpty(Error); } }
			public bool HasBundle { get { return Bundle != null; } }

			public string DisplayError
			{
				// Example: Error "404 Not Found" with Data "missing" gives "404 Not Found
				// (missing)"; with no error the result is an empty string.
				get { return !HasError ? string.Empty : (HasData ? string.Format("{0} ({1})", Error, Data) : Error); }
			}

			public override string ToString()
			{
				return string.Format("[{0}] {1}", Url, HasError ? "error: " + DisplayError : "data: " + Data);
			}
		}

		public delegate void OnConnectionChangedDelegate(bool isConnected);

		public event OnConnectionChangedDelegate OnConnectionChanged;

		/// <summary>
		/// Starts true, so the first failed request fires OnConnectionChanged(false).
		/// </summary>
		public bool IsConnected { get; private set; } = true;

		public static void GetStatic(string url, Action<ResponseData> onFinished, float timeout = GameController.PS_WWW_TIMEOUT)
		{
			Instance.Get(url, onFinished, timeout);
		}

		public WWW Get(string url, Action<ResponseData> onFinished, float timeout = GameController.PS_WWW_TIMEOUT)
		{
			return Send(new WWW(url), onFinished, timeout);
		}

		public WWW Get(string url, Dictionary<string, string> args, Action<ResponseData> onFinished, int timeout, Dictionary<string, string> headers = null)
		{
			// Query arguments are appended through BuildURL only when there are any; a null or
			// empty dictionary leaves the URL unchanged.
			string fullUrl = args != null && args.Count > 0 ? url.BuildURL(args) : url;
			// The header-taking constructor is used only for a non-empty header set, with a null
			// body.
			return Send(headers != null && headers.Count > 0 ? new WWW(fullUrl, null, headers) : new WWW(fullUrl), onFinished, timeout);
		}

		public WWW Post(string url, Action<ResponseData> onFinished, string data, Dictionary<string, string> headers, Dictionary<string, string> args, int timeout)
		{
			string fullUrl = args != null && args.Count > 0 ? url.BuildURL(args) : url;
			// A null body becomes a single zero byte, so the request still carries a body.
			byte[] body = Encoding.UTF8.GetBytes(data ?? "\0");
			// Null headers are replaced by an empty dictionary because this constructor takes a
			// header set.
			return Send(new WWW(fullUrl, body, headers ?? new Dictionary<string, string>()), onFinished, timeout);
		}

		public WWW SendForm(string url, Dictionary<string, string> form, Action<ResponseData> onFinished, float timeout = GameController.PS_WWW_TIMEOUT)
		{
			var wwwForm = new WWWForm();
			if (form != null)
			{
				foreach (var field in form)
				{
					// Null field values are sent as empty strings.
					wwwForm.AddField(field.Key, field.Value ?? string.Empty);
				}
			}
			return Send(new WWW(url, wwwForm), onFinished, timeout);
		}

		// Downloads the bundle file (url + bundle_version) and opens it as an AssetBundle; a missing file is an error.
		public WWW DownloadAssetBundle(string url, int version, Dictionary<string, string> args, Action<ResponseData> onFinished, Action<float> onProgress)
		{
			// The caller's arguments are copied so adding bundle_version does not change their
			// dictionary; a null set just yields bundle_version alone.
			var urlArgs = args != null ? new Dictionary<string, string>(args) : new Dictionary<string, string>();
			urlArgs["bundle_version"] = version.ToString();
			var www = new WWW(url.BuildURL(urlArgs));
			StartCoroutine(RunBundle(www, onFinished, onProgress));
			return www;
		}

		private WWW Send(WWW www, Action<ResponseData> onFinished, float timeout)
		{
			StartCoroutine(Run(www, onFinished, timeout, null));
			return www;
		}

		private IEnumerator Run(WWW www, Action<ResponseData> onFinished, float timeout, Action<float> onProgress)
		{
			// A timeout of zero or less falls back to the game default; the deadline is wall-clock
			// UTC, not frame time.
			DateTime deadline = DateTime.UtcNow.AddSeconds(timeout > 0 ? timeout : GameController.PS_WWW_TIMEOUT);
			// Yields one frame per pass and reports progress on each pass while waiting.
			while (!www.isDone && DateTime.UtcNow < deadline)
			{
				if (onProgress != null)
				{
					onProgress(www.progress);
				}
				yield return null;
			}

			var response = new ResponseData { Url = www.url };
			// Still not done here means the deadline passed; the request is disposed and the
			// client is marked disconnected.
			if (!www.isDone)
			{
				// The message shows the timeout argument as passed, e.g. "Timeout after 0s" when
				// the default deadline was used.
				response.Error = string.Format("Timeout after {0}s", timeout);
				www.Dispose();
				SetConnected(false);
			}
			else
			{
				response.Data = www.text;
				response.Error = www.error;
				// No status line means the server was never reached
				SetConnected(!response.HasError || (www.responseHeaders != null && www.responseHeaders.Count > 0));
			}

			// Every finished request is logged, with its error or data, under the verbose HTTP
			// category.
			PSLog.D(CommonLogCategories.HTTPVerbose, true)(PSLog.Format(CommonLogCategories.HTTPVerbose, "{0}", response));
			if (onFinished != null)
			{
				// The callback runs once in every outcome, including timeouts.
				onFinished(response);
			}
		}

		private IEnumerator RunBundle(WWW www, Action<ResponseData> onFinished, Action<float> onProgress)
		{
			ResponseData download = null;
			// Waits for the nested download coroutine and captures its response through the
			// lambda; the deadline is ten times the default.
			yield return StartCoroutine(Run(www, r => download = r, GameController.PS_WWW_TIMEOUT * 10, onProgress));

			// Only URL and error are carried over; the downloaded text is not copied into the
			// bundle response.
			var response = new ResponseData { Url = download.Url, Error = download.Error };
			if (!response.HasError)
			{
				// Loading is asynchronous from the downloaded bytes and is skipped entirely when
				// the download failed or timed out.
				AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(www.bytes);
				yield return request;
				response.Bundle = request.assetBundle;
				// Bytes that do not load as a bundle turn into an error response with no bundle.
				if (response.Bundle == null)
				{
					response.Error = "Not an asset bundle";
				}
			}

			// Progress is topped up to 1 only on success, so a failed download leaves the last
			// reported value.
			if (onProgress != null && !response.HasError)
			{
				onProgress(1f);
			}
			if (onFinished != null)
			{
				onFinished(response);
			}
		}

		private void SetConnected(bool connected)
		{
			// Repeated results with the same state neither log nor notify listeners.
			if (IsConnected != connected)
			{
				IsConnected = connected;
				PSLog.L(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, "Connection changed: {0}", connected));
				if (OnConnectionChanged != null)
				{
					OnConnectionChanged(connected);
				}
			}
		}
	}
}
