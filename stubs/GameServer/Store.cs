// Stand-in for the game's SmartFox extension, store area: catalogue, currency packs, buying and using items, inventory, gifts.
using System;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	// A currency pack sold through a platform store (Sku: its product id there); Discount in percent; Offer: sold by the special offer only.
	public class CurrencyPack
	{
		public int Id;
		public string Sku;
		public int CurrencyType;
		public int Amount;
		public int Discount;
		public decimal Price = 0.99m;
		public string Iso = "GBP";
		public bool Offer;
	}

	// An item a user owns: uses left (null: unlimited), whether it is in use.
	public class OwnedItem
	{
		public long Id;
		public StoreItem Item;
		public long? RemainingUses;
		public bool InUse;
	}

	// A gift held for a user until accepted or rejected: r the reason, ag the amount, b the benefit it gives.
	public class HeldGift
	{
		public long Id;
		public string Reason;
		public int Amount;
		public ISFSObject Benefit;
		public string Message;
		public DateTime Sent = DateTime.UtcNow;
	}

	public class Store
	{
		readonly State state;
		readonly SfsServer sfs;

		public Store(State state, SfsServer sfs)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.On("store.itemsByEquipmentType", ItemsByEquipmentType);
			sfs.On("currency.packs", CurrencyPacks);
			sfs.On("currency.pack", CurrencyPackByUid);
			sfs.On("store.buy", Buy);
			sfs.On("store.use", Use);
			sfs.On("store.inventory", InventoryOf);
			sfs.On("store.openInventory", OpenInventory);
			sfs.On("store.gifts", Gifts);
			sfs.On("store.actionGift", ActionGift);
			sfs.On("lobby.benefits", Benefits);
		}

		// An item as the client's Item reads it.
		public static ISFSObject ItemObject(StoreItem item)
		{
			var obj = SFSObject.NewInstance();
			obj.PutInt("id", item.Id);
			obj.PutUtfString("title", item.Title);
			obj.PutUtfString("description", item.Description);
			obj.PutUtfStringArray("equipmentTypes", item.EquipmentTypes);
			if (item.CostCoins != null)
			{
				obj.PutInt("costCoins", item.CostCoins.Value);
			}
			if (item.CostCredits != null)
			{
				obj.PutInt("costCredits", item.CostCredits.Value);
			}
			if (item.MaxGames != null)
			{
				obj.PutLong("maxGames", item.MaxGames.Value);
			}
			if (item.Duration != null)
			{
				obj.PutLong("duration", item.Duration.Value);
			}
			obj.PutInt("scope", item.Scope);
			obj.PutBool("equipable", item.Equipable);
			var benefits = SFSArray.NewInstance();
			foreach (ISFSObject b in item.Benefits)
			{
				benefits.AddSFSObject(b);
			}
			obj.PutSFSArray("benefits", benefits);
			return obj;
		}

		// et: the equipment type asked; zone: echoed (the client sorts answers by it); items: those of that type.
		void ItemsByEquipmentType(Session s, ISFSObject p, Room room)
		{
			string et = p.GetUtfString("et");
			var items = SFSArray.NewInstance();
			foreach (StoreItem item in state.Items.Where(i => i.EquipmentTypes.Contains(et)))
			{
				items.AddSFSObject(ItemObject(item));
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("et", et);
			res.PutUtfString("zone", p.GetUtfString("zone") ?? string.Empty);
			res.PutSFSArray("items", items);
			sfs.Reply(s, "store.itemsByEquipmentType", res);
		}

		// A pack as PopupStore / StoreBandWidget / CurrencyPackData read it; be: what it gives.
		ISFSObject PackObject(CurrencyPack pack, string platform)
		{
			var obj = SFSObject.NewInstance();
			obj.PutInt("idCurrencyPack", pack.Id);
			obj.PutUtfString("paymentUid", pack.Sku);
			obj.PutUtfString("paymentPlatform", platform);
			obj.PutByte("currencyType", (byte)pack.CurrencyType);
			obj.PutInt("amount", pack.Amount);
			obj.PutInt("value", pack.Amount);
			if (pack.Discount > 0)
			{
				obj.PutShort("discount", (short)pack.Discount);
			}
			obj.PutUtfString("formatPrice", pack.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + pack.Iso);
			var be = SFSArray.NewInstance();
			be.AddSFSObject(State.Benefit(1, 2, pack.CurrencyType == 0 ? "lobby.coins" : "lobby.credits", pack.Amount));
			obj.PutSFSArray("be", be);
			return obj;
		}

		// pm: the payment platform; ct: the currency (all when absent); zone echoed when asked. pcmp: other payment methods, each
		// {method: {uid}} (BoaCompra when on). Packs asked for BoaCompra carry its ids (one price list, filter 0) and currency.
		void CurrencyPacks(Session s, ISFSObject p, Room room)
		{
			string pm = p.GetUtfString("pm");
			int ct = p.ContainsKey("ct") ? p.GetInt("ct") : -1;
			var cp = SFSArray.NewInstance();
			foreach (CurrencyPack pack in state.Packs.Where(x => !x.Offer && (ct < 0 || x.CurrencyType == ct)))
			{
				ISFSObject obj = PackObject(pack, pm);
				if (pm == "BOACOMPRA")
				{
					obj.PutShort("idCurrencyPack", (short)pack.Id);
					obj.PutLong("idCurrencyPackFilter", 0);
					obj.PutUtfString("currency", pack.Iso);
				}
				cp.AddSFSObject(obj);
			}
			var pcmp = SFSArray.NewInstance();
			if (state.BoaCompra)
			{
				var method = SFSObject.NewInstance();
				method.PutUtfString("uid", "BOACOMPRA");
				var boaCompra = SFSObject.NewInstance();
				boaCompra.PutSFSObject("method", method);
				pcmp.AddSFSObject(boaCompra);
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("pm", pm);
			res.PutSFSArray("pcmp", pcmp);
			res.PutSFSArray("cp", cp);
			if (p.ContainsKey("zone"))
			{
				res.PutUtfString("zone", p.GetUtfString("zone"));
			}
			sfs.Reply(s, "currency.packs", res);
		}

		void CurrencyPackByUid(Session s, ISFSObject p, Room room)
		{
			CurrencyPack pack = state.Packs.FirstOrDefault(x => x.Sku == p.GetUtfString("uid"));
			var res = SFSObject.NewInstance();
			res.PutUtfString("pm", p.GetUtfString("pm"));
			res.PutUtfString("zone", p.GetUtfString("zone") ?? string.Empty);
			if (pack != null)
			{
				res.PutSFSObject("cp", PackObject(pack, p.GetUtfString("pm")));
			}
			sfs.Reply(s, "currency.pack", res);
		}

		void Error(Session s, int id)
		{
			var res = SFSObject.NewInstance();
			res.PutInt("idMessage", id);
			sfs.Reply(s, "error", res);
		}

		// id: the item; type: 0 coins, 1 credits. The price is charged and the item added; error 40 (coins) or 41 (credits) when
		// the balance is short, 42 when the item is not sold for that currency.
		void Buy(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			StoreItem item = state.Items.FirstOrDefault(i => i.Id == p.GetInt("id"));
			bool coins = p.GetInt("type") == 0;
			int? cost = item == null ? null : coins ? item.CostCoins : item.CostCredits;
			if (cost == null)
			{
				Error(s, 42);
				return;
			}
			if ((coins ? a.Coins : a.Credits) < cost.Value)
			{
				Error(s, coins ? 40 : 41);
				return;
			}
			if (coins)
			{
				a.Coins -= cost.Value;
			}
			else
			{
				a.Credits -= cost.Value;
			}
			var owned = new OwnedItem { Id = state.NextOwnedId++, Item = item, RemainingUses = item.MaxGames };
			a.Inventory.Add(owned);
			sfs.PushUserVars(s);
			var res = SFSObject.NewInstance();
			res.PutInt("id", item.Id);
			res.PutLong("iid", owned.Id);
			res.PutInt("type", coins ? 0 : 1);
			sfs.Reply(s, "store.buy", res);
		}

		static ISFSObject OwnedObject(OwnedItem o, int order)
		{
			var obj = SFSObject.NewInstance();
			obj.PutLong("id", o.Id);
			obj.PutInt("order", order);
			if (o.Item.Duration != null)
			{
				obj.PutLong("duration", o.Item.Duration.Value);
			}
			if (o.RemainingUses != null)
			{
				obj.PutInt("remainingUses", (int)o.RemainingUses.Value);
			}
			obj.PutBool("canBeUsed", !o.InUse && (o.RemainingUses == null || o.RemainingUses > 0));
			obj.PutBool("isBeingUsed", o.InUse);
			obj.PutSFSObject("item", ItemObject(o.Item));
			return obj;
		}

		// id: the owned item; it is put in use and its benefits become the user's (lobby.benefits tells the client).
		void Use(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			OwnedItem owned = a.Inventory.FirstOrDefault(o => o.Id == p.GetLong("id"));
			bool used = owned != null && !owned.InUse && (owned.RemainingUses == null || owned.RemainingUses > 0);
			if (used)
			{
				owned.InUse = true;
				a.Benefits.AddRange(owned.Item.Benefits);
				Benefits(s, null, room);
			}
			var res = SFSObject.NewInstance();
			res.PutLong("id", p.GetLong("id"));
			res.PutBool("used", used);
			sfs.Reply(s, "store.use", res);
		}

		// s: the scope (items of that scope and global ones); et: an equipment type, when given; c: the request id, echoed.
		void InventoryOf(Session s, ISFSObject p, Room room)
		{
			int scope = p.ContainsKey("s") ? p.GetInt("s") : 0;
			string et = p.GetUtfString("et");
			var list = SFSArray.NewInstance();
			int order = 0;
			foreach (OwnedItem o in s.Account.Inventory.Where(o => (scope == 0 || o.Item.Scope == 0 || o.Item.Scope == scope)
				&& (et == null || o.Item.EquipmentTypes.Contains(et))))
			{
				list.AddSFSObject(OwnedObject(o, order++));
			}
			var res = SFSObject.NewInstance();
			res.PutSFSArray("inventory", list);
			res.PutInt("c", p.GetInt("c"));
			res.PutInt("s", scope);
			sfs.Reply(s, "store.inventory", res);
		}

		// The whole inventory, a page of it (firstResult, maxResults) when asked.
		void OpenInventory(Session s, ISFSObject p, Room room)
		{
			int first = p.ContainsKey("firstResult") ? p.GetInt("firstResult") : 0;
			int max = p.ContainsKey("maxResults") ? p.GetInt("maxResults") : int.MaxValue;
			var list = SFSArray.NewInstance();
			int order = first;
			foreach (OwnedItem o in s.Account.Inventory.Skip(first).Take(max))
			{
				list.AddSFSObject(OwnedObject(o, order++));
			}
			var res = SFSObject.NewInstance();
			res.PutSFSArray("inventory", list);
			res.PutInt("total", s.Account.Inventory.Count);
			sfs.Reply(s, "store.openInventory", res);
		}

		// ben: the benefits of the items in use.
		void Benefits(Session s, ISFSObject p, Room room)
		{
			var ben = SFSArray.NewInstance();
			foreach (ISFSObject b in s.Account.Benefits)
			{
				ben.AddSFSObject(b);
			}
			var res = SFSObject.NewInstance();
			res.PutSFSArray("ben", ben);
			sfs.Reply(s, "lobby.benefits", res);
		}

		// Holds a gift for an account until it is accepted or rejected.
		public static HeldGift Give(State state, Account a, string reason, int amount, ISFSObject benefit)
		{
			var gift = new HeldGift { Id = state.NextGiftId++, Reason = reason, Amount = amount, Benefit = benefit };
			a.Gifts.Add(gift);
			return gift;
		}

		// t: the time sent; gifts: those held, as Gift reads them (id, r, ag, b, m, d).
		void Gifts(Session s, ISFSObject p, Room room)
		{
			var gifts = SFSArray.NewInstance();
			foreach (HeldGift g in s.Account.Gifts)
			{
				var obj = SFSObject.NewInstance();
				obj.PutLong("id", g.Id);
				obj.PutUtfString("r", g.Reason);
				obj.PutInt("ag", g.Amount);
				if (g.Benefit != null)
				{
					obj.PutSFSObject("b", g.Benefit);
				}
				if (!string.IsNullOrEmpty(g.Message))
				{
					obj.PutUtfString("m", g.Message);
				}
				gifts.AddSFSObject(obj);
			}
			var res = SFSObject.NewInstance();
			res.PutLong("t", (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds);
			res.PutSFSArray("gifts", gifts);
			sfs.Reply(s, "store.gifts", res);
		}

		// g: the gift; a: accept (its content is given) or reject. Either way it leaves the list.
		void ActionGift(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			HeldGift gift = a.Gifts.FirstOrDefault(g => g.Id == p.GetInt("g"));
			bool accept = p.GetBool("a");
			if (gift != null)
			{
				a.Gifts.Remove(gift);
				if (accept)
				{
					GiveContent(a, gift);
					sfs.PushUserVars(s);
				}
			}
			var res = SFSObject.NewInstance();
			res.PutInt("g", p.GetInt("g"));
			res.PutBool("a", accept);
			res.PutBool("done", gift != null);
			sfs.Reply(s, "store.actionGift", res);
		}

		// Bingo cards for a card gift; else its benefit: coins or credits.
		static void GiveContent(Account a, HeldGift gift)
		{
			if (gift.Reason == "bingo.card.gift")
			{
				a.GiftCards += Math.Max(1, gift.Amount);
				return;
			}
			if (gift.Benefit == null)
			{
				return;
			}
			int value = gift.Benefit.ContainsKey("int") ? gift.Benefit.GetInt("int") : 0;
			switch (gift.Benefit.GetUtfString("de"))
			{
				case "lobby.coins": a.Coins += value; break;
				case "lobby.credits": a.Credits += value; break;
			}
		}
	}
}
