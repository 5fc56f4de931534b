using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Bingo.Widgets;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

// The bingo room scene: buy phase (BingoBuyWidget), then the balls (BingoPlayWidget), the cards and the pot.
//
// Server data it reads (room variables, then extension responses/pushes by command name):
// room var "r": roomName, type ("bingo" | "tombola"), maxCards, cardPrice, maxFreeCards, nominations (bool),
//     nominationsCost, sticker (offer image, optional)
// room var "bingo": s (bool, balls being drawn), tI (long ms, start of the round), dS (int ms, buy phase), dG (int ms, game)
// bingo.status (push: right after the join, and at each phase change): u (bool, balls being drawn),
//     p (bool, the player has cards in this game), tI, ts, c (ByteArray, 16 bytes a bought card: id + 15 numbers),
//     cl (ByteArray, the cards still for sale, same layout), gc (int, gift cards left), freeCardsAmount (int, gift
//     cards used this round), pzl (long[], pot per prize), bp (int[], pairs ball number + Benefit.BenefitDesc: gifts on
//     cells, competitive rooms), wn (winners so far, as in bingo.ball), luckyBall (int, optional), autoBuyData {games, cards}
//     A status with u=false after balls were drawn ends the round; the next buy phase starts from it.
// bingo.buyCards, bingo.useGiftCards (answers): cards (int[] ids bought now), remaining (int[] ids still for sale),
//     gc, freeCardsAmount; or error (string, e.g. "coins") when nothing was bought
// bingo.autoBuy (answer): cards, games (0, 0 = off)
// bingo.luckyBallInfo (answer): price (int), currency (int, CurrencyType), item (int, store item bought by store.buy)
// bingo.luckyBall (push once the lucky ball is bought): luckyBall (int, the player's number)
// bingo.ball (push a drawn ball): d (ByteArray, every ball drawn, the new one last), t, ts, np (byte, next prize as
//     BingoWinners.Type), pzl (long[]), r (array nick, ByteArray [balls left] per player) + rid (long[] ids),
//     playersPurchased (int), w (bool, true when wn is sent) + wn (array of {prize, ballNumber, ballPosition,
//     prizeAmountPerPlayerCard, pointsPerPlayer, playersIds, playersNicks, playersLevels, playersNumCardsAwarded})
// utils.nominations (push) and utils.voteNominated (answer): finish (long ms), finished (bool), results [{id, nickname, votes}]
public class BingoGameScene : GameScene
{
	public const string PopupsRoot = "Bingo/Prefabs/Popups";

	public delegate void PotUpdateDelegate(bool canUseGiftCards);

	// Told whether the pot pays more than a card costs (gift cards usable).
	public PotUpdateDelegate OnPotUpdateDelegate = delegate { };

	public GameObject CardPrefab;
	public int CardColumns = 3;
	public Vector2 CardSpacing = new Vector2(4.4f, 2.8f);
	public float RoundEndDelay = 3f;

	public GameObject cellParticlesPrefab;
	[System.NonSerialized]
	public List<GameObject> cellParticlesPool = new List<GameObject>();

	// Cells showing each number, on every card.
	public Dictionary<byte, List<CardCellWidget>> CardContainerLUT = new Dictionary<byte, List<CardCellWidget>>();

	// The room puts gifts on cells (ball prizes).
	public bool isCompetitive;

	private BingoGameClient bingoGameClient;
	private BingoBuyWidget buyWidget;
	private BingoPlayWidget playWidget;
	private BingoInfoWidget infoWidget;
	private BingoNominationsWidget nominationsWidget;
	private Transform cardsContainer;

	private BingoRoom.RoomType roomType;
	private readonly Dictionary<byte, byte[]> cardData = new Dictionary<byte, byte[]>();
	private readonly Dictionary<byte, CardBoardWidget> cards = new Dictionary<byte, CardBoardWidget>();
	private readonly HashSet<byte> hotCards = new HashSet<byte>();
	private readonly HashSet<byte> markedNumbers = new HashSet<byte>();
	private readonly Queue<BingoBall> pendingBalls = new Queue<BingoBall>();
	private int[] ballPrizes = new int[0];
	private BingoWinners.Type nextPrize;
	private int? luckyBall;
	private bool playerPlaying;
	private bool roundEnding;
	private BingoStatus pendingStatus;
	private bool tutorialShown;
	private bool addingCard;
	private bool hotMusicOn;

	public int NumBoughtCards
	{
		get { return cards.Count; }
	}

	// Lines the next prize needs on a bingo card: 1 line, 2 double line, 3 bingo.
	public int NextPrice
	{
		get { return (int)nextPrize + 1; }
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		bingoGameClient = gameClient as BingoGameClient;
		buyWidget = GetChildWidget<BingoBuyWidget>("BuyWidget");
		playWidget = GetChildWidget<BingoPlayWidget>("PlayWidget");
		infoWidget = GetChildWidget<BingoInfoWidget>("InfoWidget");
		nominationsWidget = GetChildWidget<BingoNominationsWidget>("NominationsWidget");
		cardsContainer = GetChildTransform("Cards");
	}

	protected override void OnStart()
	{
		base.OnStart();
		ISFSObject room = bingoGameClient.GetRoomVariables("r");
		roomType = bingoGameClient.GetRoomType();
		nextPrize = FirstPrize();
		infoWidget.Init(bingoGameClient.GetRoomName().ToLower(), roomType, room == null ? string.Empty : room.GetString("sticker", string.Empty));
		buyWidget.Init(this);
		nominationsWidget.gameObject.SetActive(room != null && room.GetBool("nominations", false));

		ISFSObject bingo = bingoGameClient.GetRoomVariables("bingo");
		bool playing = bingo != null && bingo.GetBool("s", false);
		SetPlaying(playing);
		if (bingo != null)
			buyWidget.UpdateTimer(playing, bingo.GetLong("tI", 0L), bingo.GetInt("dG", 0), bingo.GetInt("dS", 0));
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("bingo.status", OnReceivedStatus);
		SubscribeToServerExtension("bingo.buyCards", OnReceivedCardsBought);
		SubscribeToServerExtension("bingo.useGiftCards", OnReceivedCardsBought);
		SubscribeToServerExtension("bingo.autoBuy", OnReceivedAutoBuy);
		SubscribeToServerExtension("bingo.luckyBallInfo", OnReceivedLuckyBallInfo);
		SubscribeToServerExtension("bingo.luckyBall", OnReceivedLuckyBall);
		SubscribeToServerExtension("bingo.ball", p => pendingBalls.Enqueue(new BingoBall(p)));
		SubscribeToServerExtension("utils.nominations", OnReceivedNominations);
		SubscribeToServerExtension("utils.voteNominated", OnReceivedNominations);
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (pendingBalls.Count > 0 && !roundEnding && !DuelPopupShowing && (!gameStarted || playWidget.CanTriggerNewBall()))
			PlayBall(pendingBalls.Dequeue());
	}

	#region Round

	private BingoWinners.Type FirstPrize()
	{
		return roomType == BingoRoom.RoomType.Tombola ? BingoWinners.Type.Duplo : BingoWinners.Type.Line;
	}

	// Buy phase shows the buy panel; balls being drawn show the balls.
	private void SetPlaying(bool playing)
	{
		gameStarted = playing;
		gameStopped = !playing || !playerPlaying;
		playWidget.gameObject.SetActive(playing);
		buyWidget.gameObject.SetActive(!playing);
		infoWidget.ActivateBuyWidget(!playing);
		if (playing)
			ClosePopup<PopupLoading>();
	}

	private void OnReceivedStatus(ISFSObject data)
	{
		BingoStatus status = new BingoStatus(data);
		if (roundEnding)
		{
			pendingStatus = status;
			return;
		}
		if (gameStarted && !status.IsGamePlaying)
		{
			pendingStatus = status;
			StartCoroutine(EndRound());
			return;
		}
		ApplyStatus(status);
	}

	private void ApplyStatus(BingoStatus status)
	{
		bool playing = status.IsGamePlaying;
		playerPlaying = status.IsPlayerPlaying;
		SetPlaying(playing);

		StoreCardData(status.GetPurchasedCards());
		StoreCardData(status.GetRemainingCards());
		isCompetitive = status.HasBallPrizes;
		ballPrizes = status.GetBallPrizes();

		buyWidget.OnBingoStatusReceived(status);
		buyWidget.UpdateGiftedNumberCards(status.GetRemainingGifts(), status.FreeCardsAmount);
		ISFSObject bingo = bingoGameClient.GetRoomVariables("bingo");
		buyWidget.UpdateTimer(playing, status.GetTimeInit(), bingo == null ? 0 : bingo.GetInt("dG", 0), bingo == null ? 0 : bingo.GetInt("dS", 0));
		SetLuckyBall(status.GetLuckyBall());

		foreach (int id in status.GetPurchasedCardsIds())
			AddCard((byte)id);
		ApplyBallPrizes();

		if (status.HasPrizes)
			infoWidget.UpdatePot(status.GetPrizes());
		if (status.HasWinners)
		{
			BingoWinners[] winners = status.GetWinners(roomType);
			playWidget.UpdateWinners(winners, false);
			ApplyWinners(winners);
		}

		if (!playing && NumBoughtCards == 0 && !tutorialShown && bingoGameClient.IsInRoockieRoom())
		{
			tutorialShown = true;
			OpenPopup<PopupBingoTutorial>(PopupsRoot, p => p.Init(buyWidget.GetChildGameObject("ButtonCards1"), PopupBingoTutorial.ArrowPos.Buttons, "buttons"));
		}
	}

	// Lets the last winners be shown, then clears the round and applies the next buy phase.
	private IEnumerator EndRound()
	{
		roundEnding = true;
		while (pendingBalls.Count > 0)
		{
			if (playWidget.CanTriggerNewBall())
				PlayBall(pendingBalls.Dequeue());
			yield return null;
		}
		yield return new WaitForSeconds(RoundEndDelay);
		while (IsWinnersPopupOpen())
			yield return null;
		ResetRound();
		roundEnding = false;
		if (pendingStatus != null)
		{
			BingoStatus status = pendingStatus;
			pendingStatus = null;
			ApplyStatus(status);
		}
	}

	private bool IsWinnersPopupOpen()
	{
		return IsPopupOpen<PopupBingoGameUserWins>() || IsPopupOpen<PopupBingoGameWinners>() || IsPopupOpen<PopupBingoGameEnd>();
	}

	private void ResetRound()
	{
		foreach (CardBoardWidget card in cards.Values)
			Utils.Destroy(card.gameObject);
		cards.Clear();
		cardData.Clear();
		CardContainerLUT.Clear();
		markedNumbers.Clear();
		hotCards.Clear();
		UpdateHotMusic();
		ballPrizes = new int[0];
		nextPrize = FirstPrize();
		luckyBall = null;
		playerPlaying = false;
		infoWidget.ClearState();
		buyWidget.EnableLuckyBallBuyButton();
		buyWidget.ShowLuckyBallButton();
		SetPlaying(false);
	}

	// The buy timer ran out with cards asked for: wait for them.
	public void OpenLoadingCardsPopup()
	{
		OpenPopupUnique<PopupLoading>(p => p.SetText(Locales.Instance.Get("BingoGameScene.LoadingCards")));
	}

	#endregion

	#region Cards

	private void StoreCardData(byte[] raw)
	{
		for (int i = 0; i + BingoStatus.BYTES_PER_CARD <= raw.Length; i += BingoStatus.BYTES_PER_CARD)
			cardData[raw[i]] = Utils.CopyOfRange(raw, i, i + BingoStatus.BYTES_PER_CARD);
	}

	// Prizes that a card's lines still count down to. Tombola prizes are won line by line; a bingo room's line, double
	// line and bingo are counted by the card itself (NextPrice), so its lines hold none (CardLineWidget.UpdateLinePriced
	// reads only the tombola rule: it drops the prize after the won one).
	private List<BingoWinners.Type> PricesLeft()
	{
		List<BingoWinners.Type> prices = new List<BingoWinners.Type>();
		if (roomType != BingoRoom.RoomType.Tombola)
			return prices;
		List<BingoWinners.Type> won = playWidget.GetPricesAlreadyWon();
		for (BingoWinners.Type t = FirstPrize(); t <= BingoWinners.Type.Tombolino; t++)
			if (won == null || !won.Contains(t))
				prices.Add(t);
		return prices;
	}

	private void AddCard(byte id)
	{
		byte[] data;
		if (cards.ContainsKey(id) || !cardData.TryGetValue(id, out data))
			return;
		GameObject go = (GameObject)Instantiate(CardPrefab);
		go.transform.parent = cardsContainer;
		go.transform.localScale = Vector3.one;
		int pos = cards.Count;
		go.transform.localPosition = new Vector3((pos % CardColumns) * CardSpacing.x, -(pos / CardColumns) * CardSpacing.y, 0f);
		CardBoardWidget card = go.GetComponent<CardBoardWidget>();
		card.CardPos = pos;
		cards[id] = card;
		addingCard = true;
		card.Init(data, true, PricesLeft(), roomType);
		foreach (byte number in markedNumbers)
			MarkNumber(number);
		addingCard = false;
		UpdateHotMusic();
	}

	private void ApplyBallPrizes()
	{
		for (int i = 0; i + 1 < ballPrizes.Length; i += 2)
		{
			List<CardCellWidget> cells;
			if (CardContainerLUT.TryGetValue((byte)ballPrizes[i], out cells))
				foreach (CardCellWidget cell in cells)
					cell.CellGift = (Benefit.BenefitDesc)ballPrizes[i + 1];
		}
	}

	private BingoSFX.CellAudioSFX MarkNumber(byte number)
	{
		BingoSFX.CellAudioSFX sfx = BingoSFX.CellAudioSFX.None;
		List<CardCellWidget> cells;
		if (CardContainerLUT.TryGetValue(number, out cells))
			foreach (CardCellWidget cell in cells)
				if (!cell.IsMarked)
					sfx = CardCellWidget.GetFeedbackSound(sfx, cell.Mark(true));
		return sfx;
	}

	private void OnReceivedCardsBought(ISFSObject data)
	{
		if (data.ContainsKey("error"))
		{
			buyWidget.CancelLastBuy();
			ShowDialog("BingoGameScene.BuyErrorTitle", "BingoGameScene.BuyError." + data.GetUtfString("error"), null, false);
			return;
		}
		int[] bought = data.GetIntArray("cards", new int[0]);
		foreach (int id in bought)
			AddCard((byte)id);
		ApplyBallPrizes();
		List<int> ids = new List<int>();
		foreach (byte id in cards.Keys)
			ids.Add(id);
		buyWidget.UpdateCardsBought(ids.ToArray(), data.GetIntArray("remaining", new int[0]));
		if (data.ContainsKey("gc"))
			buyWidget.UpdateGiftedNumberCards(data.GetInt("gc", 0), data.GetInt("freeCardsAmount", 0));
		if (bought.Length > 0)
			BingoVoices.PlayBuyCards();
	}

	// A card with one cell (or none) left to its next prize.
	public void AddHotCard(byte cardId)
	{
		hotCards.Add(cardId);
		if (!addingCard)
			UpdateHotMusic();
	}

	public void RemoveHotCard(byte cardId)
	{
		hotCards.Remove(cardId);
		if (!addingCard)
			UpdateHotMusic();
	}

	// The hot-card music plays while balls are drawn and a card is one cell from its prize.
	private void UpdateHotMusic()
	{
		bool hot = gameStarted && hotCards.Count > 0;
		if (hot == hotMusicOn)
			return;
		hotMusicOn = hot;
		if (hot && CurrentShouter != null)
			CurrentShouter.ShoutMusic(BingoShouter.BingoShouterKeys.BackgroundMusicHotCard);
		else if (!hot)
			RefreshBackgroundMusic();
	}

	#endregion

	#region Balls

	private void PlayBall(BingoBall ball)
	{
		if (!gameStarted)
			SetPlaying(true);
		nextPrize = ball.NextPrize;
		byte number = ball.GetCurrentDrum();
		BingoSFX.CellAudioSFX sfx = BingoSFX.CellAudioSFX.None;
		foreach (byte drawn in ball.GetDrum())
			if (markedNumbers.Add(drawn))
				sfx = CardCellWidget.GetFeedbackSound(sfx, MarkNumber(drawn));
		BingoSFX.PlayCellAudio(sfx);
		if (ball.HasWinners)
			ApplyWinners(ball.GetWinners(roomType));
		if (number > 0)
			BingoVoices.PlayBallNumber(number);
		if (luckyBall.HasValue && luckyBall.Value == number)
			BingoSFX.PlayLuckyBallWin();

		playWidget.NewBall(ball);
		if (ball.HasPrizes)
			infoWidget.UpdatePot(ball.GetPrizes());
	}

	private void ApplyWinners(BingoWinners[] winners)
	{
		infoWidget.UpdateWinners(winners);
		foreach (CardBoardWidget card in cards.Values)
			card.UpdatePricesWon(winners);
	}

	#endregion

	#region Auto buy, lucky ball, nominations

	private void OnReceivedAutoBuy(ISFSObject data)
	{
		int cardsNum = data.GetInt("cards", 0);
		int games = data.GetInt("games", 0);
		buyWidget.EnableAutoBuy(cardsNum > 0 && games > 0);
		buyWidget.UpdateAutoBuy(cardsNum, games);
	}

	private void OnReceivedLuckyBallInfo(ISFSObject data)
	{
		int price = data.GetInt("price", 0);
		CurrencyType currency = CurrencyTypeConv.FromInt(data.GetInt("currency", 0)) ?? CurrencyType.Coins;
		int item = data.GetInt("item", 0);
		buyWidget.SetLuckyBallInfo(price, currency);
		OpenPopupUnique<PopupBingoLuckyBall>(PopupsRoot, p => p.Init(price, currency, item));
	}

	private void OnReceivedLuckyBall(ISFSObject data)
	{
		SetLuckyBall(data.GetInt("luckyBall", default(int?)));
	}

	private void SetLuckyBall(int? ball)
	{
		luckyBall = ball;
		if (ball.HasValue)
			buyWidget.DisableLuckyBallBuyButton();
	}

	private void OnReceivedNominations(ISFSObject data)
	{
		if (!data.ContainsKey("results"))
			return;
		BingoNominatedVoting voting = new BingoNominatedVoting(data);
		long me = gameClient.Player.UserVariables.TalsavikId;
		bool imNominated = voting.results.Exists(r => r.Id == me);
		nominationsWidget.UpdateNominations(voting, imNominated);
	}

	#endregion

	#region Exit

	protected override void OpenPopupExitGame()
	{
		OpenPopup<PopupExitGame>(p => p.Init(NumBoughtCards == 0), null, null);
	}

	// Left the bingo room for the lobby (room.lobby answered by a lobby join).
	protected override void OnLobbyJoin()
	{
		base.OnLobbyJoin();
		if (bLogoutOnRoomExit)
			GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin);
		else
			TravelToScene(BaseSettings<ProjectSettings>.GetInstance().SceneSettings.LobbySceneName);
	}

	#endregion
}
