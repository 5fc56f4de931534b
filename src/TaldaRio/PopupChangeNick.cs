/*
 * Fills the text field with the current nick and sends a trimmed new one through the game client;
 * the server reply, subscribed in RegisterServerCommands, either closes the popup or shows its
 * error. Errors go to LabelError when the prefab has one, otherwise to a separate error popup.
 */
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio
{
	// Asks for a new nickname and sends "lobby.changeNickname"; the answer {success | error} (the new nick comes with the user variables) closes it or shows the error.
	// uses: the changes left on the player's item, -1 when changing is free for everyone.
	public class PopupChangeNick : Popup
	{
		private TextField textFieldNick;
		private tk2dTextMesh labelUses;
		private tk2dTextMesh labelError;

		protected override void OnAwake()
		{
			base.OnAwake();
			textFieldNick = GetChildWidget<TextField>("TextFieldNick");
			labelUses = GetChildLabel("LabelUses");
			labelError = GetChildLabel("LabelError");
			// The error label stays hidden until the first error, so an empty label never shows on
			// opening.
			if (labelError != null)
			{
				labelError.gameObject.SetActive(false);
			}
			GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
			GetChildButton("ButtonAccept").Map(b => b.OnTouched = _ => SendNick());
			// Finishing input in the field sends the nick exactly as the Accept button does.
			textFieldNick.OnDoneDelegate = _ => SendNick();
		}

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();
			SubscribeToServerExtension("lobby.changeNickname", OnReceivedChangeNickname);
		}

		public void Init(int uses)
		{
			if (labelUses != null)
			{
				// Negative uses hide the label, e.g. -1 hides it while 3 shows it; the text is set
				// in both cases.
				labelUses.gameObject.SetActive(uses >= 0);
				labelUses.text = Locales.Instance.GetDefault("PopupChangeNick.Uses", "{0}", uses);
			}
			textFieldNick.SetText(gameClient.Player.UserVariables.NickName);
		}

		private void SendNick()
		{
			string nick = textFieldNick.GetText().Trim();
			// An empty, whitespace-only or unchanged nick is rejected locally and never reaches
			// the server.
			if (nick.Length == 0 || nick == gameClient.Player.UserVariables.NickName)
			{
				ShowError(Locales.Instance.GetDefault("PopupChangeNick.Invalid", "Invalid nickname"));
				return;
			}
			gameClient.RequestChangeNickName(nick);
		}

		private void OnReceivedChangeNickname(ISFSObject obj)
		{
			if (obj.GetBool("success"))
			{
				Close();
			}
			else
			{
				// The server's own error text is preferred; the local default is used only when
				// the reply has no "error" key.
				ShowError(obj.ContainsKey("error") ? obj.GetUtfString("error") : Locales.Instance.GetDefault("PopupChangeNick.Invalid", "Invalid nickname"));
			}
		}

		private void ShowError(string text)
		{
			if (labelError != null)
			{
				labelError.gameObject.SetActive(true);
				labelError.text = text;
			}
			else
			{
				ShowErrorMessage(text, PopupError.FeedbackType.Error, false);
			}
		}
	}
}
