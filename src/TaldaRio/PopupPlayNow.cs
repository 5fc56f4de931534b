using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	// Lets the player pick the game mode to play now: a button per mode ("ButtonMode0" ...); with "CheckBoxRemember" checked
	// the mode is kept in "lobby.playnow.remember" so that the next play now skips this popup.
	public class PopupPlayNow : Popup
	{
		public const string REMEMBER_PREF = "lobby.playnow.remember";

		private CheckBox checkBoxRemember;

		protected override void OnAwake()
		{
			base.OnAwake();
			checkBoxRemember = GetChildCheckBox("CheckBoxRemember");
			GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
		}

		public void Init(PopupCreateGame.GameMode[] gameModes)
		{
			for (int i = 0; ; i++)
			{
				Button button = GetChildButton("ButtonMode" + i);
				if (button == null)
				{
					break;
				}
				button.gameObject.SetActive(i < gameModes.Length);
				if (i >= gameModes.Length)
				{
					continue;
				}
				PopupCreateGame.GameMode mode = gameModes[i];
				if (!string.IsNullOrEmpty(mode.LocaleKey))
				{
					button.SetLabel(Locales.Instance.Get(mode.LocaleKey));
				}
				button.OnTouched = _ => PlayNow(mode);
			}
		}

		private void PlayNow(PopupCreateGame.GameMode mode)
		{
			string serverKey = string.IsNullOrEmpty(mode.ServerKey) ? null : mode.ServerKey;
			if (checkBoxRemember != null && checkBoxRemember.IsChecked() && serverKey != null)
			{
				PlayerPrefs.SetString(REMEMBER_PREF, serverKey);
			}
			gameClient.RequestPlayNow(serverKey, null, mode.ForcePairs ? true : (bool?)null);
			Close();
		}
	}
}
