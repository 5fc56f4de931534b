using System;

namespace TaldaRio.AdMob
{
    public interface AdControl
    {
		event Action OnOpen;
		event Action OnClose;
		/// <summary>
		/// Show the ad.
		/// </summary>
        void Show();

		/// <summary>
		/// Destroy the ad. Once called, the instance is no longer usable.
		/// </summary>
		void Destroy();

		bool IsShowing();
    }
}
