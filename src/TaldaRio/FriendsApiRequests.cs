/*
 * Request builders for the friends web API. Each method formats a path with the friend id or fills
 * query parameters, then hands the call and the caller's callbacks to the shared RESTClient
 * singleton, which is fetched again on every call. Nothing is parsed here; onSuccess and onError
 * get the strings that the client passes back.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio
{
	// The friends endpoints of the web API; answers are JSON ("values" lists, "totalAmount").
	public static class FriendsApiRequests
	{
		/// <summary>
		/// ToString of these values is sent as the type parameter, so renaming a member changes
		/// what the server receives; for example, Received sends "Received".
		/// </summary>
		public enum FriendRequestType { All, Sent, Received }
		public enum FriendListType { All, Favourites, Online }

		private static RESTClient client
		{
			get { return PersistentSingleton<RESTClient, ReuseGameObject>.Instance; }
		}

		/// <summary>
		/// Paging shared by the list calls; for example, start 20 and max 10 give start=20 and
		/// max=10. int.ToString follows the current culture, which Foreign.Init sets to invariant.
		/// </summary>
		private static Dictionary<string, string> Range(int start, int max)
		{
			return new Dictionary<string, string> { { "start", start.ToString() }, { "max", max.ToString() } };
		}

		public static void DeleteFriend(Action<string> onSuccess, Action<string> onError, long friendId)
		{
			client.Delete(string.Format("/friends/{0}", friendId), onSuccess, onError);
		}

		public static void PutFriendFavourite(Action<string> onSuccess, Action<string> onError, long friendId, bool favourite)
		{
			// The value is spelled "true"/"false" instead of using bool.ToString, which would give
			// "True"/"False".
			client.Put(string.Format("/friends/{0}/favourite", friendId), new Dictionary<string, string>(),
				new Dictionary<string, string> { { "favourite", favourite ? "true" : "false" } }, onSuccess, onError);
		}

		public static void PutFriendRequestAction(Action<string> onSuccess, Action<string> onError, long friendId, bool accept)
		{
			// Answering a request uses PUT on the same path that PostFriendRequest creates and
			// DeleteFriendRequest removes.
			client.Put(string.Format("/friends/requests/{0}", friendId), new Dictionary<string, string>(),
				new Dictionary<string, string> { { "accept", accept ? "true" : "false" } }, onSuccess, onError);
		}

		public static void PostFriendRequest(Action<string> onSuccess, Action<string> onError, long friendId)
		{
			client.Post(string.Format("/friends/requests/{0}", friendId), onSuccess, onError);
		}

		public static void DeleteFriendRequest(Action<string> onSuccess, Action<string> onError, long friendId)
		{
			client.Delete(string.Format("/friends/requests/{0}", friendId), onSuccess, onError);
		}

		public static void PostFriendBan(Action<string> onSuccess, Action<string> onError, long friendId)
		{
			client.Post(string.Format("/friends/bans/{0}", friendId), onSuccess, onError);
		}

		public static void DeleteFriendBan(Action<string> onSuccess, Action<string> onError, long friendId)
		{
			client.Delete(string.Format("/friends/bans/{0}", friendId), onSuccess, onError);
		}

		// status: -1 any, 0 pending only.
		public static void GetListOfRequests(Action<string> onSuccess, Action<string> onError, int start, int max, int status, FriendRequestType type)
		{
			// Range builds a new dictionary on each call, so the keys added here never reach other
			// requests.
			var parameters = Range(start, max);
			parameters.Add("status", status.ToString());
			parameters.Add("type", type.ToString());
			client.Get("/friends/requests", parameters, onSuccess, onError);
		}

		public static void GetListOfFriends(Action<string> onSuccess, Action<string> onError, int start, int max, FriendListType type)
		{
			var parameters = Range(start, max);
			parameters.Add("type", type.ToString());
			client.Get("/friends", parameters, onSuccess, onError);
		}

		public static void GetListOfFriendsBanned(Action<string> onSuccess, Action<string> onError, int start, int max)
		{
			client.Get("/friends/bans", Range(start, max), onSuccess, onError);
		}

		public static void GetFriendInfo(Action<string> onSuccess, Action<string> onError, long friendId)
		{
			client.Get(string.Format("/friends/{0}", friendId), onSuccess, onError);
		}
	}
}
