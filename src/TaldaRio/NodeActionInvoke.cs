using System;

namespace TaldaRio
{
	/// <summary>Calls a delegate once, on the frame after it is run (a step of a NodeActionSequence).</summary>
	public class NodeActionInvoke : NodeAction
	{
		private readonly Action action;

		public NodeActionInvoke(Action action)
			: base(0f, null)
		{
			this.action = action;
		}

		protected override void PerformActionLogic()
		{
			action?.Invoke();
		}
	}
}
