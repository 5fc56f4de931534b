// Stand-in for the Fyber SDK (FyberPlugin): the SDK can be started; it holds no offers.
using UnityEngine;

namespace FyberPlugin
{
	public class Fyber
	{
		public string AppId { get; private set; }
		public string UserId { get; private set; }
		public string SecurityToken { get; private set; }
		public static bool Started { get; private set; }

		public static Fyber With(string appId)
		{
			return new Fyber { AppId = appId };
		}

		public Fyber WithUserId(string userId)
		{
			UserId = userId;
			return this;
		}

		public Fyber WithSecurityToken(string token)
		{
			SecurityToken = token;
			return this;
		}

		public void Start()
		{
			Started = true;
			Debug.Log(string.Format("Fyber: started for app {0}, user {1} (no offers here)", AppId, UserId));
		}
	}
}
