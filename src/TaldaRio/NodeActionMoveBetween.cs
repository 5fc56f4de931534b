using UnityEngine;

namespace TaldaRio
{
	/// <summary>Moves the node between the world positions of two transforms (Percent tells where it is: 0 at from, 1 at to).</summary>
	public class NodeActionMoveBetween : NodeAction
	{
		private readonly Transform from;
		private readonly Transform to;

		public NodeActionMoveBetween(float duration, Transform from, Transform to, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.from = from;
			this.to = to;
		}

		protected override void PerformActionLogic()
		{
			if (from == null || to == null)
			{
				return;
			}

			var a = from.position;
			var b = to.position;
			var z = GameObject.transform.position.z;
			GameObject.transform.position = new Vector3(Interpolator.Eval(a.x, b.x, Percent), Interpolator.Eval(a.y, b.y, Percent), z);
		}
	}
}
