using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>Base of the game's animation managers: keeps the animation banks (AnimBundle) found under it.</summary>
	public abstract class AnimationManager<T> : MonoBehaviour, IAnimationManager, IAnimationBankFromBundle where T : AnimationManager<T>
	{
		protected readonly List<AnimBundle> Banks = new List<AnimBundle>();

		protected virtual void Awake()
		{
			InitBanks();
		}

		protected virtual void InitBanks()
		{
			Banks.Clear();
			foreach (var bank in GetComponentsInChildren<AnimBundle>(true))
			{
				bank.Owner = this;
				Banks.Add(bank);
			}
		}

		public void OnBundleDestroyed()
		{
			Banks.RemoveAll(b => b == null);
		}
	}
}
