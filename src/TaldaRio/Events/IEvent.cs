namespace TaldaRio.Events
{
	// Marker for everything that travels through the GlobalEventManager.
	public interface IEvent
	{
	}
}
