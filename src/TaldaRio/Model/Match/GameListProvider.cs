/*
 * List of games that can drop every game with a given id, notifying listeners only when one was
 * removed.
 */
using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Match
{
	public class GameListProvider : ListDataProvider<Game>
	{
		public List<Game> GetListData()
		{
			return GetListData(null);
		}

		public bool RemoveWithId(long id)
		{
			bool removed = RemoveAll(g => g.Id == id);
			if (removed)
				NotifyChanged();
			return removed;
		}
	}
}
