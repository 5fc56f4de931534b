/*
 * Declares a native login bridge. Init reports success through a bool callback, and Login reports
 * its result through LoginCallback.
 */
using System;

namespace TaldaRio.AccountKit
{
	public interface LoginCallback
	{
		void onLogin( string authCode );
		void onLoginError( string error );
		void onLoginCancelled();
	}

	public enum LoginType
	{
		Phone,
		Email
	}

	public interface NativeBridge
	{
		void Init( Action<bool> callback );
		void Login( LoginType loginType, string initialValue, LoginCallback callback );
	}
}
