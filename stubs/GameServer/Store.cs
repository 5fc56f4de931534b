// Stand-in for the game's SmartFox extension, store area: the items of the catalogue by equipment type.
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Store
	{
		readonly State state;
		readonly SfsServer sfs;

		public Store(State state, SfsServer sfs)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.On("store.itemsByEquipmentType", ItemsByEquipmentType);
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
	}
}
