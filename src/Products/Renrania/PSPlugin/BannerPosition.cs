namespace TaldaRio.AdMob
{
	/// <summary>
	/// Banner position. Determines where the banner ad will be placed.
	/// </summary>
    public enum BannerPosition
    {
        TOP,
        BOTTOM
    }
}
