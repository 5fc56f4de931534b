/*
 * Drives the client's connection to the game server as jobs that either build up or tear down a
 * layered connection state. The state is never stored. GetConnectionState works it out each time
 * from whether global properties, credentials and configuration are held, and from the SFS
 * client's connected, logged-in, user-variables and in-room flags. StartJob makes one job current,
 * and NextStep performs the single action that the job type and the present state call for. The
 * HTTP callbacks in Req and the SFS handlers registered in SetupCallbacks then call NextStep again
 * until the job ends. Only one job is current at a time, and EndJob clears it before running the
 * job's callback, so that callback can start the next job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using UnityEngine;
using TaldaRio.Connection;
using TaldaRio.Extensions;
using Maintenance = TaldaRio.TalsavikConfiguration.Maintenance;
using Sfs2X.Entities.Data;
using AccountKit = TaldaRio.AccountKit;
using TaldaRio.Jobs;
using TaldaRio.FacebookSDK;
using LogCat = TaldaRio.CommonLogCategories;
using XUPorterJSON;
using Facebook.Unity;

namespace TaldaRio {
    public class TalsavikConnection {

        private static readonly LogCat CONN_LOG_CATEGORY = LogCat.Connection;
        private static readonly LogCat PROP_LOG_CATEGORY = LogCat.GlobalProperties;
        
        /// <summary>
        /// Bit flags that the JobType values are built from. NextDisconnectStep tests them with
        /// Has: SFS_ONLY stops a disconnection once the socket is down, keeping credentials and
        /// configuration, and OFFLINE closes the socket without sending a logout first.
        /// </summary>
        private const byte CONNECTION = 1 << 0;
        private const byte RECONNECTION = 1 << 1;
        private const byte DISCONNECTION = 1 << 2;
        private const byte SFS_ONLY = 1 << 3;
        private const byte OFFLINE = 1 << 4;
        
        /// <summary>
        /// Each value is a sum of the flags above. QuickReconnect = 11 = CONNECTION 1 +
        /// RECONNECTION 2 + SFS_ONLY 8; SfsDisconnect = 12 = DISCONNECTION 4 + SFS_ONLY 8;
        /// OfflineDisconnect = 20 = DISCONNECTION 4 + OFFLINE 16; MigrateHost = 3 = CONNECTION +
        /// RECONNECTION. NextStep routes jobs by the whole value, and StartJob passes the type to
        /// ConnectionUI.OpenLoadingPopup.
        /// </summary>
        public enum JobType : byte {
            Connect = 1 /* 000 CON */,
            MigrateHost = 3 /* 010 CON */,
            QuickReconnect = 11 /* 101 CON */,
            Disconnect = 4 /* 100 DIS */,
            SfsDisconnect = 12 /* 108 DIS */,
            OfflineDisconnect = 20 /* 208 DIS */,
        }
        
        /// <summary>
        /// Selects which platform RequestCredentials, Status and ClearToken talk to; ClearAllTokens
        /// walks every value of this enum.
        /// </summary>
        public enum LoginType {
            Facebook,
            GooglePlus,
            AccountKit,
            TalsaVik,
        }

        
        public TalsavikConnection() {
        }

        /// <summary>
        /// Read by the credentials step of every Connect job. Changing it through Retry(LoginType)
        /// or a successful MatchAccount is what switches the account platform.
        /// </summary>
        public TalsavikConnection.LoginType CurrentLoginType { get; private set; }


        /// <summary>
        /// Set from DeepLink.GetCurrent() when a deep link arrives; the Connected step marks it
        /// SentToSFS once the login request has gone out.
        /// </summary>
        public TaldaRio.Connection.DeepLink CurrentDeepLink { get; private set; }

        /// <summary>
        /// Makes GetConnectionState report Disconnected, so the next Connect job fetches global
        /// properties again, and TryRequestGlobalProperties passes the new list to GameController
        /// instead of discarding it.
        /// </summary>
        public void ClearGlobalProperties() {
            hasGlobalProperties = false;
        }

        /// <summary>
        /// Non-null credentials are pushed to GameClient. Assigning null only clears the local
        /// copy, which is enough to drop GetConnectionState back to GlobalProperties and force a
        /// fresh credentials request.
        /// </summary>
        private TalsavikCredentials currentCredentials { get { return _currentCredentials; } set {
                _currentCredentials = value;
                if (value != null) GameClient.Instance.SetCredentials(value);
            }
        }

        /// <summary>
        /// Non-null configurations are pushed to GameClient before it connects. Null clears only
        /// the local copy, dropping GetConnectionState to Credentials so the next Connect job
        /// requests a new configuration.
        /// </summary>
        private TalsavikConfiguration currentConfiguration { get { return _currentConfiguration; } set {
                _currentConfiguration = value;
                if (value != null) GameClient.Instance.SetConfiguration(value);
            }
        }

        /// <summary>
        /// Every assignment notifies GameController, including NextStep re-storing the same job and
        /// EndJob storing null, so it sees each job start, step and end.
        /// </summary>
        private Job? currentJob { get { return _currentJob; }
            set { _currentJob = value; GameController.Instance.OnConnectionJobChanged(); }
        }

        /// <summary>
        /// Set once the first global properties response has been applied; it is the lowest layer
        /// that GetConnectionState checks.
        /// </summary>
        private bool hasGlobalProperties;
        private TalsavikCredentials _currentCredentials;
        private TalsavikConfiguration _currentConfiguration;
        private Job? _currentJob;

        /// <summary>
        /// Sets up SFS listeners and Facebook deep link callback
        /// </summary>
        public void SetupCallbacks() {
            var client = GameClient.Instance;
            FacebookController.OnDeepLinkChanged += OnDeepLinkChanged;

            // These handlers are how a job continues after an asynchronous SFS call. Connect waits
            // for CONNECTION after GameClient.Connect, for LOGIN after SendLogin, and for
            // ROOM_JOIN; disconnections wait for LOGOUT and CONNECTION_LOST. A job started before
            // these are registered stops at its first SFS step.
            client.RegisterServerListener(this, SFSEvent.SOCKET_ERROR, OnSocketError);
            client.RegisterServerListener(this, SFSEvent.CONNECTION, OnConnection);
            client.RegisterServerListener(this, SFSEvent.CONNECTION_LOST, OnConnectionLost);
            client.RegisterServerListener(this, SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            client.RegisterServerListener(this, SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            client.RegisterServerListener(this, SFSEvent.LOGIN, OnLogin);
            client.RegisterServerListener(this, SFSEvent.LOGOUT, OnLogout);
            client.RegisterServerListener(this, SFSEvent.LOGIN_ERROR, OnLoginError);
            client.RegisterServerListener(this, "UserVariablesInitialized", OnUserVariablesInitialized);
            client.RegisterServerListener(this, SFSEvent.ROOM_JOIN, OnRoomJoin);
            client.RegisterServerListener(this, SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
        }

        /// <summary>
        /// True only when every layer is present, up to the client sitting in a room.
        /// </summary>
        public bool IsConnectionReady() {
            return GetConnectionState() == ConnectionState.Ready;
        }

        /// <summary>
        /// The SFS handlers forward to a running job; with none, they either call Retry or only
        /// notify the UI.
        /// </summary>
        public bool HasRunningJob() {
            return _currentJob != null;
        }

        /// <summary>
        /// With force false and properties already held, onSuccess runs at once and no request is
        /// sent. Otherwise a request is always made, but only the first successful response is
        /// handed to GameController and sets hasGlobalProperties. A forced refresh while properties
        /// are held calls onSuccess and discards the new list.
        /// </summary>
        public void TryRequestGlobalProperties(Action onSuccess, Action onError, bool force = false) {
            if (!force && this.hasGlobalProperties) {
                onSuccess();
            } else {
                Req.RequestGlobalProperties(properties => {
                    if(!this.hasGlobalProperties) {
                        this.hasGlobalProperties = true;
                        GameController.Instance.OnReceivedGlobalProperties(properties);
                    }
                    onSuccess();
                }, onError);
            }
        }

        /// <summary>
        /// HTTP and platform requests used by the job steps, by MigrateHost and by
        /// HintConnectionLost; results come back only through the callbacks passed in.
        /// </summary>
        public static class Req {
            /// <summary>
            /// Fetches the global properties list from the game host. An HTTP error, or a body that
            /// does not parse as a JSON array, leads to onError; otherwise onSuccess receives the
            /// parsed ArrayList.
            /// </summary>
            internal static void RequestGlobalProperties(Action<ArrayList> onSuccess, Action onError) {
                PSLog.L(PROP_LOG_CATEGORY, true).Invoke(PSLog.Format(PROP_LOG_CATEGORY, "Requesting global properties"));

                string platformLabel = ProjectSettings.GetPlatformLabel();
                string gameHost = ProjectSettings.GetGameHost();

                // The platform label is lowercased before it becomes the last URL segment, so a
                // label like "ABC" is sent as "abc".
                platformLabel = platformLabel.ToLower();

                var propertyUrl = string.Format("{0}/facebook/game/{1}/deviceProperty/{2}", gameHost, ProjectSettings.GetParentName(), platformLabel);
                PSLog.D(PROP_LOG_CATEGORY, true).Invoke(PSLog.Format(PROP_LOG_CATEGORY, "Properties URL: {0}", propertyUrl));

                PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(propertyUrl, (response) => {
                    if (response.HasError) {
                        PSLog.E(PROP_LOG_CATEGORY, true).Invoke(PSLog.Format(PROP_LOG_CATEGORY, "Global properties error: {0}", response.DisplayError));
                        onError();
                    } else {
                        PSLog.L(PROP_LOG_CATEGORY, true).Invoke(PSLog.Format(PROP_LOG_CATEGORY, "Global properties ok"));
                        // A null result is treated as a parse failure: it is logged with the raw
                        // data and turned into onError.
                        var properties = response.Data.arrayListFromJson();
                        if (properties == null)
                        {
                            PSLog.E(PROP_LOG_CATEGORY, true).Invoke(PSLog.Format(PROP_LOG_CATEGORY, "Error parsing global properties: Data:{0}", response.Data));
                        }
                        if (properties != null) {
                            onSuccess(properties);
                        } else {
                            onError();
                        }
                    }
                }, timeout: 30);
            }
            
            /// <summary>
            /// Reports null when the request fails. Otherwise it reports the response's
            /// "maintenance" value, or false when that key is absent. It uses a timeout of 5,
            /// against 30 for the other requests.
            /// </summary>
            internal static void RequestMaintenanceStatus(Action<bool?> callback) {
                PSLog.L(PROP_LOG_CATEGORY, true).Invoke(PSLog.Format(PROP_LOG_CATEGORY, "Checking for maintenance"));
                
                var url = string.Format("{0}/home/game/{1}/maintenance", GameController.Instance.GameHost, ProjectSettings.GetGameName());
                PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(url, (response) => {
                    if (response.HasError) {
                        PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Maintenance check failed (connection error?)"));
                        callback(null);
                    } else {
                        PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Maintenance check result: {0}", response.Data));
                        var result = response.Data.hashtableFromJson();
                        callback(result.GetOrDefault("maintenance", false).Box());
                    }
                }, timeout: 5);
            }

            /// <summary>
            /// Obtains game credentials for the chosen platform. Each branch tries the platform's
            /// existing session or token first. A null error is sent only when the Facebook token
            /// cannot be obtained, and NextConnectStep shows it as a platform-auth failure; a
            /// non-null error is shown as a credentials failure.
            /// </summary>
            internal static void RequestCredentials(LoginType loginType, Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error?> onError) {
                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Requesting credentials"));
                switch (loginType) {
                    case LoginType.Facebook:
                    FacebookAuthentication.WithLoggedInAccount(token => {
                        FacebookAuthentication.RequestCredentials(token, credentials => {
                            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Facebook credentials ok"));
                            onSuccess(credentials);
                        }, error => {
                            PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Facebook credentials error: {0}", error.DebugText()));
                            onError(error.Box());
                        });
                    }, error => {
                        PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Facebook token error: {0}", error.DebugText()));
                        onError(null);
                    });
                    break;
                    // AccountKit first asks for the current session's status. Only if that fails
                    // does it log in again, using the login method and the email or phone saved in
                    // PlayerPrefs.
                    case LoginType.AccountKit:
                    AccountKitAuthentication.Status(credentials => {
                        PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit status ok"));
                        onSuccess(credentials);
                    }, statusError => {
                        // savedIsPhone is 1 for phone logins. Any other value, including the
                        // default 0 when the key is missing, selects email.
                        var isPhone = PlayerPrefs.GetInt("savedIsPhone", 0);
                        var accountKitLoginType = isPhone == 1 ? AccountKit.LoginType.Phone : AccountKit.LoginType.Email;
                        var savedEmailOrPhone = PlayerPrefs.GetString("savedEmailOrPhone", null);
                        AccountKitAuthentication.Login(accountKitLoginType, savedEmailOrPhone, authCode => {
                                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit login ok"));
                                var username = PlayerPrefs.GetString("savedUsername", null);
                                // When no username is saved and the login was by email, the part
                                // before '@' becomes the username and is persisted; for example,
                                // "x@y" gives "x". Phone logins leave the username null or empty.
                                if (username == null || username == string.Empty) {
                                    if (isPhone == 0) {
                                        var split = savedEmailOrPhone.Split('@');
                                        username = split[0];
                                        PlayerPrefs.SetString("savedUsername", username);
                                        PlayerPrefs.Save();
                                    }
                                }
                                // savedMale maps 1 to "MALE" and 0 to "FEMALE". Anything else,
                                // including the default -1 for a missing key, maps to null.
                                var isMale = PlayerPrefs.GetInt("savedMale", -1);
                                var sex = (isMale == 1 ? "MALE" : isMale == 0 ? "FEMALE" : null);
                                AccountKitAuthentication.RequestCredentials(authCode, username, sex, credentials => {
                                        PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit credentials ok"));
                                        onSuccess(credentials);
                                    }, error => {
                                        PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit credentials error: {0}", error.DebugText()));
                                        onError(error);
                                    });
                            }, error => {
                                PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "AccountKit login error: {0}", error.DebugText()));
                                onError(error);
                            });
                    });
                    break;
                    // Google Plus passes the signed-in account object to the credentials request;
                    // a failure to get the account is passed on to onError as it is.
                    case LoginType.GooglePlus:
                    GPlusAuthentication.WithLoggedInAccount(gpc => {
                        GPlusAuthentication.RequestCredentials(gpc, credentials => {
                            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Google Plus credentials ok"));
                            onSuccess(credentials);
                        }, error => {
                            PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Google Plus credentials error: {0}", error.DebugText()));
                            onError(error.Box());
                        });
                    }, error => {
                        PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Google Plus token error: {0}", error.DebugText()));
                        onError(error);
                    });
                    break;
                    // TalsaVik tries the stored session first. If that fails, Login is attempted
                    // and returns whether it could start at all; when it returns false, the status
                    // error is reported through onError here.
                    case LoginType.TalsaVik:
                    TalsavikAuthentication.Status(credentials => {
                        PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status ok (status)"));
                        onSuccess(credentials);
                    },  statusError => {
                        var loginAttempted = TalsavikAuthentication.Login(credentials => {
                            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik credentials ok (login)"));
                            onSuccess(credentials);
                        }, loginError => {
                            PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik credentials error: {0}", statusError.DebugText()));
                            onError(loginError);
                        });
                        if (!loginAttempted) {
                            PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status error (and no username/password saved): {0}", statusError.DebugText()));
                            onError(statusError);
                        }
                    });
                    break;
                }
            }

            /// <summary>
            /// Fetches the SFS configuration for this device and game version. lastServer, a
            /// host:port hint, comes from the preferred host and port when both are valid (host
            /// non-empty, port above 0). Failing that, it comes from the cached configuration if
            /// that is at most an hour old; otherwise it is left out. An HTTP error gives
            /// onError(null), and a parsed maintenance notice gives onError(maintenance).
            /// </summary>
            internal static void RequestConfiguration(Action<TalsavikConfiguration> onSuccess, Action<Maintenance?> onError, string preferredHost = null, int preferredPort = -1) {
                var addr = string.Format(
                    "{0}/facebook/game/{1}/sfsConfig.xml", GameController.Instance.GameHost, BaseAuthentication.ExtraParams.GameName
                );

                var args = new Dictionary<string, string> { };
                args.Add("device", BaseAuthentication.ExtraParams.Device);
                args.Add("gameVersion", GameClient.Instance.GameVersion.ToString());
                
                if (!string.IsNullOrEmpty(preferredHost) && preferredPort > 0) {
                    args.Add("lastServer", string.Format("{0}:{1}", preferredHost, preferredPort));
                } else {
                    // This local variable shadows the currentConfiguration property: it holds the
                    // copy from LoadCache, not the live configuration.
                    var currentConfiguration = TalsavikConfiguration.LoadCache();
                    if (currentConfiguration != null) {
                        var cacheTime = TimeUtils.DateTimeFromUnixTimestampMilliseconds(((TalsavikConfiguration)currentConfiguration).Timestamp);
                        // The cache age is measured in hours. A cache saved 40 minutes ago gives
                        // 0.67 and is sent as lastServer; one saved 90 minutes ago gives 1.5 and
                        // is skipped.
                        if ((DateTime.UtcNow - cacheTime).TotalHours <= 1) {
                            args.Add("lastServer", string.Format(
                                "{0}:{1}", ((TalsavikConfiguration)currentConfiguration).Host, ((TalsavikConfiguration)currentConfiguration).Port
                            ));
                        }
                    }
                }

                // BuildURL adds the arguments to the address; device and gameVersion are always
                // present.
                addr = addr.BuildURL(args);
                
                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Requesting configuration at {0}", addr));
                PersistentSingleton<HTTPClient, ReuseGameObject>.GetInstance().Get(addr, (response) => {
                        if (response.HasError) {
                            PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Configuration error: {0}", response.DisplayError));
                            onError(null);
                        } else {
                            // Parse yields either a maintenance notice or a configuration, and
                            // Match selects the branch for whichever one it holds.
                            var connectionConfiguration = TalsavikConfiguration.Parse(response.Data);
                            connectionConfiguration.Match(maintenance => {
                                    PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Configuration error: {0}", maintenance.DebugText()));
                                    onError(maintenance);
                                }, configuration => {
                                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Configuration ok"));
                                    onSuccess(configuration);
                                }
                            );
                        }
                }, timeout: 30);
            }
        }

        /// <summary>
        /// Probes the maintenance endpoint after a hint that the link may be down. Only a failed
        /// probe (null) counts as confirmation; a true or false answer means the host is reachable,
        /// and nothing happens. If no job is running and GameClient still believes it is connected,
        /// an OfflineDisconnect tears the state down without a logout and then tells the user the
        /// connection is lost.
        /// </summary>
        public void HintConnectionLost() {
            PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection may be lost"));
            Req.RequestMaintenanceStatus(maintenance => {
                if (maintenance == null) {
                    if (currentJob != null) {
                        PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection has been lost, but a connection job is already running"));
                    } else {
                        if (GameClient.Instance.IsTheoreticallyConnected)
                        {
                            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection lost and the SFS didn't tell us, disconnecting"));
                            StartJob(JobType.OfflineDisconnect, _ => ConnectionUI.NotifyConnectionLost());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// On pause, disconnects fully, and once that job ends reconnects only if the current scene
        /// is not paused. On resume, Retry reconnects unless a job is already running.
        /// </summary>
        public void DisconnectOnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                ForceDisconnect(callback: _ => GameController.Instance.CurrentScene.Map(s => 
                {
                    if (!s.IsPaused) Retry();
                }));
                return;
            }

            Retry();
        }

        /// <summary>
        /// Starts a Connect job only when no job is running; repeated calls while a job runs do
        /// nothing.
        /// </summary>
        public void Retry() {
            if (currentJob == null) {
                StartJob(JobType.Connect);
            }
        }

        /// <summary>
        /// Switching platform drops the credentials so the next Connect requests them for the new
        /// type. If the socket is at least connected (Connected or later, by enum order), a
        /// Disconnect runs first and Retry follows whatever its result is. Otherwise a Connect
        /// starts at once, replacing any running job. The same login type just defers to Retry().
        /// </summary>
        public void Retry(LoginType loginType) {
            if (loginType != CurrentLoginType) {
                CurrentLoginType = loginType;
                currentCredentials = null;
                if (GetConnectionState() >= TalsavikConnection.ConnectionState.Connected) {
                    StartJob(JobType.Disconnect, _ => Retry());
                } else {
                    StartJob(JobType.Connect);
                }
            } else {
                CurrentLoginType = loginType;
                Retry();
            }
        }

        /// <summary>
        /// Moves to another server. It requests a configuration with the target as the preferred
        /// lastServer, disconnects fully, then installs that configuration and runs a MigrateHost
        /// job. Disconnect clears credentials but keeps global properties, so MigrateHost starts at
        /// GlobalProperties, requests credentials, finds the configuration already set and goes
        /// straight to GameClient.Connect. callback gets false if the Disconnect job ends with
        /// false; on a configuration error only ConnectionUI is notified.
        /// </summary>
        public void MigrateHost(HostItem target, Action<bool> callback = null) {
            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Migrating to host {0} ({1})", target.Id, target.Host));
            // A null callback becomes a no-op, so the later calls need no null checks.
            callback = callback ?? (_ => {});
            TalsavikConnection.Req.RequestConfiguration(configuration => {
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Received new configuration"));
                    StartJob(JobType.Disconnect, ok => {
                            if (ok) {
                                currentConfiguration = configuration;
                                StartJob(TalsavikConnection.JobType.MigrateHost, callback);
                            } else {
                                callback(false);
                            }
                    });
                }, maintenance => {
                    ConnectionUI.NotifyConfigurationFailed(maintenance);
                }, target.Host, target.Port
            );
        }

        /// <summary>
        /// Links the signed-in Facebook account to the current Talsavik account through
        /// MatchAccount. onCompleted, when given, reports whether the matching call succeeded, not
        /// whether the reconnection that follows it did.
        /// </summary>
        public void MatchFacebookAccount(Action<bool> onCompleted = null) {
            MatchAccount(LoginType.Facebook, (talsavikToken, onSuccess, onError) => {
                FacebookAuthentication.WithLoggedInAccount(token => {
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Facebook token ok (matching)"));
                    FacebookAuthentication.MatchFacebookAccount(token, talsavikToken, credentials => {
                            onSuccess(credentials);
                            if(onCompleted != null) {
                                onCompleted(true);
                            }
                        }, error => {
                            onError(error);
                            if(onCompleted != null) {
                                onCompleted(false);
                            }
                        });
                }, error => {
                    onError(error);
                    if(onCompleted != null) {
                        onCompleted(false);
                    }
                });
            });
        }

        /// <summary>Handles a successfully obtained Talsavik token, as well as its own platform
        /// authentication token. <see cref="TalsavikConnection.MatchAccount"/></summary>
        public delegate void AccountMatcher(string talsavikToken,
            Action<TalsavikCredentials> onSuccess, Action<TalsavikCredentials.Error> onError);

        /// <summary>
        /// Google Plus counterpart of MatchFacebookAccount. It passes the matcher's callbacks
        /// straight through and has no completion callback.
        /// </summary>
        public void MatchGPlusAccount() {
            MatchAccount(LoginType.GooglePlus, (talsavikToken, onSuccess, onError) => {
                GPlusAuthentication.WithLoggedInAccount(gpc => {
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "GooglePlus token ok (matching)"));
                    GPlusAuthentication.MatchGPlusAccount(gpc, talsavikToken, onSuccess, onError);
                }, error => {
                    onError(error);
                });
            });
        }

        /// Tries to obtain a Talsavik token with the hinted account type, then provides it for the caller to attempt
        /// a match (supplying an arbitrary authentication token from the external platform like facebook access token).
        /// If the match succeeds, then the connection is refreshed for the new account.
        private void MatchAccount(LoginType loginType, AccountMatcher matcher) {
            // Without a Talsavik token in the current credentials, matching is skipped, and no
            // callback or UI notice is raised.
            string talsavikToken = currentCredentials?.TalsavikToken;
            if(string.IsNullOrEmpty(talsavikToken)) {
                PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cannot match account because talsavikToken is null or empty"));
                return;
            }
            // The old login type is saved here because CurrentLoginType changes only after the
            // disconnect, and ClearToken must sign out of the previous platform.
            var prevLoginType = CurrentLoginType;
            matcher(talsavikToken, credentials => {
                // Taken now because the Disconnect job below sets currentConfiguration to null.
                var configuration = currentConfiguration; // server should suggest the same, but we reuse as latest shot
                ClearToken(prevLoginType, () => {
                    StartJob(JobType.Disconnect, ok => {
                        if (ok) {
                            // These three are set only after the Disconnect job has finished,
                            // because that job clears credentials and configuration on its way
                            // down. With global properties, credentials and configuration all
                            // present, the Connect job starts at the Configuration state and goes
                            // straight to GameClient.Connect.
                            CurrentLoginType = loginType;
                            currentCredentials = credentials;
                            currentConfiguration = configuration;
                            StartJob(JobType.Connect, _ => {
                                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Successfully matched account"));
                                Scene.ReloadScene();
                            });
                        } else {
                            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Account matching aborted, reconnecting just in case"));
                            Retry();
                        }
                    });
                });
            }, error => {
                ConnectionUI.NotifyCredentialsFailed(loginType, error);
            });
        }

        /// <summary>
        /// Handles a change of the Facebook deep link. A call for a link that is no longer
        /// FacebookController.DeepLink is dropped, and a null or unchanged link does nothing.
        /// </summary>
        private void OnDeepLinkChanged(Uri oldLink, Uri newLink)
        {
            if (newLink != FacebookController.DeepLink)
            {
                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cancelled outdated deep link activation"));
                return;
            }
            // Link is set to null when signalling that deep link activation must end
            if (newLink != null && !newLink.Equals(oldLink))
            {
                // A running job postpones activation: the same call is re-queued on the main
                // thread with a delay of 5. It repeats until no job runs, or until the link is
                // replaced and the outdated check drops it.
                if (HasRunningJob())
                {
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Connection job already running ({0}), deeplink postponed", currentJob.Value.JobType));
                    TaskRunner.QueueOnMainThread(() => OnDeepLinkChanged(oldLink, newLink), 5);
                    return;
                }

                // When fully Ready, only the SFS layer is dropped and the configuration is kept.
                // Credentials are then cleared, so the Connect job from Retry requests new
                // credentials, reuses the configuration and logs in with CurrentDeepLink set.
                if (IsConnectionReady())
                {
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Reconnecting for deeplink activation: {0}", newLink));
                    StartJob(JobType.SfsDisconnect, _ => {
                        currentCredentials = null;
                        CurrentDeepLink = DeepLink.GetCurrent();
                        Retry();
                    });
                }
                else
                {
                    // In any other state the link is only stored, and the next login picks it up.
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Not connected nor reconnecting, next try will have the deep linking "
                        + "info anyway, let's save the deep link and wait"));
                    CurrentDeepLink = DeepLink.GetCurrent();
                }
            }
        }


        /// <summary>
        ///     Tells whether the account provider is "unavailable", which can happen when the user changes it on a
        ///     different device, then resumes on this one. SFS may presume authentication is made when, in fact, it
        ///     needs to revalidate, which means we have to clear the (stale) authentication token locally. SFS will
        ///     wait for whatever token we have, which may be null and trigger a logout, unless we are careful.
        /// </summary>
        public void Status(Action<bool> callback) {
            // Checks the platform of the current login type.
            Status(CurrentLoginType, callback);
        }
        /// <inheritdoc cref="Status(Action{bool})"/>
        public void Status(LoginType loginType, Action<bool> callback) {
            // Reports true when the platform still has a usable session. Facebook needs both a
            // successful SDK initialisation and IsFacebookReady; the other three map their status
            // callbacks to true or false.
            switch (loginType) {
                case LoginType.Facebook:
                    FacebookAuthentication.WithInitializedSDK(ok =>
                        callback(ok && FacebookAuthentication.IsFacebookReady()));
                    break;
                case LoginType.AccountKit:
                    AccountKitAuthentication.Status(
                            credentials => callback(true),
                            error => callback(false));
                    break;
                case LoginType.GooglePlus:
                    GPlusAuthentication.Status(gpc => callback(true), () => callback(false));
                    break;
                case LoginType.TalsaVik:
                    TalsavikAuthentication.Status(credentials => {
                                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status ok"));
                                callback(true);
                            }, error => {
                                PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik status error: {0}", error.DebugText()));
                                callback(false);
                            });
                    break;
            }
        }

        /// <summary>
        /// Signs out of one platform and then runs callback in every case. Facebook and Google Plus
        /// skip the sign-out when no session exists. AccountKit also deletes savedUsername, so the
        /// next email login derives it again. TalsaVik waits for its logout request and continues
        /// even on error.
        /// </summary>
        private void ClearToken(LoginType loginType, Action callback) {
            switch (loginType) {
                case LoginType.Facebook:
                    if (FacebookAuthentication.IsFacebookReady())
                    {
                        PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cleared facebook token"));
                        FacebookAuthentication.DestroyToken();
                    }
                    callback();
                    break;
                case LoginType.AccountKit:
                    PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cleared AccountKit account"));
                    AccountKitAuthentication.ClearToken();
                    PlayerPrefs.DeleteKey("savedUsername");
                    callback();
                    break;
                case LoginType.GooglePlus:
                    if(GPlusAuthentication.IsConnected()) {
                        PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Cleared Google+ account"));
                        GPlusAuthentication.Disconnect();
                    }
                    callback();
                    break;
                case LoginType.TalsaVik:
                    TalsavikAuthentication.Logout(() => {
                            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik logout ok"));
                            callback();
                        }, error =>  {
                            PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "TalsaVik logout error: {0}", error.DebugText()));
                            callback();
                        });
                    break;

            }
        }

        /// <summary>
        /// Collects every LoginType and clears them one after another.
        /// </summary>
        private void ClearAllTokens(Action callback) {
            var pendingLoginTypes = new List<LoginType>();
            foreach (LoginType loginType in MiscExt.EnumValues(typeof(LoginType))) {
                pendingLoginTypes.Add(loginType);
            }
            ClearTokensFor(pendingLoginTypes, callback);
        }

        /// <summary>
        /// Recursive and sequential. It clears the token for the last entry, removes that entry
        /// only in its ClearToken callback and then recurses, so each platform starts only after
        /// the previous one has finished. The list is consumed in place, and a null or empty list
        /// runs callback immediately.
        /// </summary>
        private void ClearTokensFor(List<LoginType> pendingLoginTypes, Action callback) {
            if (pendingLoginTypes != null && pendingLoginTypes.Count > 0) {
                var loginType = pendingLoginTypes[pendingLoginTypes.Count - 1];
                ClearToken(loginType, () => {
                            if (pendingLoginTypes.Count > 0) { // defensive programming at its best...
                                pendingLoginTypes.RemoveAt(pendingLoginTypes.Count - 1);
                            }
                            ClearTokensFor(pendingLoginTypes, callback);
                        });
            } else {
                callback();
            }
        }
        
        /// <summary>
        /// Starts a Disconnect, or an SfsDisconnect when the flag asks for SFS only, first clearing
        /// every platform token if the flag says so. With GoToLogin set outside the login scene,
        /// input is blocked and the loading popup is suppressed. The login scene (from settings,
        /// falling back to "LoginScene") is then loaded once the job ends, before the caller's
        /// callback runs with the job's result.
        /// </summary>
        public void ForceDisconnect(DisconnectionFlag flag = DisconnectionFlag.None, Action<bool> callback = null) {
            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "ForceDisconnect requested, flag: {0}", flag));
            var willTravelToLogin = false;
            var silent = false;
            if (flag.GoToLogin() && !GameController.Instance.CurrentScene.IsLogin) {
                GameController.GetCurrentScene().BlockInputMutex();
                willTravelToLogin = true;
                silent = true;
            }
            Action<bool> onFinished = result => {
                if(willTravelToLogin) {
                    var sceneName = ProjectSettings.GetInstance().SceneSettings.LoginSceneName;
                    GameController.Instance.CurrentScene.TravelToScene(!string.IsNullOrEmpty(sceneName) ? sceneName : "LoginScene");
                }
                callback?.Invoke(result);
            };
            var jobType = !flag.SfsOnly() ? JobType.Disconnect : JobType.SfsDisconnect;
            if (flag.ClearToken()) {
                ClearAllTokens(() => StartJob(jobType, onFinished, silent));
            } else {
                StartJob(jobType, onFinished, silent);
            }
        }

        /// <summary>
        /// Layers in build-up order, each named after the last step completed. The order matters:
        /// Retry(LoginType) compares with &gt;= Connected to tell whether the socket is open.
        /// </summary>
        private enum ConnectionState {
            Disconnected,
            GlobalProperties,
            Credentials,
            Configuration,
            Connected,
            LoggedIn,
            WaitingRoomJoin,
            Ready,
        }

        /// <summary>
        /// Checks run from the bottom layer up, and the first missing layer decides the state. For
        /// example, with global properties and credentials present but configuration null it
        /// returns Credentials, whatever the SFS client reports.
        /// </summary>
        private ConnectionState GetConnectionState() {
            if (!this.hasGlobalProperties) return ConnectionState.Disconnected;
            if (currentCredentials == null) return ConnectionState.GlobalProperties;
            if (currentConfiguration == null) return ConnectionState.Credentials;
            if (!GameClient.Instance.IsConnected) return ConnectionState.Configuration;
            if (!GameClient.Instance.IsLoggedIn) return ConnectionState.Connected;
            if (!GameClient.Instance.UserVariablesInitialized) return ConnectionState.LoggedIn;
            if (!GameClient.Instance.IsInRoom) return ConnectionState.WaitingRoomJoin;
            return ConnectionState.Ready;
        }

        /// <summary>
        /// Replaces any running job with a new one and performs its first step. A running job first
        /// ends with false, and its callback runs before the new job is stored. The loading popup
        /// opens unless silent is set or the running job already has the same type.
        /// </summary>
        private void StartJob(JobType type, Action<bool> callback = null, bool silent = false) {
            if (!silent && (currentJob == null || currentJob.Value.JobType != type)) {
                // some protection to avoid opening the popup and telling the user the console is blocked
                // while we are quick reconnecting, loading or just connecting
                ConnectionUI.OpenLoadingPopup(type);
            }
            if (currentJob != null) {
                EndJob(false);
            }
            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "StartJob {0}", type));
            // JobId comes from a static counter, which lets NextStep tell stale continuations
            // apart from the current job.
            var job = new Job(type, callback);
            currentJob = job;
            NextStep(job, firstStep: true);
        }
        
        /// <summary>
        /// A value type held in a nullable field. Its identity is JobId alone, so copies of one job
        /// captured in different closures still compare equal.
        /// </summary>
        private struct Job {
            /// <summary>
            /// Shared by all jobs and incremented once per job, so the first job gets 0.
            /// </summary>
            private static long JobIdGen;
            public readonly long JobId;
            public readonly JobType JobType;
            public readonly Action<bool> Callback;

            public Job(JobType type, Action<bool> callback) {
                JobId = JobIdGen++;
                JobType = type;
                // A null callback becomes a no-op, so EndJob and NextStep can invoke it without
                // checks.
                Callback = callback ?? (_ => {});
            }

            public static bool operator ==(Job a, Job b) {
                return a.JobId == b.JobId;
            }
            
            public static bool operator !=(Job a, Job b) {
                return a.JobId != b.JobId;
            }

            public override bool Equals(object obj)
            {
                return obj is Job && JobId == ((Job)obj).JobId;
            }

            /// <summary>
            /// Combines JobId and JobType. Equal jobs share both values, so they hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return JobId.GetHashCode() + JobType.GetHashCode();
            }
        }
        
        /// <summary>
        /// Ends the current job with result. currentJob is cleared before the callback runs, so a
        /// callback that starts another job, as Retry(LoginType) and MigrateHost do, finds no job
        /// to preempt. With no job it only logs.
        /// </summary>
        private void EndJob(bool result) {
            if (currentJob == null) {
                PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "EndJob: no job!"));
                return;
            }
            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "EndJob {0}", currentJob.Value.JobType));
            var job = currentJob;
            currentJob = null;
            job.Value.Callback(result);
        }
        
        /// <summary>
        /// Central dispatcher, called by StartJob and by every asynchronous continuation. If
        /// another job has become current in the meantime, the passed job's callback gets false and
        /// it stops, so a stale continuation does not act on the newer job's state. Otherwise the
        /// job is stored as current and routed by type: Connect and MigrateHost build up, the three
        /// disconnection types tear down, and QuickReconnect waits on SFS.
        /// </summary>
        private void NextStep(Job job, bool firstStep = false) {
            PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "NextStep (job: {0}) reached {1}", job.JobType, GetConnectionState()));
            if (currentJob != null && currentJob.Value != job) {
                PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Inconsistent connection jobs, running:{0} current:{1}",
                    job.JobType, currentJob.Value.JobType));
                job.Callback(false);
                return;
            }
            currentJob = job;
            switch (job.JobType) {
                case JobType.Connect:
                case JobType.MigrateHost:
                    NextConnectStep(job, firstStep);
                    break;
                case JobType.Disconnect:
                case JobType.SfsDisconnect:
                case JobType.OfflineDisconnect:
                    NextDisconnectStep(job, firstStep);
                    break;
                case JobType.QuickReconnect:
                    NextQuickReconnectStep(job, firstStep);
                    break;
            }
        }

        /// <summary>
        /// Performs one build-up step per call, chosen by the lowest missing layer. The HTTP steps
        /// call NextStep from their success callbacks; the socket, login and room steps wait for
        /// the SFS handlers. Any failure notifies ConnectionUI and ends the job with false. From a
        /// fresh start the order is: global properties, credentials, configuration, socket connect,
        /// login, then room join, reaching Ready and EndJob(true).
        /// </summary>
        private void NextConnectStep(Job job, bool firstStep) {
            switch (GetConnectionState()) {
                case ConnectionState.Disconnected:
                        TryRequestGlobalProperties(() => NextStep(job), () => {
                            ConnectionUI.NotifyNetworkError();
                            EndJob(false);
                        });
                    break;
                case ConnectionState.GlobalProperties:
                    Req.RequestCredentials(this.CurrentLoginType, credentials => {
                            this.currentCredentials = credentials;
                            NextStep(job);
                        }, error => {
                            // A null error comes from a platform token failure and is shown as a
                            // platform-auth problem; a non-null one is a credentials error.
                            if (error != null) {
                                ConnectionUI.NotifyCredentialsFailed(this.CurrentLoginType, (TalsavikCredentials.Error)error);
                            } else {
                                ConnectionUI.NotifyPlatformAuthFailed(this.CurrentLoginType);
                            }
                            EndJob(false);
                        }
                    );
                    break;
                case ConnectionState.Credentials:
                    Req.RequestConfiguration(configuration => {
                            this.currentConfiguration = configuration;
                            NextStep(job);
                        }, error => {
                            ConnectionUI.NotifyConfigurationFailed(error);
                            EndJob(false);
                        }
                    );
                    break;
                case ConnectionState.Configuration:
                    // No NextStep here; OnConnection resumes the job when SFS reports the
                    // connection result.
                    GameClient.Instance.Connect();
                    break;
                case ConnectionState.Connected:
                    // The configuration is cached only after the socket has connected, so
                    // RequestConfiguration's lastServer hint names a server that accepted a
                    // connection.
                    currentConfiguration.SaveCache();
                    // A sent login waits for OnLogin or OnLoginError. The deep link is marked sent
                    // as soon as the request leaves.
                    if(GameClient.Instance.SendLogin()) {
                        if (this.CurrentDeepLink != null)
                        {
                            this.CurrentDeepLink.SentToSFS = true;
                        }
                    } else {
                        PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Could not send login request, (connection error?)"));
                        ConnectionUI.NotifyNetworkError();
                        EndJob(false);
                    }
                    break;
                case ConnectionState.LoggedIn:
                    // nothing to do, step is forwarded by UserVariablesInitialized SFS response
                    break;
                case ConnectionState.WaitingRoomJoin:
                    // nothing to do, step is forwarded by RoomJoin or RoomJoinError SFS response
                    break;
                case ConnectionState.Ready:
                    ConnectionUI.JobFinished();
                    EndJob(true);
                    break;
            }
        }

        /// <summary>
        /// Performs one tear-down step per call, working down the layers; global properties are
        /// never cleared here. Tracing a Disconnect from Ready: SendLogout, OnLogout resumes at
        /// Connected, the socket is closed, OnConnectionLost resumes at Configuration,
        /// configuration and then credentials are cleared, and GlobalProperties ends the job with
        /// true.
        /// </summary>
        private void NextDisconnectStep(Job job, bool firstStep) {
            switch (GetConnectionState()) {
                // Both states count as fully down, because global properties are kept across
                // disconnections.
                case ConnectionState.Disconnected:
                case ConnectionState.GlobalProperties:
                    ConnectionUI.JobFinished();
                    EndJob(true);
                    break;
                case ConnectionState.Credentials:
                    // SFS_ONLY jobs finish here, keeping credentials and configuration for a later
                    // Connect.
                    if(job.JobType.Has(SFS_ONLY)) { goto case ConnectionState.Disconnected; }
                    currentCredentials = null;
                    NextStep(job);
                    break;
                case ConnectionState.Configuration:
                    if (job.JobType.Has(SFS_ONLY)) {
                        goto case ConnectionState.Disconnected;
                    }
                    currentConfiguration = null;
                    NextStep(job);
                    break;
                case ConnectionState.Connected:
                    // Closes the socket and waits for OnConnectionLost to resume the job.
                    GameClient.Instance.Disconnect();
                    break;
                case ConnectionState.LoggedIn:
                case ConnectionState.WaitingRoomJoin:
                case ConnectionState.Ready:
                    if (job.JobType.Has(OFFLINE)) {
                        goto case ConnectionState.Connected;
                    }
                    // A sent logout waits for OnLogout; if sending fails, the socket is closed
                    // directly.
                    if (!GameClient.Instance.SendLogout()) {
                        PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Could not logout, disconnecting anyway"));
                        goto case ConnectionState.Connected;
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Started by OnConnectionRetry while SFS retries the socket. On the first step, if not
        /// already Ready, it schedules AbortReconnection after GetReconnectionSeconds; the JobId
        /// check keeps that timer from aborting a newer job. Any later step, driven by
        /// OnConnectionResume or OnConnectionLost, ends the job: with true when Ready, otherwise
        /// with false and a connection-lost notice.
        /// </summary>
        private void NextQuickReconnectStep(Job job, bool firstStep) {
            var state = GetConnectionState();
            if (state != ConnectionState.Ready) {
                if (firstStep) {
                    TaskRunner.QueueOnMainThread(() => {
                        if (currentJob != null && currentJob.Value.JobId == job.JobId) {
                            GameClient.Instance.AbortReconnection();
                        }
                    }, (float)GameClient.Instance.GetReconnectionSeconds());
                } else {
                    ConnectionUI.NotifyConnectionLost();
                    EndJob(false);
                }
            } else {
                ConnectionUI.JobFinished();
                EndJob(true);
            }
        }

        private void OnSocketError(ServerCommand cmd) {
        }

        /// <summary>
        /// On success the running job continues, or a Connect starts if none is running. On failure
        /// the configuration is dropped so the next attempt fetches a new one. Then either the
        /// running job ends with false, or an OfflineDisconnect clears the remaining credentials
        /// before the network error is shown.
        /// </summary>
        private void OnConnection(ServerCommand cmd) {
            var parameters = cmd.SmartFoxEvent.Params;
            // Success must be the boolean true; a missing key counts as failure.
            if (parameters.Contains("success") && parameters["success"].Equals(true)) {
                if (currentJob != null) {
                    // there is a running connection job (again: could be Connect or Quick Reconnect)
                    NextStep(currentJob.Value);
                } else {
                    Retry();
                }
            } else {
                PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Connection error"));
                currentConfiguration = null;
                if (currentJob != null) {
                    ConnectionUI.NotifyNetworkError();
                    EndJob(false);
                } else {
                    StartJob(JobType.OfflineDisconnect, _ => ConnectionUI.NotifyNetworkError());
                }
            }
        }

        /// <summary>
        /// A running job is resumed and re-evaluates the state: a disconnection job closes its next
        /// layer, and QuickReconnect ends. With no job running, the loss was unexpected and only
        /// the UI is told.
        /// </summary>
        private void OnConnectionLost(ServerCommand cmd) {
            if (currentJob != null) {
                NextStep(currentJob.Value);
            } else {
                ConnectionUI.NotifyConnectionLost();
            }
        }

        /// <summary>
        /// Preempts any running job, which ends with false.
        /// </summary>
        private void OnConnectionRetry(ServerCommand cmd) {
            StartJob(JobType.QuickReconnect);
        }

        /// <summary>
        /// Resumes the QuickReconnect job, whose next step ends it depending on whether the state
        /// is Ready.
        /// </summary>
        private void OnConnectionResume(ServerCommand cmd) {
            if (currentJob != null) {
                NextStep(currentJob.Value);
            } else {
                PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "We got a ConnectionResume, but we didn't know we were in a quick " +
                                             "reconnection!"));
            }
        }

        /// <summary>
        /// Reads minDeviceGameVersion from the login response. A value above this client's
        /// GameVersion, for example 120 against 118, shows the old-version notice and disconnects
        /// instead of continuing the job. Otherwise the running job continues, or Retry starts one
        /// if none runs.
        /// </summary>
        private void OnLogin(ServerCommand cmd) {
            var data = cmd.SmartFoxEvent.Params["data"] as ISFSObject;
            var minDeviceGameVersion = data.GetInt("minDeviceGameVersion");

            if (minDeviceGameVersion > GameClient.Instance.GameVersion) {
                ConnectionUI.NotifyOldVersion();
                ForceDisconnect();
            } else {
                if (currentJob != null) {
                    // there is a running connection job
                    NextStep(currentJob.Value);
                } else {
                    Retry();
                }
            }
        }

        /// <summary>
        /// Resumes a disconnection job, which then closes the socket. A logout with no job running
        /// is treated as a lost connection.
        /// </summary>
        private void OnLogout(ServerCommand cmd) {
            if (currentJob != null) {
                // there is a running connection job
                NextStep(currentJob.Value);
            } else {
                ConnectionUI.NotifyConnectionLost();
            }
        }

        /// <summary>
        /// Tears the connection down fully first, then reports the SFS error code from the captured
        /// event once the Disconnect job ends.
        /// </summary>
        private void OnLoginError(ServerCommand cmd) {
            StartJob(JobType.Disconnect, _ => {
                var errorCode = (short)cmd.SmartFoxEvent.Params["errorCode"];
                var errorMessage = (string)cmd.SmartFoxEvent.Params["errorMessage"];
                PSLog.E(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "SFS Login error[{0}]: {1}", errorCode, errorMessage));
                ConnectionUI.NotifySFSLoginError(errorCode);
            });

        }

        /// <summary>
        /// Answers with the client-ready request and does not call NextStep; the Connect job moves
        /// on when the room join arrives. If the request cannot be sent, the client disconnects and
        /// goes to the login scene.
        /// </summary>
        private void OnUserVariablesInitialized(ServerCommand cmd) {
            if (!GameClient.Instance.RequestClientReady()) {
                PSLog.W(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Could not send lobby.clientready!"));
                ForceDisconnect(DisconnectionFlag.GoToLogin);
            } else {
                PSLog.L(CONN_LOG_CATEGORY, true).Invoke(PSLog.Format(CONN_LOG_CATEGORY, "Sent client ready"));
            }
        }

        /// <summary>
        /// Resumes the job, which reaches Ready once IsInRoom is true.
        /// </summary>
        private void OnRoomJoin(ServerCommand cmd) {
            if (currentJob != null) {
                NextStep(currentJob.Value);
            }
        }

        /// <summary>
        /// Also resumes the job. If the client is still not in a room, NextConnectStep stays at
        /// WaitingRoomJoin and does nothing, so the job keeps running.
        /// </summary>
        private void OnRoomJoinError(ServerCommand cmd) {
            if (currentJob != null) {
                NextStep(currentJob.Value);
            }
        }
    }
}
