using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Friend
{
	public class FriendListProvider : ListDataProvider<FriendExtract>
	{
		public List<FriendExtract> GetListData()
		{
			return GetListData(null);
		}

		/// <summary>
		/// Removes every entry whose friend has this id. Entries with no relationship or friend
		/// never match. Returns false with no notification when nothing was removed.
		/// </summary>
		public bool RemoveWithId(long id)
		{
			// Its listeners (the friends panel and its counts) redraw on NotifyChanged, not on the dirty mark alone.
			if (!RemoveAll(f => f.Relationship != null && f.Relationship.Friend != null && f.Relationship.Friend.Id == id))
			{
				return false;
			}
			NotifyChanged();
			return true;
		}
	}
}
