using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	// Asks the player to rate the game; remembers the game version it was shown for ("popupRateShowed").
	public class PopupRate : Popup
	{
		protected override void OnAwake()
		{
			base.OnAwake();
			GetChildButton("ButtonRate").Map(b => b.OnTouched = _ =>
			{
				Utils.OpenAppPage();
				Close();
			});
			GetChildButton("ButtonLater").Map(b => b.OnTouched = _ => Close());
			GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
		}

		protected override void OnStart()
		{
			base.OnStart();
			PlayerPrefs.SetInt("popupRateShowed", gameClient.GameVersion);
			PlayerPrefs.Save();
		}
	}
}
