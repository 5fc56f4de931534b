/*
 * Native Firebase bridge contract: SDK init and event logging with JSON parameters.
 */
namespace TaldaRio.Firebase
{
	public interface NativeBridge
	{
		void InitSDK();
		void LogEvent( string eventName, string jsonParameters );
	}
}
