namespace TaldaRio
{
	public enum ItemScope
	{
		Global,	// can transfer
		Lobby,	// will never transfer
		Game,	// may transfer, depends on game.
	};
}
