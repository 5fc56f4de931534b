/*
 * Event types for login, logout, scene travel, pause and ad completion; each exposes its values as
 * read-only properties and gets an empty Data table from BaseEvent.
 */
namespace TaldaRio.Events
{
	public class AppLoginEvent : BaseEvent
	{
		public AppLoginEvent() : base()
		{ }
	}

	public class AppLogoutEvent : BaseEvent
	{
		public AppLogoutEvent() : base()
		{ }
	}

	/// <summary>
	/// Shared base holding the scene pair; the event bus looks listeners up by exact runtime type,
	/// so a listener registered for this abstract type receives neither subclass.
	/// </summary>
	public abstract class AppLifeCycleTravelEvent : BaseEvent
	{
		public string PrevScene { get; private set; }
		public string NewScene { get; private set; }

		protected AppLifeCycleTravelEvent(string prevScene, string newScene) : base()
		{
			PrevScene = prevScene;
			NewScene = newScene;
		}
	}

	public class AppLifeCycleTravelStartedEvent : AppLifeCycleTravelEvent
	{
		public AppLifeCycleTravelStartedEvent(string prevScene, string newScene) : base(prevScene, newScene)
		{ }
	}

	public class AppLifeCycleTravelCompletedEvent : AppLifeCycleTravelEvent
	{
		public AppLifeCycleTravelCompletedEvent(string prevScene, string newScene) : base(prevScene, newScene)
		{ }
	}

	public class AppLifeCyclePauseEvent : BaseEvent
	{
		public bool PauseState { get; private set; }

		public AppLifeCyclePauseEvent(bool pauseState) : base()
		{
			PauseState = pauseState;
		}
	}

	public class AdFinishedEvent : BaseEvent
	{
		public bool Success { get; private set; }

		public AdFinishedEvent(bool success) : base()
		{
			Success = success;
		}
	}
}
