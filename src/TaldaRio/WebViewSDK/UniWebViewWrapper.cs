/*
 * Adapts a UniWebView component to IWebView. Init must run first: it adds the component to the
 * parent's GameObject and hooks its four events, and every other member forwards to that
 * component. Each event calls the handler registered through the matching Register method, with
 * this wrapper as sender; events with no handler are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.WebViewSDK
{
	// IWebView over the UniWebView plug-in: a UniWebView component on the parent's GameObject does the loading and showing;
	// its events come back as the IWebView delegates. args: the factory's options (none are read).
	public class UniWebViewWrapper : IWebView
	{
		private class Message : WebViewMessage<UniWebViewMessage>
		{
			/// <summary>
			/// Exposes the plug-in message's path, arguments and raw text through the
			/// WebViewMessage accessors.
			/// </summary>
			public Message(UniWebViewMessage message) : base(message) { }

			public override Dictionary<string, string> GetData() { return rawMessage.args; }
			public override string GetPath() { return rawMessage.path; }
			public override string GetRawMessage() { return rawMessage.rawMessage; }
		}

		/// <summary>
		/// Null until Init adds the component; every forwarding member needs it set.
		/// </summary>
		private UniWebView view;
		private ShouldCloseDelegate shouldClose;
		private ReceivedMessageDelegate receivedMessage;
		private LoadCompleteDelegate loadComplete;
		private OnEvalJavaScriptCompleteDelegate evalComplete;

		public UniWebViewWrapper(Hashtable args)
		{
		}

		public IWebView Init(Component parent)
		{
			view = parent.gameObject.AddComponent<UniWebView>();
			// Without a registered handler the view is allowed to close; with one, its answer
			// decides.
			view.OnWebViewShouldClose += v => shouldClose == null || shouldClose(this);
			view.OnReceivedMessage += (v, m) => { if (receivedMessage != null) receivedMessage(this, new Message(m)); };
			view.OnLoadComplete += (v, ok, error) => { if (loadComplete != null) loadComplete(this, ok, error); };
			view.OnEvalJavaScriptFinished += (v, result) => { if (evalComplete != null) evalComplete(this, result); };
			return this;
		}

		public void Show() { view.Show(); }
		public void Hide() { view.Hide(); }
		public void Load(string aUrl) { view.Load(aUrl); }
		public void Post(string url, string postData) { view.Post(url, postData); }
		public void Stop() { view.Stop(); }

		public void SetMargins(int left, int top, int right, int bottom)
		{
			// The arguments go to the inset in top, left, bottom, right order.
			view.insets = new UniWebViewEdgeInsets(top, left, bottom, right);
		}

		public void SetBackgroundColor(Color color) { view.SetBackgroundColor(color); }
		public void SetShowSpinnerWhenLoading(bool show) { view.SetShowSpinnerWhenLoading(show); }
		public void SetUseWideViewPort(bool use) { view.SetUseWideViewPort(use); }
		public void EvaluatingJavascript(string javascript) { view.EvaluatingJavaScript(javascript); }

		// The plug-in keeps no cookies of its own here: there is nothing stored to clean.
		public void CleanCookie(string key)
		{
			PSLog.L(CommonLogCategories.WebViewVerbose)(PSLog.Format(CommonLogCategories.WebViewVerbose, "CleanCookie {0}", key ?? "(all)"));
		}

		/// <summary>
		/// These properties read and write the component directly, so they also need Init first.
		/// </summary>
		public bool BouncesEnable { get { return view.bouncesEnable; } set { view.bouncesEnable = value; } }
		public bool ImmersiveMode { get { return view.immersiveMode; } set { view.immersiveMode = value; } }
		public bool BackButtonEnable { get { return view.backButtonEnable; } set { view.backButtonEnable = value; } }
		public bool OpenLinksInExternalBrowser { get { return view.openLinksInExternalBrowser; } set { view.openLinksInExternalBrowser = value; } }
		public bool AutoShowWhenLoadComplete { get { return view.autoShowWhenLoadComplete; } set { view.autoShowWhenLoadComplete = value; } }

		/// <summary>
		/// Each Register call keeps one handler, replacing any earlier one; passing null stops
		/// forwarding that event, and for closing the view then closes freely.
		/// </summary>
		public void RegisterShouldCloseDelegate(ShouldCloseDelegate handler) { shouldClose = handler; }
		public void RegisterReceivedMessageDelegate(ReceivedMessageDelegate handler) { receivedMessage = handler; }
		public void RegisterLoadCompleteDelegate(LoadCompleteDelegate handler) { loadComplete = handler; }
		public void RegisterOnEvalJavaScriptCompleteDelegate(OnEvalJavaScriptCompleteDelegate handler) { evalComplete = handler; }
	}
}
