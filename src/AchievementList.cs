/*
 * Turns an achievements response into counts and a grouped view: it tallies achieved and total,
 * then groups achievements by category and, inside each, by subcategory. Each group is ordered by
 * the order value of its first member. Category and Subcategory only carry a name and that order.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using TaldaRio;

// The answer of "lobby.achievedAchievements": {achievements: [achievement (t "A"), achieved, category, c_ord, subcategory, ord]},
// grouped by category and subcategory in their orders.
public class AchievementList
{
	public class Category
	{
		public string Name { get; private set; }
		public int Order { get; private set; }

		public string LocalizedName
		{
			// Passes the raw name as the default for the key "Achievements.Category." plus the
			// name.
			get { return Locales.Instance.GetDefault("Achievements.Category." + Name, Name); }
		}

		public Category(string name, int order)
		{
			Name = name;
			Order = order;
		}
	}

	public class Subcategory
	{
		public string Name { get; private set; }
		public int Order { get; private set; }

		public Subcategory(string name, int order)
		{
			Name = name;
			Order = order;
		}
	}

	public int Achieved { get; private set; }
	public int Total { get; private set; }
	public IEnumerable<KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>> Categories { get; private set; }

	public AchievementList(SFSObject response)
	{
		// A response without "achievements" gives 0 achieved, 0 total and no categories.
		ISFSArray array = response.ContainsKey("achievements") ? response.GetSFSArray("achievements") : new SFSArray();
		AchievementExt[] achievements = AchievementExt.FromSfsArray(array);
		Achieved = achievements.Count(a => a.Achieved);
		Total = achievements.Length;

		var categories = new List<KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>>();
		// Only the first member's order counts for a group. OrderBy is stable, so groups with
		// equal orders keep their first-appearance order.
		foreach (var byCategory in achievements.GroupBy(a => a.CategoryName).OrderBy(g => g.First().CategoryOrder))
		{
			IDictionary<Subcategory, AchievementExt[]> subcategories = new Dictionary<Subcategory, AchievementExt[]>();
			foreach (var bySub in byCategory.GroupBy(a => a.SubcategoryName).OrderBy(g => g.First().SubcategoryOrder))
			{
				// Subcategory has no Equals override, so a fresh key with the same name won't find
				// this entry; read it by enumerating.
				subcategories.Add(new Subcategory(bySub.Key, bySub.First().SubcategoryOrder), bySub.ToArray());
			}
			categories.Add(new KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>(
				new Category(byCategory.Key, byCategory.First().CategoryOrder), subcategories));
		}
		Categories = categories;
	}
}
