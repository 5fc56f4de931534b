using System;

namespace TaldaRio
{
	// How a forced disconnection ends: back to the login scene, tokens forgotten, SmartFox only.
	[Flags]
	public enum DisconnectionFlag
	{
		None = 0,
		GoToLogin = 1 << 0,
		ClearToken = 1 << 1,
		SfsOnly = 1 << 2,
		Logout = GoToLogin | ClearToken,
	}
}
