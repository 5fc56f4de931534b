/*
 * Base provider: subclasses supply the category type, and categories default to disabled.
 */
using System;

namespace TaldaRio {
	public abstract class LogCatProvider : ILogCatProvider {
		public abstract Type GetCategories ();

		public virtual bool IsDefaultEnabled (Enum category) { return false; }
	}
}
