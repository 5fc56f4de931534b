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

		public bool RemoveWithId(long id)
		{
			return RemoveAll(n => n.User != null && n.User.Id == id);
		}
	}
}
