/*
 * Roulette knob node that starts with its collisions disabled.
 */
using UnityEngine;

namespace TaldaRio
{
	public class RouletteKnob : Node
    {
		protected override void OnAwake()
		{
			base.OnAwake();
			SetCollisions(false);
		}
	}
}
