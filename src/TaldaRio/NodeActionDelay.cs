namespace TaldaRio
{
	/// <summary>Does nothing for its duration (a pause in a NodeActionSequence).</summary>
	public class NodeActionDelay : NodeAction
	{
		public NodeActionDelay(float duration)
			: base(duration, null)
		{
		}

		protected override void PerformActionLogic()
		{
		}
	}
}
