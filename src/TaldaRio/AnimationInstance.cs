using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>A playing animation object: its Player stops it, FindNotifies finds the notifies under it by tag.</summary>
	public class AnimationInstance : MonoBehaviour
	{
		public class AnimationPlayer
		{
			private readonly AnimationInstance instance;

			public AnimationPlayer(AnimationInstance instance)
			{
				this.instance = instance;
			}

			public void StopAnimation(bool resetNotifies)
			{
				foreach (var anim in instance.GetComponentsInChildren<Animation>())
				{
					anim.Stop();
				}

				if (resetNotifies)
				{
					foreach (var notify in instance.GetComponentsInChildren<AnimNotify>())
					{
						notify.ResetNotify();
					}
				}
			}
		}

		private AnimationPlayer player;

		public AnimationPlayer Player
		{
			get { return player ?? (player = new AnimationPlayer(this)); }
		}

		/// <summary>The notifies of type T under this instance with the given tag, or null when there is none.</summary>
		public IEnumerable<T> FindNotifies<T>(string tag) where T : AnimNotify
		{
			var found = new List<T>();
			foreach (var notify in GetComponentsInChildren<T>())
			{
				if (notify.NotifyTag == tag)
				{
					found.Add(notify);
				}
			}

			return found.Count > 0 ? found : null;
		}
	}
}
