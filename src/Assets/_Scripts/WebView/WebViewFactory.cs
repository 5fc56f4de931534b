/*
 * Creates webview instances, always of type UniWebViewWrapper, passing the argument table to its
 * constructor.
 */
namespace TaldaRio.WebViewSDK
{
	using System;
	using System.Collections;

	public static class WebViewFactory
	{
		private static Type GetWebViewClass()
		{
			return typeof(UniWebViewWrapper);
		}

		public static IWebView CreateWebView(Hashtable args)
		{
			Type webViewClass = GetWebViewClass();
			return (IWebView) Activator.CreateInstance(webViewClass, new object[] { args });
		}
	}
}
