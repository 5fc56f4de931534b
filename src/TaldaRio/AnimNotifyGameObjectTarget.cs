using System;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>A notify acting on a target object: Target (or this object) resolved to the component of GetTargetType().</summary>
	public abstract class AnimNotifyGameObjectTarget : AnimNotify
	{
		public UnityEngine.Object Target;

		protected virtual Type GetTargetType()
		{
			return typeof(GameObject);
		}

		protected abstract void TriggerOnTarget();

		protected override void OnTiggerNotify()
		{
			var type = GetTargetType();
			var component = Target as Component;
			var go = component != null ? component.gameObject : (Target as GameObject ?? gameObject);
			Target = type == typeof(GameObject) ? (UnityEngine.Object)go : go.GetComponent(type);

			if (Target != null)
			{
				TriggerOnTarget();
			}
			else
			{
				Log(string.Format("No {0} target found on {1}", type.Name, go.name));
			}
		}
	}
}
