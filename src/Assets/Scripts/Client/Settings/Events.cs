/*
 * Defines the event payloads that the settings code queues on the global event manager. Manager
 * events carry the manager that raised them: either a finished sync with its requested state and
 * outcome, or the end of initialization. Per-group change events carry the group's name and the
 * group itself. Every property is set once in a constructor and is read-only to callers.
 */
using TaldaRio.Events;
using TaldaRio.Settings;

namespace TaldaRio.Settings {
    public abstract class SettingsManagerEvent : IEvent {
        protected SettingsManagerEvent(ISettingsManager manager) {
            Manager = manager;
        }

        public ISettingsManager Manager { get; private set; }
    }

    public class SyncCompleteEvent : SettingsManagerEvent {
        public SyncCompleteEvent(ISettingsManager manager, SyncSettingsState state, bool success) : base(manager) {
            State = state;
            Success = success;
        }

        public SyncSettingsState State { get; private set; }
        public bool Success { get; private set; }
    }

    public class SettingsManagerInitializedEvent : SettingsManagerEvent {
        public SettingsManagerInitializedEvent(ISettingsManager manager) : base(manager) {}
    }

    #region Events
    /// <summary>
    /// Concrete subclasses must keep a public (string, group) constructor, because
    /// SettingsGroup.NotifyPropertyChanged builds the typed event through Activator with exactly
    /// those two arguments.
    /// </summary>
    public abstract class BaseSettingsChangedEvent<TSettingsGroup> : IEvent where TSettingsGroup : ISettingsGroup {
        protected BaseSettingsChangedEvent(string name, TSettingsGroup value) {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public TSettingsGroup Value { get; private set; }
    }

    //In the case that we don't want to send any event
    public class NoopChangedEvent<TSettingsGroup> : BaseSettingsChangedEvent<TSettingsGroup> where TSettingsGroup  : ISettingsGroup {
        public NoopChangedEvent(string name, TSettingsGroup value) : base(name, value) {}
    }

    public class GlobalSettingsChangedEvent : BaseSettingsChangedEvent<ISettingsGroup> {
        public GlobalSettingsChangedEvent(string name, ISettingsGroup value) : base(name, value) {}
    }

    #endregion
}
