// The host's part of the device: the accounts signed in on it (host settings), which its sign-in services give the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public static class Device
{
	const string GooglePlusLogin = "unity.talsavik.com.psplugin.login.GooglePlusLogin.GetInstance";

	// The Google account stays connected to the game on the device (a file in its data) until the game disconnects it.
	static string GoogleConnected { get { return System.IO.Path.Combine(Application.persistentDataPath, "GoogleSignIn"); } }

	// facebookUser "ID NAME", facebookFriends "ID=NAME;...", googleAccount "ID NAME" (null or empty: none on the device).
	// Facebook's stand-in signs in its user; the Google+ plug-in's native side (Connect, IsConnected, Disconnect) is played
	// here, answering Connect through PSPluginController.InvokeCallback with the call's callback id, as the plug-in does.
	public static void SignIn(string facebookUser, string facebookFriends, string googleAccount)
	{
		var fb = (facebookUser ?? string.Empty).Trim().Split(' ', 2);
		var friends = (facebookFriends ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split('=', 2))
			.ToDictionary(f => f[0].Trim(), f => f.Length > 1 ? f[1].Trim() : string.Empty);
		Facebook.Unity.FB.SetDeviceUser(fb[0], fb.Length > 1 ? fb[1] : fb[0], friends);
		var google = (googleAccount ?? string.Empty).Trim().Split(' ', 2);
		AndroidJavaObject.Answers[GooglePlusLogin + ".IsConnected"] = a => System.IO.File.Exists(GoogleConnected);
		AndroidJavaObject.Answers[GooglePlusLogin + ".Disconnect"] = a =>
		{
			System.IO.File.Delete(GoogleConnected);
			return null;
		};
		AndroidJavaObject.Answers[GooglePlusLogin + ".Connect"] = a =>
		{
			// A silent connect only finds an account that was connected before; without an account on the device it fails.
			var connected = google[0] != string.Empty && (!(bool)a[0] || System.IO.File.Exists(GoogleConnected));
			var answer = new Dictionary<string, object> { { "callback_id", a[1] }, { "success", connected } };
			if (connected)
			{
				System.IO.File.WriteAllText(GoogleConnected, google[0]);
				var name = google.Length > 1 ? google[1] : google[0];
				var idToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { sub = google[0], name })));
				answer["scope"] = "openid profile email";
				answer["accountId"] = google[0];
				answer["accountName"] = name;
				answer["idToken"] = idToken.TrimEnd('=').Replace('+', '-').Replace('/', '_') + "." + Guid.NewGuid().ToString("N");
				answer["token"] = Guid.NewGuid().ToString("N");
			}
			PriroVio.PSPluginController.Instance.InvokeCallback(JsonConvert.SerializeObject(answer));
			return null;
		};
	}
}
