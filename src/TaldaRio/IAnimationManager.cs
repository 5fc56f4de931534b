namespace TaldaRio
{
	/// <summary>The game's animation manager (GameClient.GetAnimManager).</summary>
	public interface IAnimationManager
	{
	}
}
