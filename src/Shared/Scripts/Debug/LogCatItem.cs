/*
 * Holds a serializable log category switch whose equality and hash depend only on Category, so two
 * items that differ only in Enabled or FriendlyName count as equal.
 */
using TaldaRio.Extensions;
using System;

namespace TaldaRio {
	[Serializable]
	public class LogCatItem : ICopyable<LogCatItem> {
		public bool Enabled;
		public string Category;
		public string FriendlyName;

		public LogCatItem (bool enabled, string category, string friendlyName) {
			Enabled = enabled;
			Category = category;
			FriendlyName = friendlyName;
		}

		public override bool Equals (object obj) {
			var other = obj as LogCatItem;
			// Throws if this item's Category is null, as GetHashCode does.
			return other != null && Category.Equals (other.Category);
		}

		public override int GetHashCode () {
			return Category.GetHashCode ();
		}

		public LogCatItem GenerateCopy () {
			return new LogCatItem (Enabled, Category.Copy (), FriendlyName.Copy ());
		}
	}
}
