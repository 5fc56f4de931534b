using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Something that happens in sync with an animation (a sound, a particle burst ...), named NotifyName and
	/// found by other notifies through its NotifyTag within its AnimationInstance.
	/// </summary>
	public abstract class AnimNotify : MonoBehaviour
	{
		public string NotifyName;
		public string NotifyTag;
		public bool TriggerOnce;

		public AnimationInstance AnimInstance { get; private set; }

		protected bool hasTriggered;

		private void Awake()
		{
			AnimInstance = GetComponentInParent<AnimationInstance>();
			OnAwake();
		}

		private void OnDestroy()
		{
			OnDie();
		}

		protected virtual void OnAwake()
		{
		}

		protected virtual void OnDie()
		{
		}

		protected virtual bool CanTrigger(string triggerName)
		{
			return isActiveAndEnabled
				&& (string.IsNullOrEmpty(NotifyName) || NotifyName == triggerName)
				&& !(TriggerOnce && hasTriggered);
		}

		public bool CanTriggerNotify(string triggerName)
		{
			return CanTrigger(triggerName);
		}

		public void TiggerNotify()
		{
			hasTriggered = true;
			OnTiggerNotify();
		}

		protected abstract void OnTiggerNotify();

		public virtual void ResetNotify()
		{
			hasTriggered = false;
		}

		protected void Log(string message)
		{
			Debug.Log(string.Format("[{0} {1}] {2}", GetType().Name, name, message));
		}
	}
}
