// The host example: does Unity's part (runs the engine stand-in's frame loop on StartupScene) and reads typed commands.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		// Loading the game assembly lets the views find the game's components by name.
		System.Reflection.Assembly.Load("Assembly-CSharp");
		// GAME_HOST_URL points the game's web API at another server, through the game's own host override (admin menu).
		var hostUrl = Environment.GetEnvironmentVariable("GAME_HOST_URL");
		if (!string.IsNullOrEmpty(hostUrl))
			TaldaRio.Prefs.Set(TaldaRio.AdminGameMenu.GetPropKey("hosturl"), hostUrl);
		// GAME_STORE_PRICES "sku=0.99 GBP;..." lists prices on the billing stand-in's store (which takes no payment).
		foreach (var entry in (Environment.GetEnvironmentVariable("GAME_STORE_PRICES") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			var kv = entry.Split('=', ' ');
			UnityEngine.Purchasing.UnityPurchasing.SetTestPrice(kv[0], decimal.Parse(kv[1], CultureInfo.InvariantCulture), kv[2]);
		}
		// The device's AccountKit login (e-mail and phone sign-in).
		TaldaRio.AccountKitAuthentication.Bridge = new AccountKitLogin();
		PlayDevice();
		// GAME_FACEBOOK_USER "ID NAME", GAME_FACEBOOK_FRIENDS "ID=NAME;...", GAME_GOOGLE_ACCOUNT "ID NAME": the accounts on the device.
		Device.SignIn(Environment.GetEnvironmentVariable("GAME_FACEBOOK_USER"), Environment.GetEnvironmentVariable("GAME_FACEBOOK_FRIENDS"), Environment.GetEnvironmentVariable("GAME_GOOGLE_ACCOUNT"));
		var scene = args.Length > 0 ? args[0] : "StartupScene";
		Console.WriteLine("host: loading " + scene + "; commands: wait SECONDS, tree [PATH], click PATH|LABEL, type PATH TEXT, back, push [open] JSON, quit");
		EngineLoop.Start(scene);
		Run(0.1f);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				continue;
			try
			{
				switch (parts[0])
				{
					case "wait": Run(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
					case "tree": PrintTree(parts.Length > 1 ? parts[1] : null); break;
					case "click": Click(string.Join(" ", parts.Skip(1))); break;
					case "type": Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty); break;
					case "back": Input.SimulateKey(KeyCode.Escape); Run(0.1f); break;
					case "push": Push(line.Trim().Substring(4).Trim()); break;
					case "quit": EngineLoop.Quit(); return;
					default: Console.WriteLine("host: unknown command " + parts[0]); break;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("host: " + ex.Message);
			}
		}
		EngineLoop.Quit();
	}

	// Frames for that game time, paced at real time so that network answers arrive as they would on a device.
	public static void Run(float seconds)
	{
		for (var t = 0f; t < seconds; t += EngineLoop.FrameStep)
		{
			EngineLoop.Frame();
			Thread.Sleep((int)(EngineLoop.FrameStep * 1000));
		}
	}

	public static GameObject Find(string path)
	{
		var names = path.Trim('/').Split('/');
		foreach (var root in EngineLoop.RootObjects.Where(r => r && r.activeInHierarchy))
		{
			var found = root.name == names[0] ? (names.Length == 1 ? root.transform : root.transform.Find(string.Join("/", names.Skip(1)))) : null;
			if (found != null && found.gameObject.activeInHierarchy)
				return found.gameObject;
		}
		// Not from a root: the first active object whose path ends with PATH.
		foreach (var root in EngineLoop.RootObjects.Where(r => r && r.activeInHierarchy))
			foreach (var t in root.GetComponentsInChildren<Transform>())
				if (PathOf(t).EndsWith("/" + path.Trim('/')) || t.name == path)
					return t.gameObject;
		// A uGUI control by the text of its label (rich-text tags left out), e.g. an admin menu's category button.
		foreach (var root in EngineLoop.RootObjects.Where(r => r && r.activeInHierarchy))
			foreach (var c in root.GetComponentsInChildren<UnityEngine.UI.Selectable>())
				if (c.gameObject.activeInHierarchy && c.GetComponentInChildren<UnityEngine.UI.Text>() is UnityEngine.UI.Text label
					&& System.Text.RegularExpressions.Regex.Replace(label.text, "<[^>]+>", "") == path)
					return c.gameObject;
		// A widget (e.g. a menu tile) by the text of a tk2d label under it.
		foreach (var root in EngineLoop.RootObjects.Where(r => r && r.activeInHierarchy))
			foreach (var t in root.GetComponentsInChildren<Transform>())
				if (t.gameObject.activeInHierarchy && IsWidget(t) && t.GetComponentsInChildren<tk2dTextMesh>().Any(l => l.gameObject.activeInHierarchy && l.text == path))
					return t.gameObject;
		throw new Exception("no active object at " + path);
	}

	static bool IsWidget(Transform t)
	{
		foreach (var c in t.GetComponents<Component>())
			for (var b = c.GetType(); b != null; b = b.BaseType)
				if (b.FullName == "TaldaRio.Widget" || b.FullName == "TaldaRio.Button")
					return true;
		return false;
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	public static void PrintTree(string path)
	{
		var roots = path == null ? EngineLoop.RootObjects.Where(r => r && r.activeInHierarchy).ToList() : new[] { Find(path) }.ToList();
		foreach (var root in roots)
			Print(root.transform, 0);
	}

	static void Print(Transform t, int depth)
	{
		if (!t.gameObject.activeInHierarchy)
			return;
		var line = new string(' ', depth * 2) + t.name;
		foreach (var c in t.GetComponents<Component>())
		{
			var type = c.GetType();
			if (c is AudioSource audio)
				line += " (audio " + (audio.clip ? audio.clip.name : "-") + (audio.isPlaying ? " playing" : " stopped") + " vol " + audio.volume.ToString("0.##", CultureInfo.InvariantCulture) + ")";
			if (c is UnityEngine.UI.Toggle toggle)
				line += toggle.isOn ? " [on]" : " [off]";
			if (c is UnityEngine.UI.Dropdown dropdown && dropdown.options.Count > 0)
				line += " [" + dropdown.options[dropdown.value].text + "]";
			if (c is UnityEngine.UI.InputField input)
				line += " [" + input.text + "]";
			if (type.Name == "tk2dTextMesh" || type.FullName == "UnityEngine.UI.Text")
				line += " \"" + (type.GetProperty("text")?.GetValue(c) ?? type.GetField("text")?.GetValue(c)) + "\"";
			for (var b = type; b != null; b = b.BaseType)
				if (b.FullName == "TaldaRio.Widget" || b.FullName == "TaldaRio.Button")
				{
					line += " [" + type.Name + "]";
					break;
				}
		}
		Console.WriteLine(line);
		foreach (Transform child in t)
			Print(child, depth + 1);
	}

	// The device's Android plug-in, as a device answers it: play services present, a device token from GCM for the sender id, an
	// advertising id. Off Android the plug-in controller's class name is null, hence the leading ".".
	public static void PlayDevice()
	{
		AndroidJavaObject.Answers[".CheckPlayServices"] = a => true;
		AndroidJavaObject.Answers["unity.talsavik.com.psplugin.gcm.PSGcmWrapper.Register"] = a => "token-" + a[0];
		AndroidJavaObject.Answers["com.google.android.gms.ads.identifier.AdvertisingIdClient.getAdvertisingIdInfo.getId"] = a => "idfa-1";
	}

	// "push [open] JSON": a push message handed to the game as the device's native plug-in does: received while the game runs
	// (OnPushMessage), or, with "open", opened by the player from the notification (OnPushMessageProcessed).
	public static void Push(string arg)
	{
		if (arg.StartsWith("open "))
			PriroVio.PSPluginController.Instance.OnPushMessageProcessed(arg.Substring(5).Trim());
		else
			PriroVio.PSPluginController.Instance.OnPushMessage(arg);
		Run(0.2f);
	}

	// A touch (down, then up) at the centre of the object's bounds, through Input, so the scene's own routing takes it.
	public static void Click(string path)
	{
		var go = Find(path);
		// A uGUI control (the admin menus) takes the click through the UI event system.
		if (go.GetComponent<UnityEngine.UI.Selectable>() is UnityEngine.UI.Selectable selectable && go.GetComponent<Renderer>() == null)
		{
			selectable.OnPointerClick();
			Run(0.2f);
			return;
		}
		var renderer = go.GetComponent<Renderer>();
		var centre = renderer != null ? renderer.bounds.center : go.transform.position;
		Vector2 screen = Camera.main.WorldToScreenPoint(centre);
		Input.SimulateTouch(screen, TouchPhase.Began);
		Input.SimulateTouch(screen, TouchPhase.Ended);
		Run(0.2f);
	}

	// Text into the input field at PATH, as the device keyboard would: the field opens the keyboard, the text is typed and done.
	// On a dropdown, the option with that text is picked.
	public static void Type(string path, string text)
	{
		if (Find(path).GetComponent<UnityEngine.UI.Dropdown>() is UnityEngine.UI.Dropdown dropdown)
		{
			dropdown.value = dropdown.options.FindIndex(o => o.text == text);
			Run(0.2f);
			return;
		}
		if (Find(path).GetComponent<UnityEngine.UI.InputField>() is UnityEngine.UI.InputField field)
		{
			field.text = text;
			field.onEndEdit.Invoke(text);
			Run(0.2f);
			return;
		}
		Click(path);
		TouchScreenKeyboard.SimulateInput(text);
		Run(0.2f);
	}
}
