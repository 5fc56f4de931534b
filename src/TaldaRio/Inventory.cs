/*
 * Wraps an inventory reply object. Inventory reads its item list, request id and scope when
 * UpdateObject runs. Each InventoryItem reads its fields from the raw object on every property
 * access, except the nested Item, which is built once and cached. Items compare equal by Id.
 */
using Sfs2X.Entities.Data;

using System.Collections.Generic;

using TaldaRio.Extensions;

namespace TaldaRio {
	public class Inventory : SFSObjectWrapper<Inventory> {
		public Inventory (object obj) : base (obj) {
		}

		public List<InventoryItem> Items { get; private set; }
		public int? RequestId { get; private set; }
		public ItemScope? Scope { get; private set; }

		public override void UpdateObject ()
		{
			base.UpdateObject ();
			// Item list, request id (key c) and scope (key s) are re-read on each UpdateObject
			// after the base refresh. A scope number outside 0 to 2 maps to null through
			// Item.ScopeFromInt.
			Items = rawObj.GetArray ("inventory").NullChain (SFSObjectWrapper<InventoryItem>.CreateFromArray);
			RequestId = rawObj.GetInt ("c");
			Scope = rawObj.GetInt ("s").Then (Item.ScopeFromInt);
		}
	}

	public class InventoryItem : SFSObjectWrapper<InventoryItem> {
		private Item itemCache = null;
		
		public InventoryItem (object obj) : base (obj) {
		}

		public long Id {
			get {
				return rawObj.GetLong ("id", -1);
			}
		}

		public int Order {
			get {
				return rawObj.GetInt ("order", -1);
			}
		}

		public long? Duration {
			get {
				return rawObj.GetLong ("duration");
			}
		}

		public int? RemainingUses {
			get {
				return rawObj.GetInt ("remainingUses");
			}
		}

		public bool CanBeUsed {
			get {
				return rawObj.GetBool ("canBeUsed", false);
			}
		}

		public bool IsBeingUsed {
			get {
				return rawObj.GetBool ("isBeingUsed", false);
			}
		}

		public Item Item {
			get {
				if (itemCache != null)
				{
					return itemCache;
				}

				itemCache = rawObj.GetObject("item")
					.NullChain<ISFSObject, Item>(item => new Item(item));

				return itemCache;
			}
		}

		/// <summary>
		/// Two nulls are equal; a null left side is unequal to any non-null right side without
		/// calling Equals.
		/// </summary>
		public static bool operator ==(InventoryItem a, InventoryItem b)
		{
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		}

		public static bool operator !=(InventoryItem a, InventoryItem b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Items of different runtime types are never equal, even with the same Id.
			return obj.GetType() == GetType() && Id == ((InventoryItem) obj).Id;
		}

		public override int GetHashCode()
		{
			return (int) Id;
		}
	}
}
