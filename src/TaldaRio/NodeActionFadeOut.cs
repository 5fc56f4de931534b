namespace TaldaRio
{
	/// <summary>Fades the whole node (its sprites, text meshes and sprite renderers) from opaque to transparent.</summary>
	public class NodeActionFadeOut : NodeAction
	{
		public NodeActionFadeOut(float duration, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
		}

		protected override void PerformActionLogic()
		{
			SetAlpha(GameObject, Interpolator.Eval(1f, 0f, Percent));
		}
	}
}
