// Stand-in for the VidCoin SDK (rewarded videos): the user data is kept; no placement ever has a video.
using System;
using System.Collections.Generic;
using UnityEngine;

public class VidCoin : MonoBehaviour
{
	public static readonly List<Action> OnCampaignsUpdate = new List<Action>();
	public static readonly List<Action> OnViewWillAppear = new List<Action>();
	public static readonly List<Action<Dictionary<string, object>>> OnViewDidDisappear = new List<Action<Dictionary<string, object>>>();
	public static readonly List<Action<Dictionary<string, object>>> OnDidValidateView = new List<Action<Dictionary<string, object>>>();

	static string gameId;
	static bool logging;
	static Dictionary<string, string> userDictionary = new Dictionary<string, string>();

	public static void StartWithGameId(string id)
	{
		gameId = id;
		Log("started for game " + id);
	}

	public static void SetLoggingEnabled(bool enabled)
	{
		logging = enabled;
	}

	public static void UpdateUserDictionary(Dictionary<string, string> dict)
	{
		userDictionary = new Dictionary<string, string>(dict);
	}

	public static bool VideoIsAvailableForPlacement(string placementCode)
	{
		return false;
	}

	public static void PlayAdForPlacementCode(string placementCode, bool enableSound)
	{
		Log(string.Format("no video for placement {0} of game {1}", placementCode, gameId));
	}

	static void Log(string message)
	{
		if (logging)
		{
			Debug.Log("VidCoin: " + message);
		}
	}
}
