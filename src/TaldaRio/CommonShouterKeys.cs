namespace TaldaRio
{
	// Keys of the sounds every game shares (bank "common"); BingoShouterKeys holds the bingo ones.
	public enum CommonShouterKeys
	{
		ButtonClick, BackgroundMusic, BackgroundMusicEntry, BackgroundMusicGame, MusicLobby, MusicLogin, MusicGame,
		Welcome, WelcomeGame, QuizSuccess, QuizFailure
	};
}
