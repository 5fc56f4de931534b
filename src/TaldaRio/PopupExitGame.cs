namespace TaldaRio
{
	// Asks before leaving the game room; leaving while playing loses the game.
	public class PopupExitGame : Popup
	{
		public void Init(bool gameStopped)
		{
			GetChildLabel("LabelMessage").text = Locales.Instance.Get(gameStopped ? "PopupExitGame.Message" : "PopupExitGame.MessagePlaying");
			GetChildButton("ButtonClose").OnTouched = b => Close();
			GetChildButton("ButtonCancel").OnTouched = b => Close();
			GetChildButton("ButtonAccept").OnTouched = b =>
			{
				gameClient.RequestExitRoom(gameStopped);
				Close();
			};
		}
	}
}
