/*
 * Wraps a store item object, reading id, text, costs, discounts, scope and equipment data from the
 * raw object on each access; the benefit list is cached after its first read. Costs appear twice:
 * the nullable Cost properties are null for a currency the item is not sold in, while the Price
 * properties turn that into 0. Purchase helpers combine these costs with the current player's
 * coins and credits to decide affordability and which currency to show. A comparer orders
 * power-ups by coin cost, then credit cost. Equality and hash code use Id alone.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TaldaRio.Extensions;

using Sfs2X.Entities.Data;

namespace TaldaRio {
	public class Item : SFSObjectWrapper<Item> {
		/// <summary>
		/// Optional list of currencies to choose from; when non-empty, GetBestCurrency replaces the
		/// caller's preference with one entry picked by the player's test index.
		/// </summary>
		public List<CurrencyType> Currencies;

		private List<Benefit> benefitCache = null;

		public Item (object obj) : base (obj) 
		{
			EquipmentType = string.Empty;
			Currencies = new List<CurrencyType>();
		}

		public Item (object obj, string equipmentType) : base (obj)
		{
			EquipmentType = equipmentType;
			Currencies = new List<CurrencyType>();
		}

		/// <summary>
		/// ToInt and ScopeFromInt are inverses for Global 0, Lobby 1 and Game 2; any other input
		/// gives -1 or null.
		/// </summary>
		public static int ToInt (ItemScope scope)
		{
			switch (scope)
			{
				case ItemScope.Global:
					return 0;
				case ItemScope.Lobby:
					return 1;
				case ItemScope.Game:
					return 2;
				default:
					return -1;
			}
		}

		public static ItemScope? ScopeFromInt(int scope)
		{
			switch (scope)
			{
				case 0:
					return ItemScope.Global;
				case 1:
					return ItemScope.Lobby;
				case 2:
					return ItemScope.Game;
				default:
					return null;
			}
		}

		public string EquipmentType { get; private set; }
		public int Id { get { return rawObj.GetInt ("id", -1); } }
		public string Title { get { return rawObj.GetString ("title", string.Empty); } }
		public string Description { get { return rawObj.GetString("description", string.Empty); } }
		public long? MaxGames { get { return rawObj.GetLong ("maxGames"); } } 
		public long? Duration { get { return rawObj.GetLong ("duration"); } } 
		public int? CostCoins { get { return rawObj.GetInt ("costCoins"); } } 
		public int? CostCredits { get { return rawObj.GetInt ("costCredits"); } }

		public int CoinsPrice { get { return rawObj.GetInt ("costCoins", 0); } }
		public int CreditsPrice { get { return rawObj.GetInt ("costCredits", 0); } }
		public int DiscountCoins { get { return rawObj.GetInt ("discountCoins", 0); } }
		public int DiscountCredits { get { return rawObj.GetInt ("discountCredits", 0); } }

		public string StoreGraphic { get { return rawObj.GetString("storeGraphic"); } } 
		public ItemScope? Scope { get { return rawObj.GetInt("scope").Then(ScopeFromInt); } }
		public bool IsEquipable { get { return rawObj.GetBool("equipable", false); } }

		public List<Benefit> Benefits 
		{ 
			get 
			{ 
				if (benefitCache != null)
				{
					return benefitCache;
				}

				// Built once; an item without a benefits key gets an empty list rather than null.
				benefitCache = rawObj.ContainsKey("benefits")
					? SFSObjectWrapper<Benefit>.CreateFromArray(rawObj.GetSFSArray("benefits"))
					: new List<Benefit>();

				return benefitCache;
			} 
		}

		public string[] EquipmentTypes { get { 
				return rawObj == null || !rawObj.ContainsKey ("equipmentTypes") 
				? new string[0] 
				: rawObj.GetUtfStringArray ("equipmentTypes"); } }

		public override bool Equals (object obj)
		{
			if (ReferenceEquals (null, obj)) {
				return false;
			}

			if (ReferenceEquals (this, obj)) {
				return true;
			}

			return GetType () == obj.GetType () && Id == ((Item)obj).Id;
		}

		public override int GetHashCode ()
		{
			return Id;
		}

		public CurrencyType GetLowestCurrency()
		{
			// Coins is returned only when both costs exist and coins do not exceed credits. For
			// example, 50 coins with 10 credits gives Credits, and so does an item priced in coins
			// alone.
			return (CostCoins != null && CostCredits != null && CostCoins <= CostCredits) 
				? CurrencyType.Coins 
				: CurrencyType.Credits;
		}

		public long? GetCost (CurrencyType currency)
		{
			var cost = currency == CurrencyType.Coins ? CostCoins : CostCredits;
			return cost != null ? cost.Value : (long?)null;
		}


        public Pair<CurrencyType, long> GetBestCurrency(CurrencyType preferedCurrecncy)
        {
			// Without a client or player, the preferred currency is returned unchanged, with a
			// cost of 0 if the item has no price in it.
			if (GameClient.Instance == null || GameClient.Instance.Player == null)
			{
				return new Pair<CurrencyType, long>(preferedCurrecncy, GetCost(preferedCurrecncy) ?? 0);
			}

            var user = GameClient.Instance.Player.UserVariables;

            if (Currencies != null && Currencies.Count > 0)
            {
                preferedCurrecncy = Currencies[user.GetTestANIndex(Currencies.Count)];
            }

            return GetBestCurrency(user, preferedCurrecncy);
        }
        
        public Pair<CurrencyType, long> GetBestCurrency(UserVariables user, CurrencyType preferedCurrecncy)
        {
            var fallbackCurrency = GetCost(preferedCurrecncy) ?? 0;

            // The preference stands when the item is unaffordable in every currency or the player
            // can pay in it; otherwise the other currency is used. Example: an item costs 100
            // coins or 5 credits, and the player has 20 coins and 10 credits and prefers coins.
            // CanBuy passes on credits, so if HasEnoughCurrency rejects the coins, the result is
            // (Credits, 5).
            if (!CanBuy() || user.HasEnoughCurrency(preferedCurrecncy, fallbackCurrency))
            {
                return new Pair<CurrencyType, long>(preferedCurrecncy, fallbackCurrency);
            }

            var fCurr = CurrencyTypeConv.Inverse(preferedCurrecncy);
            return new Pair<CurrencyType, long>(fCurr, GetCost(fCurr) ?? 0);
        }

        public bool CanBuy ()
        {
			return GameClient.Instance != null && 
				GameClient.Instance.Player != null && 
				CanBuy (GameClient.Instance.Player.UserVariables);
        }

        public bool CanBuy (UserVariables user)
        {
            long? fallbackCoins = (CostCoins != null) ? CostCoins.Value : (long?)null;
            long? fallbackCredits = (CostCredits != null) ? CostCredits.Value : (long?)null;
            
            // Affordable if either listed cost is covered by the player's balance; a currency the
            // item has no cost in never counts.
            return (fallbackCoins != null && user.Coins >= fallbackCoins.GetValueOrDefault())  ||
                   (fallbackCredits != null && user.Credits >= fallbackCredits.GetValueOrDefault());
        }

		public static IComparer<Item> PowerUpPreferedSort()
		{
			return new PowerUpCoinsCreditsSort ();
		}

		private class PowerUpCoinsCreditsSort : IComparer<Item>
		{
			public int Compare (Item x, Item y)
			{
				// Keys in this order: has a coin cost, coin cost, has a credit cost, credit cost.
				// Missing costs are compared as 0.
				return (Comparison.Of(x.CostCoins != null, y.CostCoins != null) || 
					Comparison.Of(x.CostCoins.GetValueOrDefault(), y.CostCoins.GetValueOrDefault()) ||
						Comparison.Of(x.CostCredits != null, y.CostCredits != null) ||
							Comparison.Of(x.CostCredits.GetValueOrDefault(), y.CostCredits.GetValueOrDefault())).Ord;
			}
		}

		public override string ToString ()
		{
			string equipementTypes = string.Empty;
			foreach (var s in EquipmentTypes)
			{
				equipementTypes += s + ";";
			}
			return string.Format ("<{0} id: {1}, EquipmentType: {2}, costCoins: {3}, costCredist: {4}>", GetType(), GetHashCode(), equipementTypes, CostCoins, CostCredits);
		}
	}
}
