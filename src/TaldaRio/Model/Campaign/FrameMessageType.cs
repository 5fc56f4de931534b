/*
 * Declares campaign frame message kinds: decision, pack update request, show frame or undefined.
 */
namespace TaldaRio.Model.Campaign
{
	public enum FrameMessageType
	{
		DECISION,
		PACK_UPDATE_REQUEST,
		SHOW_FRAME,
		UNDEFINED
	}
}
