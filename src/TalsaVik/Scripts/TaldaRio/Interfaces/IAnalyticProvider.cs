namespace TaldaRio.Analytics
{
	/// <summary>
	/// Analytic provider interface.
	/// </summary>
	public interface IAnalyticProvider
	{
		/// <summary>
		/// Inits the analytic provider.
		/// </summary>
		/// <returns>The this.</returns>
		/// <param name="handler">Handler.</param>
		IAnalyticProvider Init(TalsavikAnalytics handler);
	}
}
