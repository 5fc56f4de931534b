/*
 * Declares campaign action decision values: accept, reject, all or undefined.
 */
namespace TaldaRio.Model.Campaign
{
	public enum ActionDecisionType
	{
		ACCEPT,
		REJECT,
		ALL,
		UNDEFINED
	}
}
