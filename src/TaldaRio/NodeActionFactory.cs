namespace TaldaRio
{
	public static class NodeActionFactory
	{
		/// <summary>Show: scales the node up to 1. Hide: scales it down to 0, then deactivates it.</summary>
		public static NodeAction CreateShowHideNodeAnim(Node node, bool show, float duration, Interpolator interpolator)
		{
			var scale = new NodeActionScaleTo(duration, show ? 1f : 0f) { Interpolator = interpolator };

			if (show)
			{
				return scale;
			}

			return new NodeActionSequence(scale, new NodeActionInvoke(() => node.gameObject.SetActive(false)));
		}
	}
}
