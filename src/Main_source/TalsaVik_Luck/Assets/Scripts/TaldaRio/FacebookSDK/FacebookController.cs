/*
 * Wraps the Facebook SDK, reached through FBWrapper, for the game: SDK setup, login with read or
 * publish permissions, Graph API calls, deep links, friend invitations and sharing. Init sets up
 * the SDK and, once it finishes, activates the app and reads the app link; each resume from pause
 * reads the link again. Login always fetches the app's namespace before it notifies the game
 * server and then the caller. Static state (Namespace, GameName, DeepLink, DeepLinkArgs) is shared
 * between the instance and the static posting helpers. The helpers reach the instance through the
 * GameController singleton's FBController and need the player to be logged in; most also need
 * Namespace, which only RequestFacebookAppInfo sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FacebookDK = Facebook.Unity;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK.MiniJSON;
using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;

namespace TaldaRio.FacebookSDK
{
  public class FacebookController : MonoBehaviour
  {
    public const string GAME_CONF_FB_PROP = "game.conf.fb";
    /// <summary>
    /// The {0} in these two formats is filled by GetPermissionsKey, so a read scope is looked up as
    /// "game.conf.fb.permissions.read.scope" and a publish flag as
    /// "game.conf.fb.permissions.publish.enable".
    /// </summary>
    public const string GAME_CONF_FB_PERM_SCOPE_PROP = "game.conf.fb.permissions.{0}.scope";
    public const string GAME_CONF_FB_PERM_ENABLE_PROP = "game.conf.fb.permissions.{0}.enable";
    public const string PERM_KEY_READ = "read";
    public const string PERM_KEY_PUBLISH = "publish";
    public delegate void PlayerLoggedInFacebookEventHandler();
    public delegate void OnDeepLinkChangedDelegate(Uri old, Uri newLink);

    /// <summary>
    /// Backing delegate for PlayerHasLoggedInFacebook; OnLoggedIn invokes it after checking it for
    /// null.
    /// </summary>
    private PlayerLoggedInFacebookEventHandler onPlayerLoggedInFacebookEvent;
    public event PlayerLoggedInFacebookEventHandler PlayerHasLoggedInFacebook
    {
      // Synchronized on these instance accessors takes a lock on the controller, so adding and
      // removing handlers from different threads cannot interleave.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { onPlayerLoggedInFacebookEvent += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { onPlayerLoggedInFacebookEvent -= value; }
    }

    /// <summary>
    /// Static, so subscribers stay registered regardless of which controller instance reads the
    /// link; ParseDeepLink raises it with the previous and the new Uri.
    /// </summary>
    private static OnDeepLinkChangedDelegate onDeepLinkChanged;
    public static event OnDeepLinkChangedDelegate OnDeepLinkChanged
    {
      // On static accessors, Synchronized locks on the type rather than on an instance.
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      add { onDeepLinkChanged += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      remove { onDeepLinkChanged -= value; }
    }

    #region Properties
    /// <summary>
    /// Set to true when SendInvitation starts. It goes back to false when the success popup is
    /// destroyed, or at once when the request fails or is cancelled.
    /// </summary>
    public bool isSendingInvitation = false;
    /// <summary>
    /// Filled from the Graph response in RequestFacebookAppInfo; PostFeed,
    /// PostFeedWithoutCustomPopup, PostOpenGraphStory and PostFeedWithPermission do nothing while
    /// it is empty.
    /// </summary>
    public static string Namespace { get; private set; }
    /// <summary>
    /// Set only on the first, uninitialized path of Init; it is used to build the logo URL and the
    /// share text.
    /// </summary>
    public static string GameName { get; private set; }

    // SDK Lib Settings
    public static bool IsInitialized { get { return FBWrapper.IsInitialized; } }
    public static bool IsLoggedIn { get { return FBWrapper.IsLoggedIn; } }
    public static string AppId { get { return ProjectSettings.GetFacebookAppId(); } }
    public static string UserId { get { return FBWrapper.UserId; } }
    public static string AccessToken { get { return FBWrapper.TokenString; } }

    private string graphAPIVersion;

    /// <summary>
    /// The last app link seen. ParseDeepLink compares new links against it, so the same link is not
    /// processed twice.
    /// </summary>
    public static Uri DeepLink { get; private set; }
    public static Dictionary<string, string> DeepLinkArgs { get; private set; }
    #endregion

    public static string GetPermissionsKey(bool read)
    {
      return read ? PERM_KEY_READ : PERM_KEY_PUBLISH;
    }

    /// <summary>
    /// Reads the configured scope for read or publish permissions; an empty string is returned when
    /// the global key is missing.
    /// </summary>
    public static string GetPermissionsScope(
      bool read)
    {
      return GameController.GetGlobalString(
        string.Format(
          GAME_CONF_FB_PERM_SCOPE_PROP,
          GetPermissionsKey(read)),
        string.Empty);
    }

    /// <summary>
    /// Feature switch per permission kind; it defaults to false when the global flag is absent.
    /// </summary>
    public static bool ArePermissionsEnabled(bool read)
    {
      return GameController.GetGlobalFlag(
        string.Format(
          GAME_CONF_FB_PERM_ENABLE_PROP,
          GetPermissionsKey(read)),
        false);
    }

    /// <summary>
    /// If the SDK is already initialized, only ActivateApp runs and onComplete is not invoked.
    /// Otherwise the game name and Graph API version are read from project settings before
    /// FBWrapper.Init. ParseDeepLink is also passed as the onLogout handler.
    /// </summary>
    public void Init(Action onComplete, string appId, string authResponse = null)
    {
      if (IsInitialized)
      {
        FBWrapper.ActivateApp();
      }
      else
      {
        GameName = ProjectSettings.GetGameName();

        // Must be assigned before Init so the SDK uses the project's Graph API version from the
        // start.
        FBWrapper.GraphApiVersion = ProjectSettings.GetFacebookGraphAPIVersion();

        FBWrapper.Init(
          appId: appId,
          cookie: FBSettingsWrapper.Cookie,
          logging: FBSettingsWrapper.Logging,
          status: FBSettingsWrapper.Status,
          xfbml: FBSettingsWrapper.Xfbml,
          frictionlessRequests: FBSettingsWrapper.FrictionlessRequests,
          authResponse: authResponse,
          cultureCode: Locales.GetInstance().LocaleCultureCode,
          hideUnityDelegate: (hide) => { },
          onInitComplete: () =>
          {
            Logger.GetInstance().RegisterCallback();
            // The init callback fires even if the SDK did not become initialized. In that case
            // activation and link parsing are skipped, but onComplete still runs.
            if (IsInitialized)
            {
              FBWrapper.ActivateApp();
              ParseDeepLink();
            }

            onComplete();
          },
          onLogout: ParseDeepLink
        );
      }
    }

    /// <summary>
    /// Unity calls this with false when the app resumes. Reading the app link again picks up links
    /// that brought an already running app to the front.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
      if (IsInitialized && pauseStatus == false)
      {
        ParseDeepLink();
      }
    }

    /// <summary>
    /// A null callback is replaced by a no-op. Without an access token it fails at once. Otherwise
    /// it issues a GET on the app id and accepts the result only when "namespace" is present and is
    /// a string, storing it in Namespace. Every exit reports through the callback exactly once.
    /// </summary>
    public void RequestFacebookAppInfo(Action<bool> Callback)
    {
      Callback = Callback ?? delegate(bool _) { };
      
      IDictionary<string, string> formData = new Dictionary<string, string>();

      if (string.IsNullOrEmpty(AccessToken))
      {
        PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "RequestFacebookAppInfo failed because access token is empty"));
        Callback(false);
        return;
      }

      FBWrapper.API(AppId, FacebookDK.HttpMethod.GET, result =>
      {
        if (!string.IsNullOrEmpty(result.Error))
        {
          PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "RequestFacebookAppInfo failed with HTTP Error {0}", result.Error));
          Callback(false);
          return;
        }

        object value;
        // A missing key and a non-string value are both treated as failure, so Namespace never
        // holds anything but a string.
        if (!result.ResultDictionary.TryGetValue("namespace", out value) || !(value is string))
        {
          PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "RequestFacebookAppInfo missing namespace, RawResult:{0}", result.RawResult));
          Callback(false);
          return;
        }

        Namespace = (value as string);
        Callback(true);
      }, formData);
    }

    /// <summary>
    /// Only the arguments are dropped. DeepLink keeps its value, so the same link arriving again
    /// will not be parsed or announced again.
    /// </summary>
    public static void ClearDeepLinkData()
    {
      DeepLinkArgs = null;
    }

    /// <summary>
    /// Asks the SDK for the app link asynchronously and acts only on a non-null link that differs
    /// from DeepLink. The preferred source is the JSON in the "al_applink_data" query argument,
    /// turned into a string dictionary. If that yields nothing, the link's plain query arguments
    /// are used, so "…?ref=bonus" gives {ref: bonus}. Subscribers are notified after DeepLinkArgs
    /// is set.
    /// </summary>
    private void ParseDeepLink()
    {
      FBWrapper.GetAppLink(deepLink =>
      {
        if (deepLink != null && deepLink != DeepLink)
        {
          // Captured before DeepLink is overwritten so that subscribers receive both the old and
          // the new value.
          Uri old = DeepLink;
          DeepLink = deepLink;

          string dataJson =
            DeepLink
            .NullChain(link => UriUtils.TryParseQueryArgs(link, true))
            .NullChain(args => args.GetOrDefault("al_applink_data"));

          DeepLinkArgs = dataJson
            .NullChain(json => json.FromJSONString())
            .NullChain(data => data.ToDictionary<string, string>());

          if (DeepLinkArgs == null)
          {
            DeepLinkArgs = DeepLink
              .NullChain(link => UriUtils.TryParseQueryArgs(link, true));
          }

          PSLog.L(CommonLogCategories.FacebookDeepLink).Invoke(PSLog.Format(CommonLogCategories.FacebookDeepLink, "Processing deep link: {0},  args: {1}", DeepLink, Json.Serialize(DeepLinkArgs)));

          if (onDeepLinkChanged != null)
          {
            onDeepLinkChanged(old, DeepLink);
          }
        }
      });
    }

    /// <summary>
    /// Chooses read or publish login from the flag, with the scope split on commas. Whatever the
    /// login outcome, even an error or cancel, the namespace is requested next. The server command
    /// is queued only if that request succeeds. The caller's callback runs last in both cases, with
    /// the original login result.
    /// </summary>
    public void Login(string scope, bool read, FacebookDK.FacebookDelegate<FacebookDK.ILoginResult> callback = null)
    {
      Action<FacebookDK.ILoginResult> onLoginComplete = (result) =>
      {
        RequestFacebookAppInfo((ok) =>
        {
          if (ok)
          {
            // The server receives the login error and raw result exactly as the SDK reported them,
            // even when login failed.
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.AddServerCommand(new ServerCommand("OnFacebookLoginComplete",
              SmartFoxHelpers.CreateBaseEvent("Event",
              new Hashtable { { "error", result.Error }, { "text", result.RawResult } })));
          }
          else
          {
            PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Couldn't get app info, aborting login"));
          }

          if (callback != null) callback(result);
        });
      };

      if(read)
      {
        FBWrapper.LogInWithReadPermissions(SplitScope(scope), (result) =>
        {
          onLoginComplete(result);
        });
      }
      else
      {
        FBWrapper.LogInWithPublishPermissions(SplitScope(scope), (result) =>
        {
          onLoginComplete(result);
        });
      }
    }

    public void Logout()
    {
      FBWrapper.LogOut();
    }

    /// <summary>
    /// If a session already exists, the logged-in event is raised. Otherwise a read-permission
    /// login is started with the project's configured login permissions, and LoginCallback handles
    /// the result.
    /// </summary>
    private void OnInitComplete()
    {
      PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Facebook init complete."));

      if (IsLoggedIn)
      {
        OnLoggedIn();
      }
      else
      {
        ProjectSettings settings = ProjectSettings.GetInstance();

        Login(settings.FacebookSettings.LoginPermissions, true, LoginCallback);
      }
    }

    private void LoginCallback(FacebookDK.ILoginResult result)
    {
      // Checks the SDK's logged-in state rather than the result, so a cancelled or failed login
      // raises no event.
      if (IsLoggedIn) OnLoggedIn();
    }

    private void OnLoggedIn()
    {
      PSLog.L(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Logged in. ID:{0}", UserId));

      if (onPlayerLoggedInFacebookEvent != null) onPlayerLoggedInFacebookEvent();
    }

    /// <summary>
    /// Errors are logged here, but the result is still handed to the callback, so callers must
    /// check result.Error themselves.
    /// </summary>
    public void API(string query, FacebookDK.HttpMethod method, FacebookDK.FacebookDelegate<FacebookDK.IGraphResult> callback = null, Dictionary<string, string> formData = null)
    {
      FBWrapper.API(query, method, (result) =>
      {
        if (!string.IsNullOrEmpty(result.Error))
        {
          PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "API request ({0}) '{1}' failed with error '{2}'", method, query, result.Error));
        }

        if (callback != null) callback(result);
      }, formData);
    }

    public void API_Me(string query, FacebookDK.HttpMethod method, FacebookDK.FacebookDelegate<FacebookDK.IGraphResult> callback = null, Dictionary<string, string> formData = null)
    {
      // For example, query "scores" becomes the path "me/scores".
      API(string.Format("me/{0}", query), method, callback, formData);
    }

    public void API_User(string userId, string query, FacebookDK.HttpMethod method, FacebookDK.FacebookDelegate<FacebookDK.IGraphResult> callback = null, Dictionary<string, string> formData = null)
    {
      // For example, userId "123" with query "picture" becomes "123/picture".
      API(string.Format("{0}/{1}", userId, query), method, callback, formData);
    }

    /// <summary>
    /// Splits on commas and drops empty entries, so "email,,user_friends" gives [email,
    /// user_friends]. Entries are not trimmed, so "a, b" yields " b", and a null scope throws.
    /// </summary>
    public List<string> SplitScope(string scope)
    {
      List<string> permissions = new List<string>();
      permissions.AddRange(scope.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
      return permissions;
    }

    /// <summary>
    /// Returns true as soon as any permission has no stored reminder key in PlayerPrefs. An empty
    /// scope returns false, so the prompt is skipped.
    /// </summary>
    public bool ShouldAskForPermission(string scope)
    {
      List<string> permissions = SplitScope(scope);
      bool ask = false;
      foreach (string permission in permissions)
      {
        if (!PlayerPrefs.HasKey(string.Format("facebook.reminder.permissions.{0}", permission)))
        {
          ask = true;
          break;
        }
      }
      return ask;
    }

    /// <summary>
    /// Stores one PlayerPrefs key per permission, the same key ShouldAskForPermission checks, so
    /// later prompts for these permissions are skipped.
    /// </summary>
    public void RememberScopePermission(string scope)
    {
      List<string> permissions = SplitScope(scope);
      foreach (string permission in permissions)
      {
        PlayerPrefs.SetInt(string.Format("facebook.reminder.permissions.{0}", permission), 1);
      }
    }

    /// <summary>
    /// Appends the requested permissions to the project's login permissions, keeping order and
    /// skipping ones already present. Global "email,public_profile" merged with
    /// "public_profile,user_friends" gives "email,public_profile,user_friends".
    /// </summary>
    public string MergeScope(string scope)
    {
      ProjectSettings settings = ProjectSettings.GetInstance();
      List<string> globalList = SplitScope(settings.FacebookSettings.LoginPermissions);
      List<string> tempList = SplitScope(scope);

      foreach (string s in tempList)
      {
        if (!globalList.Contains(s)) globalList.Add(s);
      }
      return string.Join(",", globalList.ToArray());
    }

    /// <summary>
    /// Runs synchronously and answers through the callback. The answer is true only when the SDK
    /// has a permission list and it contains every requested permission; with no list it is false.
    /// An empty scope with a list present is true.
    /// </summary>
    public void CheckScope(string scope, bool read, Action<bool, List<string>> result)
    {
      bool response = true;
      List<string> permissions = SplitScope(scope);
      if (FBWrapper.Permissions != null)
      {
        foreach (string permission in permissions)
        {
          if (!FBWrapper.Permissions.Contains(permission))
          {
            response = false;
            break;
          }
        }
      }
      else
      {
        response = false;
      }
      result.SafeInvoke(response, permissions);
    }

    /// <summary>
    /// Hands off to the scene's reminder check under the key "facebook.postpermission". The
    /// localized default question is used when no message is given.
    /// </summary>
    public void CheckAndRunPostPermission(Action action, string verifyMessage = null)
    {
      GameController.GetInstance().CurrentScene.CheckReminderAndRun(
        !string.IsNullOrEmpty(verifyMessage)
          ? verifyMessage
          : Locales.GetInstance().Get("Facebook.AskForPostPermission"),
        "facebook.postpermission",
        action, null);
    }

    /// <summary>
    /// When some permission is not yet remembered, the player is asked first. Accepting runs the
    /// action and, only if "remember" was also chosen, stores the scope. Declining runs onFail.
    /// Fully remembered scopes run the action without asking.
    /// </summary>
    private void CheckAndRunRemember(string scope, string verifyMessage, Action action, Action onFail)
    {
      if (ShouldAskForPermission(scope))
      {
        GameController.GetInstance().CurrentScene.ShowMessageRemember(
          !string.IsNullOrEmpty(verifyMessage)
            ? verifyMessage
            : Locales.GetInstance().Get("Facebook.PermissionError"), null,
          delegate (bool accept, bool remember)
          {
            if (accept)
            {
              action();
              if (remember)
              {
                RememberScopePermission(scope);
              }
            }
            else if (onFail != null)
            {
              onFail();
            }
          },
          null
        );
      }
      else
      {
        action();
      }
    }

    /// <summary>
    /// Runs the action at once if the permissions are already granted. Otherwise it logs in for the
    /// scope and then checks again. Login goes through Login, so it also fetches the namespace and
    /// notifies the server. A login error or still-missing permissions shows the error (if
    /// showError is set) and calls onFail.
    /// </summary>
    public void CheckScopeAndRun(string scope, bool read, Action action, Action onFail = null, bool showError = true, bool verify = false, string verifyMessage = null)
    {
      CheckScope(scope, read, delegate (bool result, List<string> permissions)
      {
        if (result)
        {
          action();
        }
        else
        {
          Action loginFlow = delegate ()
          {
            Login(scope, read, delegate (FacebookDK.ILoginResult fbResult)
            {
              if (string.IsNullOrEmpty(fbResult.Error))
              {
                CheckScope(scope, read, delegate (bool result2, List<string> permissions2)
                {
                  if (result2)
                  {
                    action();
                  }
                  else
                  {
                    if (showError) ShowScopeError(scope);
                    if (onFail != null) onFail();
                  }
                });
              }
              else
              {
                if (showError) ShowScopeError(scope);
                if (onFail != null) onFail();
              }
            });
          };
          // With verify, the login is preceded by the remember prompt unless every permission in
          // the scope was remembered earlier.
          if (verify)
          {
            CheckAndRunRemember(scope, verifyMessage, loginFlow, onFail);
          }
          else
          {
            loginFlow();
          }
        }
      });
    }

    /// <summary>
    /// Each permission is localized under "Facebook.PermissionError.&lt;name&gt;", for example
    /// "Facebook.PermissionError.user_friends". The names are joined with ", " into the general
    /// permission error message.
    /// </summary>
    public void ShowScopeError(string scope)
    {
      List<string> permissions = SplitScope(scope);
      List<string> errors = new List<string>();

      foreach (string permission in permissions)
      {
        errors.Add(Locales.GetInstance().Get(string.Format("Facebook.PermissionError.{0}", permission)));
      }
      GameController.GetInstance().CurrentScene.ShowMessage(
        Locales.GetInstance().Get(
          "Facebook.PermissionError", string.Join(", ", errors.ToArray())));
    }

    /// <summary>
    /// Ensures user_friends is granted before the GET. showError is false, so a refused permission
    /// only reaches the caller through onFail.
    /// </summary>
    public void ListInvitableFriends(FacebookDK.FacebookDelegate<FacebookDK.IGraphResult> callback, Action onFail)
    {
      CheckScopeAndRun("user_friends", read: true, action: delegate ()
      {
        API_Me("invitable_friends?fields=name,id,picture.width(100)&limit=1000", FacebookDK.HttpMethod.GET, callback);
      }, onFail: onFail, showError: false);
    }

    /// <summary>
    /// The raw dialog result is parsed into a Hashtable. The request counts as sent only when none
    /// of the error or cancel keys are present. On success a popup shows the number of recipients,
    /// and the flag stays set until that popup is destroyed.
    /// </summary>
    public void SendInvitation(string message, string[] to, Action<bool> callback)
    {
      isSendingInvitation = true;


      FBWrapper.AppRequest(message, to, null, null, null, string.Empty, string.Empty, delegate (FacebookDK.IAppRequestResult fbresult)
      {
        Hashtable response = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(fbresult.RawResult);
        // Any one of these four keys marks the request as failed or cancelled.
        bool opened = !response.Contains("error_code") && !response.Contains("cancelled") && !response.Contains("error") && !response.Contains("error_message");
        if (opened)
        {
          var scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
          scene.OpenPopup<PopupError>((p) =>
          {
            p.SetText(Locales.GetInstance().Get("PopupError.InviteFriendsSuccess", to.Length));
            p.SetFeedback(PopupError.FeedbackType.Ok);
            p.OnPreDestroy = (_) => isSendingInvitation = false;
          });
          callback(true);
        }
        else
        {
          callback(false);
          isSendingInvitation = false;
        }
      });
    }

    /// <summary>
    /// Requires a login, a live controller and a known Namespace. It then ensures publish_actions,
    /// asks the post-permission reminder, and shares the app page with the logo found at
    /// "&lt;static_content_server_url&gt;/images/logos/&lt;GameName&gt;.png". When the player is
    /// logged out, a share reminder popup is shown instead. If logged in but another condition
    /// fails, nothing happens.
    /// </summary>
    public static void PostFeed(string title, string description, FacebookDK.FacebookDelegate<FacebookDK.IShareResult> fDelegate = null)
    {
      if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace))
      {
        FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
        fbController.CheckScopeAndRun("publish_actions", false, delegate ()
        {
          fbController.CheckAndRunPostPermission(delegate ()
          {
            string link = "https://apps.facebook.com/" + Namespace;
            string picture = GameController.GetGlobalString("static_content_server_url", string.Empty) + "/images/logos/" + GameName + ".png";

            FBWrapper.ShareLink(UriUtils.TryParseUri(link), title, description, UriUtils.TryParseUri(picture), fDelegate);
          });
        });
      }
      else if (!IsLoggedIn)
      {
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupSystem>((p) =>
        {
          p.Init(Locales.GetInstance().Get("PopupSystem.FacebookShareReminder"), PopupSystem.CustomType.FacebookLoginReminer);
        });
      }
    }

    /// <summary>
    /// Same flow as PostFeed but without the post-permission reminder; the share starts as soon as
    /// the scope is granted.
    /// </summary>
    public static void PostFeedWithoutCustomPopup(string title, string description, FacebookDK.FacebookDelegate<FacebookDK.IShareResult> fDelegate = null)
    {
      if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace))
      {
        FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
        fbController.CheckScopeAndRun("publish_actions", false, delegate ()
        {
          string link = "https://apps.facebook.com/" + Namespace;
          string picture = GameController.GetGlobalString("static_content_server_url", string.Empty) + "/images/logos/" + GameName + ".png";

          FBWrapper.ShareLink(UriUtils.TryParseUri(link), title, description, UriUtils.TryParseUri(picture), fDelegate);
        });
      }
      else if (!IsLoggedIn)
      {
        PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupSystem>((p) =>
        {
          p.Init(Locales.GetInstance().Get("PopupSystem.FacebookShareReminder"), PopupSystem.CustomType.FacebookLoginReminer);
        });
      }
    }

    /// <summary>
    /// Uses CheckScope only, so no login or prompt is attempted. Without publish_actions it does
    /// nothing silently. Unlike the feed helpers, it does not require Namespace.
    /// </summary>
    public static void PostScore(long score)
    {
      if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null)
      {
        FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
        fbController.CheckScope("publish_actions", false, (bool success, List<string> permissions) =>
        {
          if (success)
          {
            fbController.API_Me("scores", FacebookDK.HttpMethod.POST, (FacebookDK.IGraphResult r) =>
            {
              PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Result[SCR] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
            }, new Dictionary<string, string> {
              { "score", score.ToString() }
            });
          }
        });
      }
    }

    public static void PostAchievement(string achievement)
    {
      if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null)
      {
        FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
        // The POST result is only logged; callers get no success or failure signal.
        fbController.CheckScope("publish_actions", false, (bool success, List<string> permissions) =>
        {
          if (success)
          {
            fbController.API_Me("achievements", FacebookDK.HttpMethod.POST, (FacebookDK.IGraphResult r) =>
            {
              PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Result[ACH] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
            }, new Dictionary<string, string> { { "achievement", achievement } });
          }
     });
      }
    }

    /// <summary>
    /// The action string is used as the path under "me/", and ogDict is sent as the form data. As
    /// with PostScore, a missing permission skips the post silently.
    /// </summary>
    public static void PostOpenGraphStory(string action, Dictionary<string, string> ogDict, float graphApiVersion)
    {
      if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace) )
      {
        FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
        fbController.CheckScope("publish_actions", false, (bool success, List<string> permissions) =>
        {
          if (success)
          {
            fbController.API_Me(action, FacebookDK.HttpMethod.POST, (FacebookDK.IGraphResult r) =>
            {
              PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Result[OG] - RawResult:{0} Error:{1}", r.RawResult, r.Error));
            }, ogDict);
          }
        });
      }
    }

    /// <summary>
    /// Needs GameName, which Init sets, since it is dereferenced directly. A game name of "chupate"
    /// is shown as "luno", then capitalized for the localized title and body.
    /// </summary>
    public static void ShareStandard(FacebookDK.FacebookDelegate<FacebookDK.IShareResult> fDelegate = null)
    {
      string fbGameName = GameName.Equals("chupate") ? "luno" : GameName;
      fbGameName = fbGameName.Capitalize();
      string title = Locales.GetInstance().Get("FacebookFeed.placeholder1-title", fbGameName);
      string description = Locales.GetInstance().Get("FacebookFeed.placeholder1-body", fbGameName);

      // Without a caller delegate, a share that returns no error and no "cancelled":true in its
      // raw result triggers the "social.share" lobby action. With a delegate, the delegate
      // replaces this handling.
      PostFeed(title, description,
        r =>
        {
          if (fDelegate != null)
          {
            fDelegate(r);
          }
          else if (!r.RawResult.Contains("\"cancelled\":true") && string.IsNullOrEmpty(r.Error))
          {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestLobbyAction("social.share", 1);
          }
        }
      );
    }

    /// <summary>
    /// Posts through the Graph "me/feed" endpoint rather than the share dialog. The form maps
    /// description to "caption" and title to "description". Callback runs only when the request
    /// returns; if the preconditions fail or the permission is not obtained, it is never called.
    /// </summary>
    public static void PostFeedWithPermission(string title, string description, Action<bool> Callback = null)
    {
      if (IsLoggedIn && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController != null && !string.IsNullOrEmpty(Namespace) )
      {
        FacebookController fbController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.FBController;
        fbController.CheckScopeAndRun("publish_actions", false, delegate ()
        {
          string link = "https://apps.facebook.com/" + Namespace;
          string picture = GameController.GetGlobalString("static_content_server_url", string.Empty) + "/images/logos/" + GameName + ".png";

          fbController.API_Me("feed", FacebookDK.HttpMethod.POST, result =>
          {
            if (string.IsNullOrEmpty(result.Error))
            {
              PSLog.D(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Successfully posted feed. Result: {0}", result.RawResult));
              if (Callback != null) Callback(true);
            }
            else
            {
              PSLog.E(CommonLogCategories.Facebook).Invoke(PSLog.Format(CommonLogCategories.Facebook, "Error posting feed. Error: {0}", result.Error));
              if (Callback != null) Callback(false);
            }
          }, new Dictionary<string, string>
          {
            { "link", link },
            { "caption", description },
            { "description", title },
            { "picture", picture },
          });
        });
      }
    }
  }
}
