/*
 * Holds a major, minor and patch number; any negative Major prints as "unknown", which is how
 * Unknown (-1, -1, -1) shows, and anything else prints as 1.2.3.
 */
namespace TaldaRio
{
	// Semantic version triple of an integrated SDK.
	public class SemVer
	{
		public static readonly SemVer Unknown = new SemVer(-1, -1, -1);

		public int Major { get; private set; }
		public int Minor { get; private set; }
		public int Patch { get; private set; }

		public SemVer(int major, int minor, int patch)
		{
			Major = major;
			Minor = minor;
			Patch = patch;
		}

		public override string ToString()
		{
			return Major < 0 ? "unknown" : string.Format("{0}.{1}.{2}", Major, Minor, Patch);
		}
	}
}
