/*
 * Holds a settable list of scheme strings, one entry of AppLinkSchemes.
 */
using System.Collections.Generic;

namespace TaldaRio.FacebookSDK
{
	public interface IUrlSchemes
	{
		List<string> Schemes { get; set; }
	}
}
