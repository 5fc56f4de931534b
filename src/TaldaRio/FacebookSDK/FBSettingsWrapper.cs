namespace TaldaRio.FacebookSDK
{
	// The SDK settings the game passes to FB.Init, read from the Facebook settings through FBUnitySettingsWrapper.
	public static class FBSettingsWrapper
	{
		static readonly IFacebookSettings settings = new FBUnitySettingsWrapper();

		public static bool Cookie { get { return settings.Cookie; } }
		public static bool Logging { get { return settings.Logging; } }
		public static bool Status { get { return settings.Status; } }
		public static bool Xfbml { get { return settings.Xfbml; } }
		public static bool FrictionlessRequests { get { return settings.FrictionlessRequests; } }
	}
}
