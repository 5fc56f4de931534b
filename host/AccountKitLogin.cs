// Stand-in for AccountKit's native login (the SDK's own screens, a sign-in service), played by the host as the device:
// the user confirms the e-mail address or phone number given, and the auth code carries it to the server stand-in.
using System;
using System.Text;
using TaldaRio.AccountKit;

public class AccountKitLogin : NativeBridge
{
	public void Init(Action<bool> callback)
	{
		callback(true);
	}

	public void Login(LoginType loginType, string initialValue, LoginCallback callback)
	{
		if (string.IsNullOrEmpty(initialValue))
			callback.onLoginCancelled();
		// The e-mail screen confirms an address by the mail it sends; a phone number gets none.
		else if (loginType == LoginType.Email && !initialValue.Contains('@'))
			callback.onLoginError("Not an e-mail address: " + initialValue);
		else
			callback.onLogin(Convert.ToHexString(Encoding.UTF8.GetBytes(loginType + ":" + initialValue)));
	}
}
