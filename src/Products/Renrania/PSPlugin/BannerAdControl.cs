namespace TaldaRio.AdMob
{
	/// <summary>
	/// Banner ad control.
	/// </summary>
    public interface BannerAdControl : AdControl
    {
		/// <summary>
		/// Hide the ad.
		/// </summary>
        void Hide();
    }
}
