/*
 * Lobby popup shown while players gather in a room before a game starts. Init instantiates a
 * player-slot widget chosen by player count and pairs mode, fills the match description, player
 * and bet labels, and switches to the waiting title. RegisterDelegates follows the current
 * GameScene's player list; each update refreshes the widget, closes any start-related popups and,
 * when HasStartNow is set, decides whether the room owner sees the start button. The start button
 * sends a start request and shows a loading popup. A "game.start" server event opens a confirm
 * dialog whose buttons send RequestGameConfirm, and "game.startcancel" closes these popups. While
 * the loading title is active, OnUpdate counts seconds down into labelCountDown.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

public class PopupWaitingUsers : TaldaRio.Popup
{
	/// <summary>
	/// Player-slot widget prefabs; Init instantiates one of these.
	/// </summary>
	public GameObject WidgetWaitingUsersVs2;
	public GameObject WidgetWaitingUsersVs3;
	public GameObject WidgetWaitingUsersVs4;
    public GameObject WidgetWaitingUsersPairs;

    //Labels
    private tk2dTextMesh labelWaitingUsersTitle;
    private tk2dTextMesh labelLoadingGameTitle;
    private tk2dTextMesh labelCountDown;

    //Widget
    private WaitingUsersPlayerWidget widget;

    //Buttons
    private TaldaRio.Button buttonExit;
    private TaldaRio.Button buttonStart;

    private int currentSeconds;
    /// <summary>
    /// Starting value of the countdown in seconds; UpdateLoadingCounter displays only values from 0
    /// to this.
    /// </summary>
    private readonly int LOADING_TIME = 10;
    /// <summary>
    /// Time accumulated toward the next one-second tick.
    /// </summary>
    private float counterTime;
    private float maxPlayers;
    private bool pairsGame;
    /// <summary>
    /// Read by Init and OnStart, so it must be set before they run.
    /// </summary>
    public bool HasStartNow;

    protected override void OnAwake()
    {
        base.OnAwake();
        Closable = false;

        var ButtonClose = GetChildButton("ButtonClose");
        ButtonClose.OnTouched += (Button) =>
        {
            Exit();
        };

        buttonExit = GetChildButton("ButtonExit");
        buttonExit.OnTouched += (Button) =>
        {
            Exit();
        };

        buttonStart = GetChildButton("ButtonStart");
        buttonStart.OnTouched += (Button) =>
        {
            StartGame();
        };

        labelLoadingGameTitle = GetChildLabel("LabelLoadingGameTitle");
        labelWaitingUsersTitle = GetChildLabel("LabelWaitingUsersTitle");
        labelCountDown = GetChildLabel("LabelCountDown");    
    }

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// The countdown advances only while the loading title is showing.
		if (labelLoadingGameTitle.gameObject.activeSelf)
		{
			counterTime += Time.deltaTime;
			if (counterTime >= 1f)
			{
				// Subtracting one keeps the leftover fraction: a frame that brings the total to
				// 1.3 leaves 0.3. A single long frame still ticks only once.
				counterTime -= 1;
				currentSeconds--;
				UpdateLoadingCounter();
			}
		}
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerEvent("game.start", OnReceivedGameStartRequest);
		SubscribeToServerEvent("game.startcancel", OnReceivedGameStartCancelRequest);
	}

    public void Init(int maxNumPlayers, bool pairs, bool fast, int numRounds, int maxPoints, long bet)
    {
        currentSeconds = LOADING_TIME - 3;
		counterTime = 0f;
        maxPlayers = maxNumPlayers;
        pairsGame = pairs;

		GameObject waitingUsersWidget;
		// Two players always use Vs2 and three use Vs3, even in pairs mode. The Pairs prefab is
		// used only for other counts when pairs is set; everything else uses Vs4.
		if (maxNumPlayers == 2)
		{
			waitingUsersWidget = InstantiateObject(WidgetWaitingUsersVs2);
		}
        else if (maxNumPlayers == 3)
        {
			waitingUsersWidget = InstantiateObject(WidgetWaitingUsersVs3);
        }
        else if (pairsGame)
        {
            waitingUsersWidget = InstantiateObject(WidgetWaitingUsersPairs);
        }
        else
        {
			waitingUsersWidget = InstantiateObject(WidgetWaitingUsersVs4);
        }

        // Hidden in pairs games; UpdateNumPlayers may change it later as players join.
        buttonStart.gameObject.SetActive(!pairsGame && HasStartNow);

        widget = waitingUsersWidget.GetComponent<WaitingUsersPlayerWidget>();
        widget.InitWidget(maxNumPlayers, defaultZ);

        //Init Label Match
        tk2dTextMesh LabelTypeValue = GetChildLabel("LabelTypeValue");
        // Built as the mode word, then optional parts each preceded by a space: fast, rounds if
        // more than one, points if above zero. For example, individual, 3 rounds and 0 points
        // gives the individual text plus " " and the rounds text. gameClient then processes the
        // result.
        LabelTypeValue.text =
            (pairs ? TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.pairs") : TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.individual"))
            + (fast ? " " + TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.fast") : string.Empty)
            + (numRounds > 1 ? " " + TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.rounds", numRounds) : string.Empty)
            + (maxPoints > 0 ? " " + TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.points", maxPoints) : string.Empty);
        LabelTypeValue.text = gameClient.InitGameModeText(LabelTypeValue.text);

        //Init Label Players
        tk2dTextMesh LabelPlayersValue = GetChildLabel("LabelPlayersValue");
        LabelPlayersValue.text = maxNumPlayers.ToString();

        //Init Label Bet
        tk2dTextMesh LabelBetValue = GetChildLabel("LabelBetValue");
        LabelBetValue.text = bet.ToStringLocale();

        SetLoadingGame(false);
    }

    protected override void OnStart()
    {
        base.OnStart();

        if (!HasStartNow)
        {
            // With no start button, the exit button is centred at x = 0.
            buttonExit.transform.localPosition = new Vector3(0, buttonExit.transform.localPosition.y, buttonExit.transform.localPosition.z);
        }
    }

    protected override void RegisterDelegates()
    {
        base.RegisterDelegates();
        TaldaRio.GameScene scene = TaldaRio.GameController.GetCurrentScene() as TaldaRio.GameScene;
        if (scene)
        {
            // Applies the current player list at once, then subscribes for later changes. The
            // handler is removed first to avoid a duplicate subscription.
            this.UpdatePlayers(scene.PlayerList);
            scene.OnPlayerListUpdated -= UpdatePlayers;
            scene.OnPlayerListUpdated += UpdatePlayers;
        }
    }

    protected override void UnregisterDelegates()
    {
        base.UnregisterDelegates();
        TaldaRio.GameScene scene = TaldaRio.GameController.GetCurrentScene() as TaldaRio.GameScene;
        if (scene)
        {
            scene.OnPlayerListUpdated -= UpdatePlayers;
        }
    }
		
		public void UpdatePlayers(List<UserVariables> playerList)
    { 
        widget.UpdatePlayers(playerList);
        widget.UpdateHost(gameClient.GetRoomOwner());

        if (pairsGame)
        {
            widget.UpdatePartner();
        }

        // Any change to the player list closes open loading and generic popups, ending a pending
        // start confirmation shown to this player.
        CloseGameStartPopups();

        if (HasStartNow)
        {
            UpdateNumPlayers();
        }
    }

    private void UpdateNumPlayers()
    {
        int playersInRoom = widget.GetNumPlayers();

        // Shown only to the room owner in a non-pairs game with more than one player but fewer
        // than the maximum. With maxPlayers 4, it shows for 2 or 3 players and hides at 4. The
        // exit button then moves to the x of the VirtualButtonExitPosition object.
        if (gameClient.IsPlayerRoomOwner() && playersInRoom > 1 && playersInRoom < maxPlayers && !pairsGame)
        {
            buttonStart.gameObject.SetActive(true);
            GameObject virtualButtonPosition = GameObject.Find("VirtualButtonExitPosition");
            buttonExit.gameObject.transform.localPosition = new Vector3(virtualButtonPosition.transform.localPosition.x, buttonExit.gameObject.transform.localPosition.y, buttonExit.gameObject.transform.localPosition.z);
        }
        else
        {
            buttonStart.gameObject.SetActive(false);
            buttonExit.gameObject.transform.localPosition = new Vector3(0, buttonExit.gameObject.transform.localPosition.y, buttonExit.gameObject.transform.localPosition.z);
        }
    }

    private void Exit()
    {
        // Unregistering stops player list updates from reaching this popup after leaving.
        gameClient.RequestExitRoom(true);
        UnregisterDelegates();
    }

    private void StartGame()
    {
        gameClient.RequestGameStart();
        ShowBeginGameRequestPopup();
    }

	public void SetLoadingGame(bool load)
	{
		// Resets the countdown when returning to waiting or when entering loading from waiting. A
		// repeated SetLoadingGame(true) while already loading keeps the current count.
		if (!load || !labelLoadingGameTitle.gameObject.activeSelf)
		{
			currentSeconds = LOADING_TIME;
			counterTime = 0f;
		}
		labelWaitingUsersTitle.gameObject.SetActive(!load);
		labelLoadingGameTitle.gameObject.SetActive(load);
	}

    private void UpdateLoadingCounter()
    {
        // Values outside 0 to LOADING_TIME leave the label unchanged, so once currentSeconds drops
        // below zero the label keeps showing 0.
        if (currentSeconds >= 0 && currentSeconds <= LOADING_TIME)
        {
            labelCountDown.text = currentSeconds.ToString();
        }
    }

    public void OnReceivedGameStartRequest(TaldaRio.ServerCommand command)
	{
		ShowBeginGameResponsePopup();
	}

    private void ShowBeginGameRequestPopup()
    {
        OpenPopup<PopupLoading>(p =>
        {
            // If this popup is already closing, the new popup is closed straight away instead of
            // being filled in.
            if (IsClosing) { p.Close(); return; }

            p.SetText(TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupGeneric.BeginGameRequest"), string.Empty);
        });
    }

	public void ShowBeginGameResponsePopup()
	{
		OpenPopup<PopupGeneric>((PopupGeneric p) =>
		{
			if (IsClosing)
			{
				p.Close();
			}
			else
			{
				p.Init(TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupGeneric.BeginGameResponseTitle"), TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.GetInstance().Get("PopupGeneric.BeginGameResponseDesc"), 2);
				// Accept shows the loading popup and confirms; cancel and close both send a
				// refusal.
				p.buttonAccept.OnTouched = delegate
				{
					ShowBeginGameRequestPopup();
					gameClient.RequestGameConfirm(true);
					p.Close();
				};
				p.buttonCancel.OnTouched = delegate
				{
					gameClient.RequestGameConfirm(false);
					p.Close();
				};
				p.buttonClose.OnTouched = delegate
				{
					gameClient.RequestGameConfirm(false);
					p.Close();
				};
			}
		});
	}

	private void CloseGameStartPopups()
	{
		ClosePopup<PopupLoading>();
		ClosePopup<PopupGeneric>();
	}

	public void OnReceivedGameStartCancelRequest(TaldaRio.ServerCommand command)
	{
		CloseGameStartPopups();
	}

    /// <summary>
    /// Closing also closes the start-related popups and stops following the player list.
    /// </summary>
    public override void Close()
    {
        base.Close();

        CloseGameStartPopups();
        UnregisterDelegates();
    }
}
