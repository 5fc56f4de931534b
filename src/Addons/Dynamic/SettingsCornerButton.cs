/*
 * Opens the configuration popup and initializes it when the corner button is touched.
 */
using UnityEngine;

namespace TaldaRio
{
	public class SettingsCornerButton : CornerMenuButton
    {
		protected override void NotifyTouched()
		{
			base.NotifyTouched();
			this.OpenPopup<PopupConfiguration>((p) => {
				p.Init();
			}, null);
		}
	}
}
