/*
 * Declares campaign action kinds: native, HTML, command or undefined.
 */
namespace TaldaRio.Model.Campaign
{
	public enum ActionType
	{
		NATIVE,
		HTML,
		COMMAND,
		UNDEFINED
	}
}
