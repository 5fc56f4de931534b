// The catalogue of the maker's video games, by the ids the server gives them.
public class GameStore
{
	public enum GameID
	{
		Pool = 3,
		Billiards = 4
	}
}
