namespace TaldaRio.AdMob
{
	/// <summary>
	/// Streamed ad control.
	/// </summary>
	public interface StreamedAdControl : AdControl
	{
		bool IsLoaded();
	}
}
