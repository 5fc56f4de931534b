namespace TaldaRio
{
	/// <summary>Changes the alpha of the whole node from its current alpha to the given one.</summary>
	public class NodeActionAlphaTo : NodeAction
	{
		private readonly float alpha;
		private float startAlpha;

		public NodeActionAlphaTo(float duration, float alpha, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.alpha = alpha;
		}

		protected override void FetchNodeProperties()
		{
			startAlpha = GetAlpha(GameObject);
		}

		protected override void PerformActionLogic()
		{
			SetAlpha(GameObject, Interpolator.Eval(startAlpha, alpha, Percent));
		}
	}
}
