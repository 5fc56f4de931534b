/*
 * Gives each event a Data table, empty when none is passed.
 */
using System.Collections;

namespace TaldaRio.Events
{
	public class BaseEvent : IEvent
	{
		public Hashtable Data { get; private set; }

		public BaseEvent(Hashtable data = null)
		{
			Data = data ?? new Hashtable();
		}
	}
}
