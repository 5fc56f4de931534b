/*
 * Fyber contracts: native error and ad-finished callbacks, plus a show-only ad control.
 */
namespace TaldaRio.Fyber
{
	public interface FyberEventHandler
	{
		void OnNativeError( string error );
		void OnAdFinished( bool success );
	}

	public interface AdControl
	{
		void Show();
	}
}
