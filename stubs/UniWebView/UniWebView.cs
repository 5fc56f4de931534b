// Stand-in for UniWebView (a native web view plug-in): there is no web engine; a view records the URL or HTML it is
// given and, the frame after, reports the load as failed ("no web engine"). Scripts evaluate to an empty result.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
	public bool bouncesEnable;
	public bool immersiveMode = true;
	public bool backButtonEnable = true;
	public bool openLinksInExternalBrowser;
	public bool autoShowWhenLoadComplete;

	public string Url { get; private set; }
	public string Html { get; private set; }
	public string PostData { get; private set; }
	public bool Visible { get; private set; }
	public Color BackgroundColor { get; private set; } = Color.white;
	public bool ShowSpinnerWhenLoading { get; private set; } = true;
	public bool UseWideViewPort { get; private set; }
	public List<string> EvaluatedScripts { get; private set; } = new List<string>();

	bool loading;
	readonly Queue<string> pendingScripts = new Queue<string>();

	public void Load(string url)
	{
		Url = url;
		Html = null;
		PostData = null;
		loading = true;
	}

	public void Post(string url, string postData)
	{
		Load(url);
		PostData = postData;
	}

	public void LoadHTMLString(string htmlString, string baseUrl)
	{
		Url = baseUrl;
		Html = htmlString;
		PostData = null;
		loading = true;
	}

	public void Stop()
	{
		loading = false;
	}

	/// <summary>
	/// Show and Hide only set Visible, so no view is drawn, unlike the plug-in, which puts a native
	/// web view over the game. autoShowWhenLoadComplete has no effect here either, as no load ever
	/// succeeds.
	/// </summary>
	public void Show()
	{
		Visible = true;
	}

	public void Hide()
	{
		Visible = false;
	}

	// The user closing the view: it closes when no handler keeps it open.
	public void Close()
	{
		if (OnWebViewShouldClose == null || OnWebViewShouldClose(this))
		{
			Hide();
			loading = false;
			Destroy(this);
		}
	}

	public void SetBackgroundColor(Color color)
	{
		BackgroundColor = color;
	}

	public void SetShowSpinnerWhenLoading(bool show)
	{
		ShowSpinnerWhenLoading = show;
	}

	public void SetUseWideViewPort(bool use)
	{
		UseWideViewPort = use;
	}

	public void EvaluatingJavaScript(string javaScript)
	{
		EvaluatedScripts.Add(javaScript);
		pendingScripts.Enqueue(javaScript);
	}

	void Update()
	{
		if (loading)
		{
			loading = false;
			Debug.Log("UniWebView: cannot load " + (Html != null ? "HTML" : Url) + ": no web engine");
			if (OnLoadComplete != null)
			{
				OnLoadComplete(this, false, "no web engine");
			}
		}
		while (pendingScripts.Count > 0)
		{
			pendingScripts.Dequeue();
			if (OnEvalJavaScriptFinished != null)
			{
				OnEvalJavaScriptFinished(this, "");
			}
		}
	}
}

public class UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
	{
		top = aTop;
		left = aLeft;
		bottom = aBottom;
		right = aRight;
	}
}

// A message a page sends as a URL "uniwebview://path?key=value&...".
public struct UniWebViewMessage
{
	public string rawMessage;
	public string scheme;
	public string path;
	public Dictionary<string, string> args;

	public UniWebViewMessage(string rawMessage)
	{
		this.rawMessage = rawMessage;
		args = new Dictionary<string, string>();
		int s = rawMessage.IndexOf("://", StringComparison.Ordinal);
		scheme = s >= 0 ? rawMessage.Substring(0, s) : "";
		string rest = s >= 0 ? rawMessage.Substring(s + 3) : rawMessage;
		int q = rest.IndexOf('?');
		path = Uri.UnescapeDataString(q >= 0 ? rest.Substring(0, q) : rest);
		if (q >= 0)
		{
			foreach (var pair in rest.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int e = pair.IndexOf('=');
				string key = Uri.UnescapeDataString(e >= 0 ? pair.Substring(0, e) : pair);
				args[key] = e >= 0 ? Uri.UnescapeDataString(pair.Substring(e + 1).Replace('+', ' ')) : "";
			}
		}
	}
}

public static class UniWebViewHelper
{
	public static int screenWidth { get { return Screen.width; } }
	public static int screenHeight { get { return Screen.height; } }
}
