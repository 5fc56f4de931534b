// Values shared with the server. CustomizedMessageType: the "t" of a "lobby.window" message that PopupSystem shows
// with a buy button (no coins / no cash) or as a coin club error.
public static class Constants
{
	public enum CustomizedMessageType
	{
		NoCoins,
		NoCash,
		CoinClubError,
		CoinClubFullError
	}
}
