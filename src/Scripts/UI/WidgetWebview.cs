/*
 * Wraps a platform web view as a widget, mirroring its settings as properties and reporting its
 * messages as events. Init must run first: it creates the web view, applies defaults, clears
 * cookies and chooses margins, and every setter after that forwards to the created view. Messages
 * from the view pass through HandleMessageReceived and HandleOwnMessage to OnMessageReceived,
 * which subclasses can override.
 */
using TaldaRio.Extensions;
using TaldaRio;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.WebViewSDK;
using UnityEngine;

public class WidgetWebview : Widget
{
	const CommonLogCategories LOG_CATEGORY = CommonLogCategories.UI;
	const CommonLogCategories LOG_CATEGORY_VERBOSE = CommonLogCategories.WebViewVerbose;
	/// <summary>
	/// Raised with the message path and its key/value data.
	/// </summary>
	public event MessageHandler OnMessageReceived;
	public delegate void MessageHandler(string message, Dictionary<string, string> parameters);

	public string CurrentUrl { get; protected set; }

	protected IWebView webview;


	protected bool visible;
	public bool Visible
	{
		get { return this.visible; }
		// The flag is stored and the view is shown or hidden in the same step.
		set { this.visible = value; if (this.visible) this.webview.Show(); else this.webview.Hide(); }
	}

	public bool BouncesEnable
	{
		get { return this.webview.BouncesEnable; }
		set { this.webview.BouncesEnable = value; }
	}

	public bool ImmersiveMode
	{
		get { return this.webview.ImmersiveMode; }
		set { this.webview.ImmersiveMode = value; }
	}

	public bool BackButtonEnable
	{
		get { return this.webview.BackButtonEnable; }
		set { this.webview.BackButtonEnable = value ; }
	}

	private ShouldCloseDelegate onWebViewShouldClose;

	public ShouldCloseDelegate OnWebViewShouldClose
	{
		get { return this.onWebViewShouldClose; }
		// Assigning adds the handler to the stored chain and registers the whole combined chain
		// with the view.
		set { this.onWebViewShouldClose += value; this.webview.RegisterShouldCloseDelegate(onWebViewShouldClose); }
	}

	private LoadCompleteDelegate onWebViewLoadComplete;

	public LoadCompleteDelegate OnWebViewLoadComplete
	{
		get { return this.onWebViewLoadComplete; }
		set { this.onWebViewLoadComplete += value; this.webview.RegisterLoadCompleteDelegate(onWebViewLoadComplete); }
	}

	private OnEvalJavaScriptCompleteDelegate onEvalJavaScriptComplete;

	public OnEvalJavaScriptCompleteDelegate OnEvalJavaScriptComplete
	{
		get { return this.onEvalJavaScriptComplete; }
		set { this.onEvalJavaScriptComplete += value; this.webview.RegisterOnEvalJavaScriptCompleteDelegate(onEvalJavaScriptComplete); }
	}

	public bool OpenLinksInExternalBrowser { get; protected set; }

	protected bool transparent;
	public bool Transparent
	{
		get { return this.transparent; }
		// Transparent forces the color to clear, and turning it off resets the color to white.
		set { this.transparent = value; this.bgColor = this.transparent ? Color.clear : Color.white;  this.webview.SetBackgroundColor(this.bgColor); }
	}

	protected Color bgColor = Color.white;
	public Color BgColor
	{
		get { return this.bgColor; }
		set
		{
			// Clear is routed through Transparent so that the flag and the color stay consistent.
			// Any other color turns the flag off.
			if (value == Color.clear)
			{
				this.Transparent = true;
				return;
			}

			this.transparent = false;
			this.bgColor = value;
			this.webview.SetBackgroundColor(this.bgColor);
		}
	}

	protected bool showSpinnerWhenLoading = true;
	public bool ShowSpinnerWhenLoading
	{
		get { return this.showSpinnerWhenLoading; }
		set { this.showSpinnerWhenLoading = value; this.webview.SetShowSpinnerWhenLoading(value); }
	}

	protected bool useWideViewport;
	public bool UseWideViewport
	{
		get { return this.useWideViewport; }
		set { this.useWideViewport = value; this.webview.SetUseWideViewPort(value); }
	}

	public bool AutoShowWhenLoadComplete
	{
		get { return this.webview.AutoShowWhenLoadComplete; }
		set { this.webview.AutoShowWhenLoadComplete = value; }
	}

	public void Init(bool openLinksInExternalBrowser, Transform box = null, bool forceFullScreen = false)
	{
		OpenLinksInExternalBrowser = openLinksInExternalBrowser;
		CreateWebView();

		// Full screen takes precedence over a box, and a box over the default margins.
		if (forceFullScreen)
		{
			SetFullScreenMargins();
		}
		else if (box != null)
		{
			SetMargins(box);
		}
		else
		{
			SetDefaultMargins();
		}
	}

	private void CreateWebView()
	{
		this.gameObject.SetActive(false);

		// The view is created while this object is inactive, and the object is reactivated before
		// defaults are applied.
		this.webview = WebViewFactory.CreateWebView(new Hashtable()).Init(this);
		this.webview.OpenLinksInExternalBrowser = OpenLinksInExternalBrowser;

		this.gameObject.SetActive(true);

		this.SetDefaultProperties();
		this.CleanCookie();

		// Registered last, after the view is set up, so messages reach HandleMessageReceived.
		this.webview.RegisterReceivedMessageDelegate(this.HandleMessageReceived);
	}

	virtual protected void SetDefaultProperties()
	{
		this.BouncesEnable = true;
		this.ImmersiveMode = false;
		this.BackButtonEnable = true;
		this.ShowSpinnerWhenLoading = true;
		this.UseWideViewport = false;
	}

	virtual protected void HandleMessageReceived(IWebView webview, IWebViewMessage message)
	{
		// Drops messages whose sender is not this widget's own view.
		if (webview != this.webview) { return; }
		HandleOwnMessage (message);
	}

	virtual protected void HandleOwnMessage(IWebViewMessage message)
	{
		PSLog.L(CommonLogCategories.UI).Invoke(
			PSLog.Format(CommonLogCategories.UI, "Message received: {0}", new object[]{ message.GetRawMessage() }));
		if (OnMessageReceived != null)
		{
			OnMessageReceived(message.GetPath(), message.GetData());
		}
	}

	virtual protected void SetDefaultMargins()
	{
		int screenWidth = UniWebViewHelper.screenWidth;
		int screenHeight = UniWebViewHelper.screenHeight;
		// An eighth of the screen on each side. For example, 1024x768 gives 128 left and right and
		// 96 top and bottom, which leaves a 768x576 view.
		SetMargins(screenWidth / 8, screenHeight / 8, screenWidth / 8, screenHeight / 8);
	}

	protected void SetMargins(Transform box)
	{
		var camera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenCamera;
		// The margins are rounded up to whole pixels and read in x, y, z, w order as left, top,
		// right, bottom.
		var screenMargins = ScreenUtils.GetScreenMarginsFromBox(box, camera).CeilToInt();
		SetMargins(screenMargins.x, screenMargins.y, screenMargins.z, screenMargins.w);
	}

	protected void SetMargins(int left, int top, int right, int bottom)
	{
		this.webview.SetMargins(left, top, right, bottom);
	}

	private void SetFullScreenMargins()
	{
		this.webview.SetMargins(0, 0, 0, 0);
	}

	public void LoadUrl(string url)
	{
		PSLog.L(CommonLogCategories.WebViewVerbose).Invoke(
			PSLog.Format(CommonLogCategories.WebViewVerbose, "WidgetWebview LoadURL: {0}", new object[]{ url }));

		// Recorded before loading, so CurrentUrl gives the requested address even while the load
		// is in progress.
		this.CurrentUrl = url;
		PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI, "Loading url: {0}", new object[]{ url }));
		this.webview.Load(url);
	}

	public void EvaluatingJavascript(string javascript)
	{
		this.webview.EvaluatingJavascript(javascript);
	}

	public void CleanCookie(string key = null)
	{
		this.webview.CleanCookie(key);
	}

	public void PostUrl(string url, string postData)
	{
		this.CurrentUrl = url;
		PSLog.L(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI, "Posting to url: {0}", new object[]{ url }));
		this.webview.Post(url, postData);
	}

	public void Destroy()
	{
		// The view is stopped before the object that hosts it is destroyed.
		this.webview.Stop();
		Utils.Destroy(this.gameObject);
	}
}
