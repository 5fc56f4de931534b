using System.Collections.Generic;

namespace TaldaRio.FacebookSDK
{
	// The URL schemes of one app link, as the game's settings hold them.
	public class FBUrlSchemes : IUrlSchemes
	{
		public FBUrlSchemes(List<string> schemes)
		{
			Schemes = schemes ?? new List<string>();
		}

		public List<string> Schemes { get; set; }
	}
}
