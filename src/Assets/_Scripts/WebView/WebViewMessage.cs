/*
 * Base for webview messages that keeps the received raw message of type T for subclasses.
 */
namespace TaldaRio.WebViewSDK
{
	using System.Collections.Generic;

	public abstract class WebViewMessage<T> : IWebViewMessage
	{
		protected T rawMessage;

		public abstract Dictionary<string, string> GetData();
		public abstract string GetPath();
		public abstract string GetRawMessage();

		protected WebViewMessage(T message)
		{
			rawMessage = message;
		}
	}
}
