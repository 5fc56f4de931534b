namespace TaldaRio
{
	/// <summary>Fades the whole node (its sprites, text meshes and sprite renderers) from transparent to opaque.</summary>
	public class NodeActionFadeIn : NodeAction
	{
		public NodeActionFadeIn(float duration, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
		}

		protected override void PerformActionLogic()
		{
			SetAlpha(GameObject, Interpolator.Eval(0f, 1f, Percent));
		}
	}
}
