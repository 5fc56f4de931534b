/*
 * Opens a payment page by posting form data into a webview, records the payment outcome the page
 * reports, and passes that outcome to the caller's handler. Init stores the handler, registers
 * OnClose, sets up the webview (the override subscribes to page messages), posts the request and
 * shows the popup. Only "payment" messages with a "command" are acted on: "webview.onLoad" updates
 * the stored result and "webview.close" reports it and closes.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TaldaRio
{
	public class PopupBoacompraWebview : PopupWebview
	{
		private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Store;

		private PaymentProcessedHandler paymentHandler;

		/// <summary>
		/// Starts as "canceled", so closing before any onLoad result reports a cancel.
		/// </summary>
		private string paymentResult = "canceled";

		public void Init(string url, string postData, PaymentProcessedHandler paymentHandler)
		{
			// A null handler becomes a no-op, so OnClose and the close command can call it without
			// a null check.
			this.paymentHandler = paymentHandler ?? (_ => {});
			ConfigurePopupSettings(true, true, true, OnClose);
			ConfigureWidgetWebview(null, false);
			try
			{
				widgetWebview.PostUrl(url, postData);
			}
			catch(System.Exception e)
			{
				// A failed post is only logged; the popup is still made visible below.
				PSLog.E(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "{0}", e.Message));
			}
			ChangeVisibility(true);
		}

		private void OnClose(Popup popup)
		{
			paymentHandler(paymentResult);
		}

		protected override void ConfigureWidgetWebview(Transform box, bool transparent)
		{
			base.ConfigureWidgetWebview(box, transparent);
			widgetWebview.ShowSpinnerWhenLoading = true;
			widgetWebview.OnMessageReceived += OnMessageReceived;
		}

		private void OnMessageReceived(string message, Dictionary<string, string> parameters)
		{
			PSLog.L(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "[BoaCompra] Received message: {0}", message));
			if (message != "payment")
			{
				PSLog.W(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "[BoaCompra] Ignoring message: {0}", message));
				return;
			}

			string command;
			if (!parameters.TryGetValue("command", out command))
			{
				PSLog.W(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "[BoaCompra] Ignoring message without a command argument"));
				return;
			}

			if (command == "webview.onLoad")
			{
				int resultPayment = 0;
				string value = string.Empty;

				if (parameters.TryGetValue("resultPayment", out value))
				{
					// Example: "1" gives completed, "2" gives canceled, "3" or any other number
					// gives failed; a missing key keeps the previous result.
					resultPayment = int.Parse(value);
					//@formatter:off
					switch (resultPayment)
					{
						case 1:	paymentResult = "completed";		break;
						case 2:	paymentResult = "canceled";			break;
						case 3:
						default:paymentResult = "failed";			break;
					}
					//@formatter:on
				}
				else
				{
					PSLog.W(LOG_CATEGORY)(PSLog.Format(LOG_CATEGORY, "[BoaCompra] Error getting resultPayment value"));
				}
			}
			else if (command == "webview.close")
			{
				paymentHandler(paymentResult);
				CleanUpAndClose();
			}
		}
	}
}
