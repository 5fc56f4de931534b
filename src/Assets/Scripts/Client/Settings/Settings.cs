/*
 * Implements a settings store in which a definition owns one metadata group plus a dictionary of
 * settings groups keyed by type. A singleton manager creates that definition, loads it from local
 * prefs and forwards get, reset and sync calls to it. Each group writes its fields through
 * SetProperty, which marks the definition dirty and collects the changed names. SetProperty then
 * queues a main-thread callback that informs the definition, which passes the change on to the
 * metadata, and publishes change events. Groups are saved and loaded one by one under prefs keys
 * of the form section.groupName, and remote sync is left to subclasses through StartSync.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using TaldaRio.Events;
using TaldaRio.Jobs;
using UnityEngine;

namespace TaldaRio.Settings {

    #region Attributes
    /// <summary>
    /// Decides whether Serialize with remote set to true includes a group: only groups whose
    /// attribute has IsRemote true are written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class SettingAttribute : Attribute {
        public SettingAttribute(bool isRemote) { IsRemote = isRemote; }

        public bool IsRemote { get; private set; }
    }
    #endregion

    #region MetaData

    /// <summary>
    /// Base for the bookkeeping group each definition creates for itself. The definition calls
    /// NotifySettingsChanged when another group changes and NotifySettingsSaved just before writing
    /// this group to prefs.
    /// </summary>
    [Name ("metadata")]
    public abstract class MetaData<TMetaData> : SettingsGroup<TMetaData, NoopChangedEvent<TMetaData>> where TMetaData : MetaData<TMetaData> {
        public abstract void NotifySettingsChanged(ISettingsGroup settings);
        public abstract void NotifySettingsSaved();
        public abstract bool IsOlderThen(TMetaData other);
        public abstract void CopyFrom(TMetaData other);

        /// <summary>
        /// With false, SetProperty assigns metadata fields without marking the definition dirty or
        /// queuing a notification.
        /// </summary>
        protected override bool ShouldNotifyChange() { return false; }
    }

    /// <summary>
    /// Initialize must run before any other member, since the other methods read metaData or
    /// userSettings, which stay null until then.
    /// </summary>
    public abstract class SettingsDefinition<TMetaData> : ISettingsDefinition where TMetaData : MetaData<TMetaData> {
        public abstract string SectionName { get; }

        protected TMetaData metaData;

        protected Dictionary<Type, ISettingsGroup> userSettings { get; set; }

        public SyncSettingsState SyncState { get; private set; }

        public bool IsDirty { get; set; }

        public void Initialize() {
            metaData = Activator.CreateInstance<TMetaData>();
            metaData.Initialize(this);
            userSettings = InitializeSettings();
        }

        /// <summary>
        /// Returns no groups by default; subclasses return their groups keyed by their own concrete
        /// type so that GetSettings can find them.
        /// </summary>
        protected virtual Dictionary<Type, ISettingsGroup> InitializeSettings() { return new Dictionary<Type, ISettingsGroup>(); }

        /// <summary>
        /// Called from each group's queued change callback; the metadata's own changes are not
        /// reported back to the metadata.
        /// </summary>
        public virtual void NotifySettingsSaved(ISettingsGroup settings) {
            if (settings != metaData) {
                metaData.NotifySettingsChanged(settings);
            }
        }

        /// <summary>
        /// Lookup is by the exact requested type, so asking for a base type or interface of a
        /// registered group gets null.
        /// </summary>
        public TSettings GetSettings<TSettings>() where TSettings : ISettingsGroup {
            Type type = typeof(TSettings);
            return (TSettings)(object)(userSettings.ContainsKey(type) ? userSettings[type] : null);
        }

        public virtual void LoadDeviceSettings() {
            metaData.LoadFromPrefs();

            foreach (KeyValuePair<Type, ISettingsGroup> pair in userSettings) {
                pair.Value.LoadFromPrefs();
            }
        }

        public virtual void SaveDeviceSettings() {
            // The metadata is told about the save before it is written itself, so whatever it
            // records about the save is persisted in the same pass.
            metaData.NotifySettingsSaved();
            metaData.SaveToPrefs();

            foreach (KeyValuePair<Type, ISettingsGroup> pair in userSettings) {
                pair.Value.SaveToPrefs();
            }

            IsDirty = false;
        }

        public virtual bool SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null) {
            // A new request is refused while any sync runs, unless it is a CompleteSync, which
            // always starts and replaces the current state. A refused request still calls
            // onFinished with false.
            if (SyncState != SyncSettingsState.NotSyncing  && syncState != SyncSettingsState.CompleteSync) {
                PSLog.D(CommonLogCategories.Settings, true)(PSLog.Format(CommonLogCategories.Settings, "Sync for Settings [{0}] already in progress.", this));

                if (onFinished != null) {
                    onFinished(false);
                }

                return false;
            }

            SyncState = syncState;

            StartSync(SyncState, (state, success) => {
                // Clears the state only if it still matches the finished sync. If sync X is
                // running and a CompleteSync takes over, X finishing later sees CompleteSync and
                // leaves it in place.
                if (SyncState == state) {
                    SyncState = SyncSettingsState.NotSyncing;
                }

                if (onFinished != null) {
                    onFinished(success);
                }
            });

            return true;
        }

        protected abstract void StartSync(SyncSettingsState syncState, Action<SyncSettingsState, bool> onFinished);

        /// <summary>
        /// The table is keyed by each group's Name, and with remote false every group is included.
        /// Hashtable.Add throws if two included groups share a name.
        /// </summary>
        public virtual Hashtable Serialize(bool remote = true) {
            Hashtable serialized = new Hashtable();

            if (!remote || metaData.Info.IsRemote) {
                serialized.Add(metaData.Name, metaData.Serialize());
            }

            foreach (KeyValuePair<Type, ISettingsGroup> pair in userSettings) {
                if (!remote || pair.Value.Info.IsRemote) {
                    serialized.Add(pair.Value.Name, pair.Value.Serialize());
                }
            }

            return serialized;
        }

        public virtual void SetToDefault(bool wipe = false) {
            // The metadata is reset only when wiping; a plain reset touches only the user groups.
            if (wipe) {
                metaData.SetToDefault();
            }

            foreach (KeyValuePair<Type, ISettingsGroup> pair in userSettings) {
                pair.Value.SetToDefault();
            }
        }
    }

    #endregion

    #region SettingsGroup

    public abstract class SettingsGroup<TSettingsGroup, TEvent> : Hashable, ISettingsGroup where TSettingsGroup : SettingsGroup<TSettingsGroup, TEvent> where TEvent : BaseSettingsChangedEvent<TSettingsGroup> {
        public ISettingsDefinition Definition { get; private set;}
        /// <summary>
        /// The static field exists once per closed generic type, so each concrete group class has
        /// its own slot, and the last instance constructed is the one that its static accessors
        /// use.
        /// </summary>
        protected static TSettingsGroup instance = null;
        private readonly Dictionary<MemberExpression, string> propertyNames = new Dictionary<MemberExpression, string>();
        public HashSet<string> ChangedProperties = new HashSet<string>();
        public SettingAttribute Info { get; private set; }
        /// <summary>
        /// True while a change callback is queued but has not yet run; changes made in that window
        /// add to ChangedProperties instead of clearing it.
        /// </summary>
        private bool notifyPending = false;

        protected SettingsGroup() {
            instance = (TSettingsGroup)this;
            Info = Utils.GetAttribute<SettingAttribute>(GetType());
        }

        protected virtual bool ShouldNotifyChange() { return true; }

        #region Actions

        public ISettingsGroup Initialize(ISettingsDefinition definition) {
            Definition = definition;
            return this;
        }

        public Hashtable Serialize() {
            return ToHash(true, true);
        }

        public void Deserailize(Hashtable hash) {
            FromHash(hash.ToLowerKeys(), true);
        }

        public void SetToDefault() {
            ResetDefaults();
            // Every hashable field is marked as changed after the reset. notifyPending is cleared
            // first so that a new callback is queued even if one is already waiting.
            List<Pair<HashableFieldAttribute, System.Reflection.MemberInfo>> fields = GetFields();
            foreach (Pair<HashableFieldAttribute, System.Reflection.MemberInfo> field in fields) {
                ChangedProperties.Add(field.First.Name);
            }
            notifyPending = false;
            NotifyPropertyChanged();
        }

        public void LoadFromPrefs() {
            Deserailize(Prefs.Get<Hashtable>(String.Format("{0}.{1}", Definition.SectionName, Name), new Hashtable(), false));
        }

        public void SaveToPrefs() {
            Prefs.Set(String.Format("{0}.{1}", Definition.SectionName, Name), Serialize(), false, true);
        }

        #endregion

        #region Property

        /// <summary>
        /// Reads the HashableField name of the member in the lambda body and caches it per
        /// expression node; a body that is not a member access makes the cast throw.
        /// </summary>
        public string GetPropertyName<TModel, TProperty>(Expression<Func<TModel, TProperty>> property) {
            MemberExpression memberEx = (MemberExpression)property.Body;
            if (propertyNames.ContainsKey(memberEx)) {
                return propertyNames[memberEx];
            }

            propertyNames[memberEx] = Utils.GetAttribute<HashableFieldAttribute>(memberEx.Member).Name;

            return propertyNames[memberEx];
        }

        public void SetProperty<TProperty>(string propertyName, ref TProperty field, TProperty value) {
            // Two nulls count as equal, and a null old value differs from any non-null new one;
            // otherwise the old value's Equals decides. For an int the null checks are false, so
            // setting 3 over 3 does nothing while 3 over 4 is a change.
            bool objDiffers = field == null && value != null || field != null && !field.Equals(value);
            if (objDiffers) {
                if (ShouldNotifyChange()) {
                    Definition.IsDirty = true;
                    if (!notifyPending) {
                        // A fresh change set starts only when no callback is waiting, so several
                        // sets made before it runs are reported together, each name in lowercase.
                        ChangedProperties.Clear();
                    }
                    ChangedProperties.Add(propertyName.ToLowerInvariant());
                    field = value;
                    NotifyPropertyChanged();
                } else {
                    field = value;
                }
            }
        }

        public virtual void NotifyPropertyChanged() {
            if (!notifyPending) {
                notifyPending = true;
                TaskRunner.QueueOnMainThread(()=>{
                    Definition.NotifySettingsSaved(this);
                    notifyPending = false;
                    // Groups declared with NoopChangedEvent publish nothing. Other groups publish
                    // GlobalSettingsChangedEvent and, unless that is their own event type, their
                    // typed event as well.
                    if (typeof(TEvent) != typeof(NoopChangedEvent<TSettingsGroup>)) {
                        GlobalEventManager.QueueEvent(new GlobalSettingsChangedEvent(Name, this));
                        if (typeof(TEvent) != typeof(GlobalSettingsChangedEvent)) {
                            GlobalEventManager.QueueEvent((IEvent)Activator.CreateInstance(typeof(TEvent), new object[] { Name, this }));
                        }
                    }
                });
            }
        }
        #endregion
    }

    #endregion

    #region Manager

    public abstract class SettingsManager<TManager, TDefinition> : SingletonDefault<TManager>, ISettingsManager where TManager : SettingsManager<TManager, TDefinition> where TDefinition : ISettingsDefinition {
        protected SettingsManager() { }

        protected ISettingsDefinition settingsDefinition;

        /// <summary>
        /// The definition is initialized before prefs are loaded, and the initialized event is
        /// queued only after loading finishes.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();

            settingsDefinition = Activator.CreateInstance<TDefinition>();
            settingsDefinition.Initialize();
            settingsDefinition.LoadDeviceSettings();

            // The handler returns true only while a CompleteSync is running.
            Traveler.OnPreTravelBlocked += data => {
                return settingsDefinition.SyncState == SyncSettingsState.CompleteSync;
            };

            GlobalEventManager.QueueEvent(new SettingsManagerInitializedEvent(this));
        }

        public TSettings GetSettings<TSettings>() where TSettings : ISettingsGroup {
            return settingsDefinition.GetSettings<TSettings>();
        }

        public void SetToDefaults(bool wipe) {
            settingsDefinition.SetToDefault(wipe);
        }

        public void SyncSettings(SyncSettingsState syncState, Action<bool> onFinished = null) {
            // The event carries the requested state and is queued for refused syncs too, because
            // the definition reports a refusal through this same callback with false.
            settingsDefinition.SyncSettings(syncState, (success) => { GlobalEventManager.QueueEvent(new SyncCompleteEvent(this, syncState, success)); if (onFinished != null) { onFinished(success); } });
        }
    }

    #endregion

    #region Settings can be added here

    public class TutorialUserSettingsChangedEvent : BaseSettingsChangedEvent<TutorialUserSettings> {
        public TutorialUserSettingsChangedEvent(string name, TutorialUserSettings value) : base(name, value) {}
    }

    [Name("tutorial")]
    [Setting(true)]
    public class TutorialUserSettings : SettingsGroup<TutorialUserSettings, TutorialUserSettingsChangedEvent> {
        [HashableField("step"         , 0, "Step"      )] private int _step;
        [HashableField("stepInGame"   , 0, "StepInGame")] private int _stepInGame;

        #region Properties
        /// <summary>
        /// A set records the change under the lowercased HashableField name, here "step", and
        /// queues both the tutorial and the global change event.
        /// </summary>
        public static int Step       { get { return instance != null ? instance._step : 0; } set { instance.SetProperty(instance.GetPropertyName<TutorialUserSettings, int>(s=>s._step)       , ref instance._step       , value); } }
        public static int StepInGame { get { return instance != null ? instance._stepInGame : 0; } set { instance.SetProperty(instance.GetPropertyName<TutorialUserSettings, int>(s=>s._stepInGame) , ref instance._stepInGame , value); } }
        #endregion
    }

    public class AudioUserSettingsChangedEvent : BaseSettingsChangedEvent<AudioUserSettings> {
        public AudioUserSettingsChangedEvent(string name, AudioUserSettings value) : base(name, value) {}
    }
    #endregion
}
