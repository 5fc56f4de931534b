/*
 * Declares the contract for an embedded web view attached to a Unity component, along with the
 * callback types it reports through. Callers initialize it with a parent, set margins, colour and
 * behaviour flags, and then load or post content. They register delegates to hear about close
 * requests, incoming messages, load results and JavaScript evaluation results.
 */
using UnityEngine;


namespace TaldaRio.WebViewSDK
{
    /// <summary>
    /// The handler returns a bool, which lets it answer whether the view should close.
    /// </summary>
    public delegate bool ShouldCloseDelegate(IWebView webView);
    public delegate void ReceivedMessageDelegate(IWebView webView, IWebViewMessage message);
    public delegate void LoadCompleteDelegate(IWebView webView, bool success, string errorMessage);
    public delegate void OnEvalJavaScriptCompleteDelegate(IWebView webView, string result);

    public interface IWebView
    {
        /// <summary>
        /// Takes the parent Component and returns an IWebView, so setup calls can follow directly
        /// on the result.
        /// </summary>
        IWebView Init(Component parent);

        void Show();
        void Hide();

        void Load(string aUrl);
        void Post(string url, string postData);
        void Stop();

        void SetMargins(int left, int top, int right, int bottom);
        void SetBackgroundColor(Color color);
        void SetShowSpinnerWhenLoading(bool show);
        void SetUseWideViewPort(bool use);
        void EvaluatingJavascript(string javascript);

        void CleanCookie(string key);

        //properties
        bool BouncesEnable
        {
            get;
            set;
        }

        bool ImmersiveMode
        {
            get;
            set;
        }

        bool BackButtonEnable
        {
            get;
            set;
        }

        bool OpenLinksInExternalBrowser
        {
            get;
            set;
        }

        bool AutoShowWhenLoadComplete
        {
            get;
            set;
        }


        //delegates
        void RegisterShouldCloseDelegate(ShouldCloseDelegate handler);
        void RegisterReceivedMessageDelegate(ReceivedMessageDelegate handler);
        void RegisterLoadCompleteDelegate(LoadCompleteDelegate handler);
        void RegisterOnEvalJavaScriptCompleteDelegate(OnEvalJavaScriptCompleteDelegate handler);
    }
}
