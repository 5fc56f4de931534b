namespace TaldaRio
{
	/// <summary>Moves the node along a BSpline from its start to its end.</summary>
	public class NodeActionFollowSpline : NodeAction
	{
		private readonly BSpline spline;

		public NodeActionFollowSpline(float duration, BSpline spline, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.spline = spline;
		}

		protected override void PerformActionLogic()
		{
			if (spline != null)
			{
				GameObject.transform.position = spline.transform.TransformPoint(spline.GetPoint(Interpolator.Eval(0f, 1f, Percent)));
			}
		}
	}
}
