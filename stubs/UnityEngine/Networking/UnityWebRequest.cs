// Stand-in for UnityEngine.Networking (Unity engine, run headless): UnityWebRequest doing real HTTP, polled by the game thread.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal HttpJob job;

		public byte[] data => job != null && job.isDone ? job.bytes : null;
		public string text => data == null ? null : Encoding.UTF8.GetString(data);
		public bool isDone => job != null && job.isDone;
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D tex;

		public Texture2D texture
		{
			get
			{
				if (tex == null && data != null)
				{
					tex = new Texture2D(2, 2);
					tex.LoadImage(data);
				}
				return tex;
			}
		}

		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType;
		public void Dispose() { }
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	// Held back (allowSceneActivation false) until the request is done; the loop then completes it on the game thread.
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; }

		internal UnityWebRequestAsyncOperation(UnityWebRequest request, HttpJob job)
		{
			webRequest = request;
			allowSceneActivation = false;
			job.completed = () => allowSceneActivation = true;
			if (job.isDone)
				allowSceneActivation = true;
			Engine.s_PendingOps.Add(this);
		}
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
		HttpJob job;

		public string url;
		public string method;
		public int timeout;
		public DownloadHandler downloadHandler;
		public UploadHandler uploadHandler;

		public UnityWebRequest() : this(null, "GET") { }
		public UnityWebRequest(string url) : this(url, "GET") { }

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

		public static UnityWebRequest Post(string uri, WWWForm form)
		{
			var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data));
			r.uploadHandler.contentType = form.headers["Content-Type"];
			return r;
		}

		public static UnityWebRequest Post(string uri, string postData)
		{
			var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
			r.uploadHandler.contentType = "application/x-www-form-urlencoded";
			return r;
		}

		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

		public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
		public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var headers = new Dictionary<string, string>(requestHeaders);
			if (uploadHandler?.contentType != null && !headers.ContainsKey("Content-Type"))
				headers["Content-Type"] = uploadHandler.contentType;
			// A second call starts a new job and replaces the old one, which keeps running. Unity
			// throws InvalidOperationException when a request is sent again.
			job = new HttpJob(method, url, uploadHandler?.data, headers, timeout);
			if (downloadHandler != null)
				downloadHandler.job = job;
			return new UnityWebRequestAsyncOperation(this, job);
		}

		public UnityWebRequestAsyncOperation Send() => SendWebRequest();

		public bool isDone => job != null && job.isDone;
		public long responseCode => isDone ? job.status : 0;
		public string error => isDone ? job.error : null;
		public bool isNetworkError => isDone && job.networkError;
		public bool isHttpError => isDone && !job.networkError && job.status >= 400;
		public Result result => !isDone ? Result.InProgress : job.networkError ? Result.ConnectionError : job.status >= 400 ? Result.ProtocolError : Result.Success;
		public ulong downloadedBytes => isDone ? (ulong)job.bytes.Length : 0;
		/// <summary>
		/// Progress jumps from 0 to 1 when the job finishes. Unity reports partial progress as body
		/// bytes arrive, and downloadedBytes likewise grows during the download instead of staying
		/// 0 until the end.
		/// </summary>
		public float downloadProgress => isDone ? 1f : 0f;

		public string GetResponseHeader(string name) => isDone && job.headers.TryGetValue(name.ToUpperInvariant(), out var v) ? v : null;
		public Dictionary<string, string> GetResponseHeaders() => isDone ? job.headers : null;

		public void Abort() => job?.Abort();
		public void Dispose() => Abort();
	}
}
