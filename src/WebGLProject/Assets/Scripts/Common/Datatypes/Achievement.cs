/*
 * Wraps one achievement received as an SFS object and exposes its keys through typed properties.
 * Each property reads rawObj on every access and caches nothing. The one exception is benefits,
 * which UpdateObject rebuilds from the "ben" array. IsTypeA tells type-A achievements apart by the
 * "t" key, and AchievementExt uses it to filter raw arrays. Equality and hashing are based only on
 * Id.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio {
    public class Achievement : SFSObjectWrapper<Achievement> {
        public Benefit[] benefits;

        public Achievement(object obj) : base(obj) {
        }
    
        public int Points {
            get { return rawObj.GetInt("points"); }
        }
    
        public string Id {
            get { return rawObj.GetUtfString("id"); }
        }
    
        public string Title {
            get { return rawObj.GetUtfString("title"); }
        }
    
        public string Description {
            get { return rawObj.GetUtfString("description"); }
        }

        public string Category {
            get { return rawObj.GetUtfString("category"); }
        }

        public string ImageUrl {
            get { return rawObj.GetUtfString("image"); }
        }

        public bool DirectShare {
            get { return rawObj.GetBool("directShare"); }
        }

        public override void UpdateObject() {
            base.UpdateObject();

            if (rawObj.ContainsKey("ben")) {
                // Each entry of the "ben" array is wrapped as a Benefit.
                benefits = SFSObjectWrapper<Benefit>.CreateFromArray(rawObj.GetSFSArray("ben")).ToArray();
            } else {
                // Set to an empty array instead of null, so code that loops over benefits, such as
                // ToString, works when the key is absent.
                benefits = new Benefit[0];
            }
        }

        public bool IsTypeA() {
            return IsTypeA(rawObj);
        }

        public static bool IsTypeA(ISFSObject achievement)  {
            // Checks the key first, so an object without "t" returns false instead of failing on
            // the read.
            return achievement.ContainsKey("t") && achievement.GetUtfString("t").Equals("A");
        }

        public override bool Equals(object obj) {
            if (obj == null) return false;
    
            // Matches the exact runtime type. An AchievementExt with the same Id is therefore not
            // equal to an Achievement.
            if (obj.GetType() == typeof(Achievement)) {
                Achievement that = (Achievement)obj;
                return that.Id == this.Id;
            }
            return false;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            string str = "\nAchievement [id=" + Id + ", imageUrl=" + ImageUrl + ", points=" + Points + ", title=" + Title + ", description=" + Description + ", category=" + Category + ", ";

            str += "[benefits=";
            for (int i = 0; i < this.benefits.Length; i++) {
                // Benefits are concatenated with their own ToString output and no separator
                // between them.
                str += benefits[i];
            }

            str += "]";

            return str;
        }
    }  
}
