// Stand-in for the AppsFlyer SDK: calls are accepted and logged, nothing is sent; there is no install attribution.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
	static string appId, customerUserId, appsFlyerId;
	static bool isDebug;

	public static void init(string devKey)
	{
		Debug.Log("AppsFlyer: init (nothing sent)");
	}

	public static void setAppID(string id)
	{
		appId = id;
	}

	public static void setIsDebug(bool debug)
	{
		isDebug = debug;
	}

	public static void setCustomerUserID(string id)
	{
		customerUserId = id;
	}

	// The install's own id, made on first use as the SDK does.
	public static string getAppsFlyerId()
	{
		if (appsFlyerId == null)
		{
			appsFlyerId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new System.Random().Next(100000000, 999999999);
		}
		return appsFlyerId;
	}

	// No attribution here: the error callback of the named object is called.
	public static void loadConversionData(string objectName, string callbackMethod, string errorCallbackMethod)
	{
		var go = GameObject.Find(objectName);
		if (go != null)
		{
			go.SendMessage(errorCallbackMethod, "no conversion data", SendMessageOptions.DontRequireReceiver);
		}
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		if (isDebug)
		{
			Debug.Log(string.Format("AppsFlyer: event {0} of app {1} for user {2} (nothing sent)", eventName, appId, customerUserId));
		}
	}
}
