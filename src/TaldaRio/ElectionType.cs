namespace TaldaRio
{
	/// <summary>How a notify picks among its target tags: all of them, one at random, or the next in turn.</summary>
	public enum ElectionType
	{
		All,
		Random,
		Sequence
	}
}
