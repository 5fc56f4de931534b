using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	// The power-ups shop: a PowerUpWidget card per item at "PowerUpPos0" ..., experience power-ups first, then coin ones,
	// cheapest first. OnPowerUpTouched tells every card which one was touched (its GameObject instance id).
	public class PopupPowerUps : Popup
	{
		public delegate void OnPowerUpTouchedDelegate(int id);

		public GameObject PowerUpWidget;
		public OnPowerUpTouchedDelegate OnPowerUpTouched;

		private readonly List<GameObject> cards = new List<GameObject>();

		protected override void OnAwake()
		{
			base.OnAwake();
			OnPowerUpTouched = _ => { };
			GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
		}

		public void Init(List<Pair<string, Item>> items)
		{
			foreach (GameObject card in cards)
			{
				Utils.Destroy(card);
			}
			cards.Clear();

			var sorted = items.OrderBy(p => p.First == "exp" ? 0 : 1)
				.ThenBy(p => p.Second.CoinsPrice).ThenBy(p => p.Second.CreditsPrice).ToList();
			for (int i = 0; i < sorted.Count; i++)
			{
				Transform pos = GetChildTransform("PowerUpPos" + i);
				if (pos == null)
				{
					break;
				}
				GameObject card = InstantiateObject(PowerUpWidget, pos);
				card.name = "PowerUpWidget" + i;
				card.GetComponent<PowerUpWidget>().Init(sorted[i], i);
				cards.Add(card);
			}
			UpdateSortingOrder();
		}
	}
}
