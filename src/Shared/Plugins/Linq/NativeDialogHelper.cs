/*
 * Routes native UI requests to Utils, which composes an email or opens the app's store page for
 * rating.
 */
using System;
using UnityEngine;

namespace TaldaRio.Helpers.CrossPlatform
{
	public static class NativeDialogHelper
	{
		public static void SendEmail(string to, string subject, string body)
		{
			// The recipient, subject and body go to Utils.OpenMail unchanged.
			Utils.OpenMail(to, subject, body);
		}

		public static void ShowDialog(string contentKey, string titleKey, System.Action callback)
		{	
		}

		public static void ShowDialog(string content, string title, System.Action<bool> callback, string okText = "", string cancelText = "")
		{	
		}

		public static void ShowRateUI()
		{
			Utils.OpenAppPage();
		}

		public static void ShowShareUI()
		{
		}
	}
}
