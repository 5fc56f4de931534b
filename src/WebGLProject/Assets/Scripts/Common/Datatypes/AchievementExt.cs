/*
 * Extends Achievement with achieved state and category and subcategory ordering fields, which are
 * read from the same raw SFS object. FromSfsArray builds instances from an SFS array, keeping only
 * entries that pass Achievement.IsTypeA. The nested comparer sorts instances for display by
 * subcategory order.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio {
    public class AchievementExt : Achievement {

        public AchievementExt(object obj) : base(obj) {
        }
    
        public bool Achieved {
            get { return rawObj.GetBool("achieved"); }
        }
    
        public string CategoryName {
            // Reads the same "category" key as the inherited Category property, so both always
            // return the same value.
            get { return rawObj.GetUtfString("category"); }
        }

        public int CategoryOrder {
            get { return rawObj.GetInt("c_ord"); }
        }

        public string SubcategoryName {
            get { return rawObj.GetUtfString("subcategory"); }
        }

        public int SubcategoryOrder {
            get { return rawObj.GetInt("ord"); }
        }

        public static AchievementExt[] FromSfsArray(ISFSArray achievArray) {
            List<AchievementExt> achievements = new List<AchievementExt>();
            for (int i = 0; i < achievArray.Size(); i++) {
                ISFSObject obj = achievArray.GetSFSObject(i);
                // Entries that are not type A are dropped, so the result can be shorter than the
                // input. An empty array gives an empty result.
                if (Achievement.IsTypeA(obj)) {
                    achievements.Add(new AchievementExt(obj));
                }
            }
            return achievements.ToArray();
        }

        public override bool Equals(object obj) {
            if (obj == null) return false;

            // Exact type match by Id. Plain Achievement instances never equal an AchievementExt.
            if (obj.GetType() == typeof(AchievementExt)) {
                AchievementExt that = (AchievementExt)obj;
                return that.Id == this.Id;
            }
            return false;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return base.ToString() +
                   " - [Achieved=" + Achieved + ", " +
                   "categoryName=" + CategoryName + ", " +
                   "categoryOrder=" + CategoryOrder + ", " +
                   "subcategoryName=" + SubcategoryName + ", " +
                   "subcategoryOrder=" + SubcategoryOrder + "]\n";
        }

        public class AchievementExtComparater : IComparer<AchievementExt> {
            public int Compare(AchievementExt x, AchievementExt y) {
                // Orders ascending by SubcategoryOrder only and ignores category order. For
                // example, orders 3 and 5 give -2, so x sorts first. Equal orders give 0, and
                // their relative order is then up to the sort.
                return (x.SubcategoryOrder - y.SubcategoryOrder);
            }
        }
    }  
}
