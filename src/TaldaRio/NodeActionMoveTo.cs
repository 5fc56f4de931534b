using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Moves the node to a position: its local position, or its world position when absolute is set.
	/// A Vector2 target keeps the node's z.
	/// </summary>
	public class NodeActionMoveTo : NodeAction
	{
		private readonly Vector3 target;
		private readonly bool keepZ;
		private readonly bool absolute;
		private Vector3 start;

		public NodeActionMoveTo(float duration, Vector3 target, bool absolute = false, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.target = target;
			this.absolute = absolute;
		}

		public NodeActionMoveTo(float duration, Vector2 target, bool absolute = false, Interpolator interpolator = null)
			: this(duration, (Vector3)target, absolute, interpolator)
		{
			keepZ = true;
		}

		protected override void FetchNodeProperties()
		{
			start = absolute ? GameObject.transform.position : GameObject.transform.localPosition;
		}

		protected override void PerformActionLogic()
		{
			var pos = new Vector3(
				Interpolator.Eval(start.x, target.x, Percent),
				Interpolator.Eval(start.y, target.y, Percent),
				keepZ ? start.z : Interpolator.Eval(start.z, target.z, Percent));

			if (absolute)
			{
				GameObject.transform.position = pos;
			}
			else
			{
				GameObject.transform.localPosition = pos;
			}
		}
	}
}
