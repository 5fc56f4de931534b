// Stand-in for UnityEngine (Unity engine, run headless): WWW and WWWForm doing real HTTP; `yield return www` waits until it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	/// <summary>
	/// Downloads a URL through an HttpJob, which uses POST when a body is given and GET otherwise,
	/// and reads its result fields as empty or null until the job finishes. WWWForm builds either a
	/// URL-encoded body or a multipart body with a matching Content-Type header, and the form
	/// constructor passes both on to the job.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly HttpJob job;
		readonly int cacheVersion = -1;
		Texture2D m_Texture;
		AssetBundle m_Bundle;

		public string url { get; }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			job = new HttpJob(postData == null ? "GET" : "POST", url, postData, headers, 0);
		}

		WWW(string url, int version) : this(url, null, null) { cacheVersion = version; }

		// Downloads the bundle and marks the version cached once it arrived.
		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, version);
		/// <summary>
		/// The crc is ignored in this stub, whereas Unity checks the downloaded bundle against it.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url, version);

		public override bool keepWaiting => !isDone;

		public bool isDone
		{
			get
			{
				if (!job.isDone)
					return false;
				if (cacheVersion >= 0 && job.error == null)
					Caching.MarkCached(url, cacheVersion);
				return true;
			}
		}

		/// <summary>
		/// Both progress values jump from 0 to 1 in this stub, unlike Unity, which reports the
		/// fraction done so far.
		/// </summary>
		public float progress => job.isDone ? 1f : 0f;
		public float uploadProgress => job.isDone ? 1f : 0f;
		public string error => job.isDone ? job.error : null;
		public byte[] bytes => job.isDone ? job.bytes : new byte[0];
		public int bytesDownloaded => bytes.Length;
		public string text => Encoding.UTF8.GetString(bytes);
		public Dictionary<string, string> responseHeaders => job.isDone ? job.headers : new Dictionary<string, string>();

		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					m_Texture.LoadImage(bytes);
				}
				return m_Texture;
			}
		}

		public AssetBundle assetBundle => m_Bundle ??= (isDone && error == null ? AssetBundle.FromBytes(bytes) : null);

		public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);

		public void Dispose()
		{
			if (!job.isDone)
				job.Abort();
		}

		public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
		public static string UnEscapeURL(string s) => Uri.UnescapeDataString((s ?? "").Replace('+', ' '));
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<(string field, byte[] data, string fileName, string mime)> files = new List<(string, byte[], string, string)>();
		readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
			files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			["Content-Type"] = files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\""
		};

		public byte[] data
		{
			get
			{
				if (files.Count == 0)
					return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
				var ms = new MemoryStream();
				void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (var f in fields)
					Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
				foreach (var f in files)
				{
					Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.field + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
					ms.Write(f.data, 0, f.data.Length);
					Write("\r\n");
				}
				Write("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
