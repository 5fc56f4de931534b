/*
 * A welcome popup that can't be closed: it shows the starting coins, fills five friend widgets,
 * loads a remote logo and background, and animates in once the background download completes.
 * InitPopup drives the flow. It fills friends from the player's list or asks the server for lobby
 * users, handled in OnReceivedLobbyUsers. ApplyRemoteLogoTo then sets the logo and starts
 * DownloadBackground, whose completion calls Intro. The Play Now button requests a match in the
 * default game mode and stores the chosen index.
 */
using TaldaRio.Extensions;
using UnityEngine;
using System.Linq;
namespace TaldaRio
{
public class PopupWelcome : Popup
{
    #region Private Properties

    /// <summary>
    /// Set in InitPopup and read by DownloadBackground, so InitPopup must run before the download
    /// starts.
    /// </summary>
    private string BackgroundFtpPath;

    #endregion

    #region Constants

    /// <summary>
    /// Placeholders are filled with the game name, the current theme, "login" and the validated
    /// locale code.
    /// </summary>
    private const string REMOTE_LOGO_URL = "graphicsResources/mobile/{0}/themes/{1}/{2}/logo/{3}";

    #endregion

    #region Overrides

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerEvent ("lobby.listUsers", OnReceivedLobbyUsers);
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        Closable = false;

        GetChildButton("ButtonPlayNow").OnTouched += delegate
        {
            Scene currentScene = Node.CurrentScene;
            if (currentScene != null && currentScene.FinalGameModes != null)
            {
                // Clamps the default mode into the list's bounds, e.g. a default of 7 with three
                // modes gives index 2.
                int GameMode = Mathf.Clamp(gameClient.GetDefaultGameMode(), 0, currentScene.FinalGameModes.Length - 1);
                if (currentScene.FinalGameModes != null && currentScene.FinalGameModes.InRange(GameMode))
                {
                    PlayerPrefs.SetInt("game.creategame.lastmode", GameMode);

                    PopupCreateGame.GameMode mode = currentScene.FinalGameModes[GameMode];
                    // A mode with ForcePairs requests 4 players and pairs enabled; otherwise 0 and
                    // false.
                    gameClient.RequestPlayNow(mode.ServerKey, mode.ForcePairs ? (int?)4 : 0, (bool?)mode.ForcePairs);
                }
                else
                {
                    gameClient.RequestPlayNow();
                }
            }
            else
            {
	            gameClient.RequestPlayNow();
            }
        };
    }

    #endregion

    #region Public Methods

    public void InitPopup(int initialCoins)
    {
        BackgroundFtpPath = ProjectSettings.GetCDNWelcomeUrl(ProjectSettings.GetGameName(), "background");
        GetChildLabel("LabelCoins").text = Locales.Instance.Get("PopupWelcome.subtitle", initialCoins);

        var friends = GetAllChildrenWidget<WelcomeFriendWidget> (GetChildGameObject ("Friends"));
        // With at least five friends, the widgets are filled in the friend list's order; otherwise
        // lobby users are fetched instead.
        if (gameClient.Player.Friends.Count >= 5)
        {
	        int i = 0;
	        foreach (var item in friends)
	        {
	            item.Init(gameClient.Player.Friends.ElementAt(i));
	            i++;
	        }
        }
        else
        {
            gameClient.RequestLobbyUsers();
        }

        ApplyRemoteLogoTo(GetChildGameObject("GameLogo"), GameController.Instance.CurrentScene.GetSceneName());
        // Clears the new-player flag once the welcome has been set up.
        gameClient.IsNewPlayer = false;
    }

    private void OnReceivedLobbyUsers(ServerCommand command)
    {
        var evt = command.SmartFoxEvent;
		var par = (Sfs2X.Entities.Data.SFSObject)evt.Params["params"];

        var users = par.GetSFSArray("ud");
        // With fewer than five lobby users, the whole friends row is hidden rather than partly
        // filled.
        if (users.Count >= 5)
        {
            var friends = GetAllChildrenWidget<WelcomeFriendWidget>(GetChildGameObject("Friends"));
            for (int i = 0; i < 5; i++)
            {
                // Each user entry is an array holding the name at index 1, coins at 6 and avatar
                // at 8.
                string name = users.GetSFSArray(i).GetUtfString(1);
                int avatar = users.GetSFSArray(i).GetInt(8);
                long coins = users.GetSFSArray(i).GetLong(6);

                friends[i].Init(avatar, name, coins);
            }
        }
        else
        {
            GetChildGameObject("Friends").SetActive(false);	        
        }
    }

    private void DownloadBackground()
    {
        // Intro runs in the completion callback whatever the result, so the popup appears only
        // after the download reports back.
        DownloadImage(BackgroundFtpPath, GetChildGameObject("Background"), DownloadController.CacheType.ExpireTime, OnCompleted: (result, go) =>
        {
            Intro();
        });
    }

    private void ApplyRemoteLogoTo(GameObject go, string sceneName)
    {
        var remoteSprite = (go != null) ? go.GetComponent<RemoteSprite>() : null;
        remoteSprite.Map((RemoteSprite r) =>
        {
            r.CacheType = DownloadController.CacheType.Version;
            string sceneStr = LocaleCodes.ValidateLocaleImage(Locales.Instance.LocaleCode);
			r.SetSprite(string.Format(REMOTE_LOGO_URL, BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, Singleton<ThemeManager, SingletonNoFeatures>.Instance.CurrentTheme, "login", sceneStr));
        });

        DownloadBackground();
    }

    #endregion

    #region Tweens

    public override void IntroTween()
    {
        // Only collapses the scale to zero, keeping the popup invisible until Intro runs.
        transform.localScale = Vector3.zero;
    }

    private void Intro()
    {
        transform.localScale = Vector3.zero;

        RunAction(new NodeActionScaleTo(0.8f, 1f, false) { Interpolator = new Interpolator.ElasticOut(0.6f) });
    }

    #endregion
}
}
