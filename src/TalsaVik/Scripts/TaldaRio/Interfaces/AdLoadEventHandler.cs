namespace TaldaRio.AdMob
{
	/// <summary>
	/// Ad load event handler. Used for ads whose loading state need to be tracked.
	/// </summary>
	public delegate void AdLoadEventHandler( bool success, string error );
}
