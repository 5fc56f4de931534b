/*
 * Declares Facebook SDK settings: lists of app IDs, labels and client tokens, a selected index,
 * boolean flags and app-link URL schemes.
 */
using System.Collections.Generic;

namespace TaldaRio.FacebookSDK
{
	public interface IFacebookSettings
	{
		List<string> AppIds { get; set; }
		List<string> AppLabels { get; set; }
		List<string> ClientTokens { get; set; }
		int SelectedAppIndex { get; set; }
		
		/// <summary>
		/// Read-only, unlike the settable lists and index above.
		/// </summary>
		string AppId { get; }
		string ClientToken { get; }
		
		bool Cookie { get; }
		bool FrictionlessRequests { get; }
		bool Logging { get; }
		bool Status { get; }
		bool Xfbml { get; }
		
		List<IUrlSchemes> AppLinkSchemes { get; set; }
	}
}
