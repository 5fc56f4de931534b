// Log categories of the bingo game (PSLog).
public enum BingoLogCategories
{
	Timer
}
