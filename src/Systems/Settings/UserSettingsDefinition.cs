/*
 * Defines the user settings section, adding tutorial and audio groups to the groups the base class
 * sets up, and keeps them in step with remote user prefs. In a complete sync, remote prefs are
 * downloaded and their metadata nonce is compared with the local one. If the nonces match, nothing
 * changes. If local metadata is older, remote values replace local ones and are saved to the
 * device; otherwise local values are uploaded. A save-only sync skips the download and uploads
 * only when the settings are dirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Helpers;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio.Settings
{
    public class UserSettingsDefinition : SettingsDefinition<UserSettingsMetaData>
    {
        #region Fields and Properties
        public const string USER_SETTINGS_SECTION = "user.config";
        public override string SectionName
        {
            get { return USER_SETTINGS_SECTION; }
        }

        protected override Dictionary<Type, ISettingsGroup> InitializeSettings()
        {
            // Each extra group is created by reflection and bound to this definition through
            // Initialize before the merge.
            return base.InitializeSettings().Merge(new Dictionary<Type, ISettingsGroup>()
            {
                {typeof(TutorialUserSettings), ((TutorialUserSettings)Activator.CreateInstance(typeof(TutorialUserSettings))).Initialize(this)},
                {typeof(AudioUserSettings), ((AudioUserSettings)Activator.CreateInstance(typeof(AudioUserSettings))).Initialize(this)}
            });
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Device settings are saved before the upload, so local state persists even if the post
        /// fails. When nothing is dirty, success is reported without a network call.
        /// </summary>
        protected virtual void SaveRemoteSettings(Action<bool> onFinished)
        {
            if (IsDirty)
            {
                SaveDeviceSettings();

                UserConfigApiRequests.PostUserPrefs(delegate(string sucess)
                {
                    PSLog.L(CommonLogCategories.UserSettings, true)(PSLog.Format(CommonLogCategories.UserSettings, "Remote user settings updated."));
                    onFinished(true);
                },
                delegate(string error)
                {
                    PSLog.E(CommonLogCategories.UserSettings, true)(PSLog.Format(CommonLogCategories.UserSettings, "Failed to upload user prefs: {0}", error));
                    onFinished(false);
                }, Serialize(true));
            }
            else
            {
                onFinished(true);
            }
        }
        #endregion
        #region SettingsDefinition Members
        protected override void StartSync(SyncSettingsState syncState, Action<SyncSettingsState, bool> onFinished)
        {
            PSLog.EnableLogCat(CommonLogCategories.UserSettings);
            switch(syncState)
            {
                case SyncSettingsState.CompleteSync:
                    UserConfigApiRequests.GetUserPrefs(delegate(Hashtable userPrefs)
                    {
                        // Metadata may arrive as a nested hash or as a JSON string under the same
                        // key. A missing key falls back to "{}", and CreateOrNull can still yield
                        // null.
                        var meta = Hashable.CreateOrNull<UserSettingsMetaData>(userPrefs.GetHash(metaData.Name) ?? userPrefs.Get<string>(metaData.Name, "{}").FromJSONString());

                        // Matching nonces mean both sides hold the same revision.
                        if (meta != null && metaData.Nounce == meta.Nounce)
                        {
                            PSLog.L(CommonLogCategories.UserSettings, true)(PSLog.Format(CommonLogCategories.UserSettings, "Remote settings in sync, no actions taken."));
                            onFinished(syncState, true);
                        }
                        else if (metaData.IsOlderThen(meta))
                        {
                            PSLog.L(CommonLogCategories.UserSettings, true)(PSLog.Format(CommonLogCategories.UserSettings, "Remote settings newer, updating to local settings."));

                            metaData.CopyFrom(meta);
                            
                            foreach(var pair in userSettings)
                            {
                                // Groups are read with the same two-format lookup as the metadata.
                                pair.Value.Deserailize(userPrefs.GetHash(pair.Value.Name) ?? userPrefs.Get<string>(pair.Value.Name, "{}").FromJSONString());
                            }

                            // Cleared before saving, so the values just downloaded are not seen as
                            // changes that still need uploading.
                            IsDirty = false;

                            SaveDeviceSettings();
                            
                            onFinished(syncState, true);
                        }
                        else
                        {
                            PSLog.L(CommonLogCategories.UserSettings, true)(PSLog.Format(CommonLogCategories.UserSettings, "Local settings newer, updating to remote settings."));
                            // Marking dirty makes SaveRemoteSettings upload instead of returning
                            // success at once.
                            IsDirty = true;
                            SaveRemoteSettings((bool sucess) =>
                            {
                                onFinished(syncState, sucess);
                            });
                        }
                        
                    },
                    delegate(string error)
                    {
                        PSLog.E(CommonLogCategories.UserSettings, true)(PSLog.Format(CommonLogCategories.UserSettings, "Failed to download user prefs: {0}", error));
                        // A failed download reports failure and leaves local settings untouched.
                        onFinished(syncState, false);
                    });
                    break;
                case SyncSettingsState.SaveOnly:
                    // A save-only sync never downloads, so a newer remote copy is not checked
                    // here.
                    SaveRemoteSettings((bool sucess) =>
                    {
                        onFinished(syncState, sucess);
                    });
                    break;
            }
        }
        #endregion
    }

}
