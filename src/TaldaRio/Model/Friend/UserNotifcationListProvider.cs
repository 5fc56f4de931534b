using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Friend
{
	public class UserNotifcationListProvider : ListDataProvider<UserNotifcation>
	{
		public List<UserNotifcation> GetListData()
		{
			return GetListData(null);
		}

		/// <summary>
		/// Removes every notification from the user with this id. Entries with no user never match.
		/// Returns false without notifying when nothing matched.
		/// </summary>
		public bool RemoveWithId(long id)
		{
			// Its listeners (the friends panel and its counts) redraw on NotifyChanged, not on the dirty mark alone.
			if (!RemoveAll(n => n.User != null && n.User.Id == id))
			{
				return false;
			}
			NotifyChanged();
			return true;
		}
	}
}
