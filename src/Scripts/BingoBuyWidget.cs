using UnityEngine;
using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;

using System.Collections.Generic;
using System.Linq;

#if UNITY_EDITOR || DEVELOPMENT_BUILD
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
#endif

public class BingoBuyWidget : Node
{
	public class BingoBuyButton
	{
		public Button ButtonBuy;
		public GameObject Normal;
		public tk2dTextMesh LabelNumCards;
		public tk2dTextMesh LabelCards;
		public tk2dTextMesh LabelCoins;
		public tk2dSprite SpriteCoins;
		public GameObject ShiningParticles;

		public GameObject Gift;
		public tk2dTextMesh LabelNumCardsGift;
		public tk2dSprite SpriteGift;
		public GameObject ShiningParticlesGift;

		public GameObject Disabled;
		public tk2dTextMesh LabelNumCardsDisabled;
		public tk2dTextMesh LabelCoinsDisabled;

		public GameObject DisabledGift;
		public tk2dTextMesh LabelNumCardsGiftDisabled;

		private bool isDirty = false;

		public int Idx;
		public int Cards;

		private int oldGiftAmount;

		public int Gifts;

		public int Cost;

		public bool CanUseGiftCards;

		private int remainingCards;

		public bool IsGiftButton {  get; private set; }

		public bool IsMaxButton {  get; private set; }

		private BingoBuyWidget parentBuyWidget;

		private bool isGiftButtonActive;

		public BingoBuyButton(BingoBuyWidget buyWidget, int idx, bool isGiftButton, bool isMaxButton, int cards, int cost)
		{
			this.Idx = idx;
			this.parentBuyWidget = buyWidget;

			this.Cards = Mathf.Max(0, cards);
			this.Cost = Mathf.Max(0, cost);

			this.IsGiftButton = isGiftButton;
			this.IsMaxButton = isMaxButton;

			this.isGiftButtonActive = this.IsGiftButton;

			this.ButtonBuy = parentBuyWidget.GetChildButton("ButtonCards"+(idx+1));

			this.Normal = ButtonBuy.GetChildGameObject("Normal");
			this.LabelNumCards = ButtonBuy.GetChildLabel("LabelNumCards");
			this.LabelCards = ButtonBuy.GetChildLabel("LabelCards");
			this.LabelCoins = ButtonBuy.GetChildLabel("LabelCoins");
			this.SpriteCoins = ButtonBuy.GetChildSprite("SpriteCoins");
			this.ShiningParticles = ButtonBuy.GetChildGameObject("ParticleShining");

			this.Gift = ButtonBuy.GetChildGameObject("Gift");
			this.LabelNumCardsGift = ButtonBuy.GetChildLabel("LabelNumCardsGift");
			this.SpriteGift = ButtonBuy.GetChildSprite("SpriteGift");
			this.ShiningParticlesGift = ButtonBuy.GetChildGameObject("ParticleShiningGift");

			this.Disabled = ButtonBuy.GetChildGameObject("Disabled");
			this.LabelNumCardsDisabled = ButtonBuy.GetChildLabel("LabelNumCardsDisabled");
			this.LabelCoinsDisabled = ButtonBuy.GetChildLabel("LabelCoinsDisabled");

			this.DisabledGift = ButtonBuy.GetChildGameObject("DisabledGift");
			this.LabelNumCardsGiftDisabled = ButtonBuy.GetChildLabel("LabelNumCardsGiftDisabled");

			this.ButtonBuy.BlockInput = false;

			this.UpdateNormalButton();
		}

		public void Update()
		{
			if (isDirty && this.SpriteCoins != null) 
			{
				isDirty = false;
				this.SpriteCoins.gameObject.transform.localPosition = new Vector3(-this.SpriteCoins.gameObject.GetMaxBounds ().size.x * 0.5f + this.SpriteCoins.GetBounds ().size.x * 0.5f, this.SpriteCoins.gameObject.transform.localPosition.y, this.SpriteCoins.gameObject.transform.localPosition.z);
			}
		}

		private void EnableButton(bool enable)
		{
			ButtonBuy.Enable(enable);

			this.Normal.SetActive(enable && !isGiftButtonActive);
			this.Disabled.SetActive(!enable && !isGiftButtonActive);

			if (this.Gift != null)
				this.Gift.SetActive(enable && isGiftButtonActive);

			if (this.DisabledGift != null)
				this.DisabledGift.SetActive(!enable && isGiftButtonActive);
		}

		private void UpdateNormalButton()
		{
            ButtonBuy.UpdateSprite("bgBox");
			isGiftButtonActive = false;

			if (IsMaxButton)
                ButtonBuy.UpdateSprite("bgBoxMax");

			EnableButton (this.ButtonBuy.enabled);

			this.LabelNumCards.text = this.LabelNumCardsDisabled.text = string.Format ("+{0}", this.Cards);

			this.UpdateCost ();

			this.ButtonBuy.OnTouched = delegate(Button _) {
				this.parentBuyWidget.BuyCards(this.Cards, false);

				int currentCoins=0;
				if(int.TryParse(LabelCoins.text, out currentCoins))
				{
					// Si tenemos suficientes coins para comprar, activamos el partículas...
					if (GameClient.Instance.Player.UserVariables.Coins >= currentCoins)
					{
						GameObject.Instantiate(this.parentBuyWidget.buyParticle, this.ButtonBuy.transform.position, Quaternion.identity);
					}
				}
			};
		}

		private void UpdateGiftButton()
		{
			isGiftButtonActive = true;

			EnableButton (this.ButtonBuy.enabled);

			this.LabelNumCardsGift.text = this.LabelNumCardsGiftDisabled.text = this.Gifts.ToString ();

			this.ButtonBuy.UpdateSprite ("bgBoxGift");
            ButtonBuy.UpdateState();

			this.ButtonBuy.OnTouched = delegate(Button _) {

				this.parentBuyWidget.UseGiftCards(this.Gifts, this.ButtonBuy);

				// Partículas
				GameObject.Instantiate(this.parentBuyWidget.buyParticle, this.ButtonBuy.transform.position, Quaternion.identity);

				if (this.Gifts<=0)
				{
					UpdateNormalButton();
				}

			};
		}

		private void UpdateCost()
		{
			this.LabelCoins.text = this.LabelCoinsDisabled.text = (this.Cards * this.Cost).ToString();
			this.isDirty = true;
		}

		public void UpdateState(int remainingCards)
		{
			BingoGameScene gameScene = GameController.Instance.CurrentScene as BingoGameScene;

			if (gameScene != null)
			{
				gameScene.OnPotUpdateDelegate -= UpdateGiftCardsWithPot;
				gameScene.OnPotUpdateDelegate += UpdateGiftCardsWithPot;
			}

			this.remainingCards = remainingCards;

			if(IsMaxButton)
			{
				this.Cards = remainingCards;
				this.LabelNumCards.text = this.LabelNumCardsDisabled.text = string.Format("+{0}", this.Cards);
				this.UpdateCost();
			}

			if (!IsGiftButton || CanUseGiftCards || (IsGiftButton && this.Gifts < 1))
			{
				if (IsGiftButton && remainingCards < maxRoomCards && Gifts > 0 && oldGiftAmount > Gifts)
				{
					this.EnableButton(false);
				}
				else if (Gifts > 0 && IsGiftButton)
				{
					var bingoRoomVariables = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
					int maxFreeCards = bingoRoomVariables.GetInt("maxFreeCards", 1);

					if (freeCardsAmount < maxFreeCards && purchasedCardsConfirmed.Count < maxRoomCards && this.CanUseGiftCards)
					{
						this.ButtonBuy.Enable();
					}
					else 
					{
						this.ButtonBuy.Disable();
					}
				}
				else
				{
					this.EnableButton(!(this.Cards != 0 && Gifts <= 0 ? remainingCards < this.Cards : remainingCards == 0));
				}
			}
			else
			{
				this.EnableButton(false);
			}
		}

		private void UpdateGiftCardsWithPot(bool canUseGiftCards)
		{
			if (!this.CanUseGiftCards)
			{
				if (canUseGiftCards && IsGiftButton)
				{
					var bingoRoomVariables = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
					int maxFreeCards = bingoRoomVariables.GetInt("maxFreeCards", 0);

					this.EnableButton(Gifts <= 0 ? purchasedCardsConfirmed.Count < maxRoomCards :
						freeCardsAmount < maxFreeCards && purchasedCardsConfirmed.Count < maxRoomCards);
				}
			}

			this.CanUseGiftCards = canUseGiftCards;
		}

		public void UpdateGiftedNumberCards(int numCards, int _usedGiftCards = 0)
		{
			if (this.IsGiftButton)
			{
				oldGiftAmount = Gifts;
				if (this.Gifts != 0 && numCards != 0)
				{
					this.Gifts = numCards;
					this.LabelNumCardsGift.text = this.LabelNumCardsGiftDisabled.text = this.Gifts.ToString();
				}
				this.Gifts = numCards;
				freeCardsAmount = _usedGiftCards;
				var bingoRoomVariables = parentBuyWidget.bingoGameClient.GetRoomVariables("r");
				int maxFreeCards = bingoRoomVariables.GetInt("maxFreeCards", 1);
				if (Gifts > 0 && freeCardsAmount < maxFreeCards)
				{
					this.UpdateGiftButton();
				}
				else if (Gifts <= 0)
				{
					this.UpdateNormalButton();
				}
			}

			this.UpdateState(remainingCards);
		}
	}

	[System.NonSerialized]
    private BingoBuyButton[] buyButtons = new BingoBuyButton[6];

	private static int maxRoomCards;

	private GameObject tabButtons;
	private GameObject tabContent;
	private tk2dSprite tabsArrow;

	private GameObject autoPurchaseContent;
	private GameObject autoPurchaseMessage;

	private bool autoBuyEnabled;
	private int autoBuyMaxCards;
	private int autoBuyMaxGames;

	private Slider sliderCards;
	public int AutoCards;
	private Slider sliderGames;
	public int AutoGames;

	private tk2dTextMesh labelTotalNum;

	private Node timerClock;
	private bool timerState;

	// Reloj
	public TimerWidget timerWidget{ get; private set; }

	private BingoGameScene gameScene;

	private static List<int> purchasedCardsConfirmed;
	private List<int> roomCards;
	private List<int> purchasedCardsSent;
	private List<int> purchasedCards;
	private List<int> remainingCardsList;

	private tk2dTextMesh LabelNumCardsBought;

	private static int freeCardsAmount;

	private bool luckyBallEnabled;
	private GameObject luckyBallButton;
	private bool lastResourceEnabled;
	private GameObject luckyBallParticle;

	public GameObject buyParticle;

	private BingoGameClient bingoGameClient;

	protected override void OnAwake()
	{
		base.OnAwake();

		purchasedCardsConfirmed = new List<int>();
		this.purchasedCardsSent = new List<int>();
		this.purchasedCards = new List<int>();
		this.remainingCardsList = new List<int>();
		this.roomCards = new List<int>();

		this.tabButtons = GetChildGameObject("TabButtons");
		this.tabContent = GetChildGameObject("TabContent");
		this.tabsArrow = GetChildSprite("SpriteArrow");

		this.GetComponent<TabWidget>().OnTabChanged -= OnTabsChanged;
		this.GetComponent<TabWidget>().OnTabChanged += OnTabsChanged;

		this.autoPurchaseContent = GetChildGameObject("Purchase");
		this.autoPurchaseMessage = GetChildGameObject("Message");
		this.autoPurchaseMessage.SetActive(false);

		GameController.RegisterUpdateCallback(this, false);
		this.bingoGameClient = gameClient as BingoGameClient;

		if (this.bingoGameClient != null)
		{
			maxRoomCards = this.bingoGameClient.GetRoomMaxCards();

			var bingoRoomVariables = bingoGameClient.GetRoomVariables("r");

			int maxFreeCards = bingoRoomVariables.GetInt("maxFreeCards", 1);

			GetChildLabel("LabelMaxCards")
				.NullChain(l => { l.text = SingletonDefault<Locales>.GetInstance().Get("BingoGameScene.MaxCardsAndFree",
					maxRoomCards, maxFreeCards); return l; });

			this.autoBuyMaxCards = maxRoomCards;
			this.autoBuyMaxGames = 30;

			this.purchasedCardsSent = new List<int>();

			this.luckyBallEnabled = true;

			Button luckyBall = GetButton("ButtonLuckyBall");
			luckyBall.OnTouched = delegate(Button _)
            {
				if (this.luckyBallEnabled)
				{
					if (gameScene.NumBoughtCards == 0)
					{
						OpenPopup<PopupBingoWarningLuckyBall>("Bingo/Prefabs/Popups", delegate (PopupBingoWarningLuckyBall p) {
							p.Init(this);
						});
					}
					else
					{
						bingoGameClient.RequestLuckyBallInfo();
					}
				}
			};

			this.InitTimer();

			this.LabelNumCardsBought = GetChildLabel("LabelNumCardsBought");
			this.LabelNumCardsBought.text = "0";
			this.labelTotalNum = GetChildLabel("LabelTotalNum");
			this.labelTotalNum.text = "0";

			this.sliderCards = this.GetChildWidget<Slider>("SliderCards");
			this.sliderCards.Continous = true;
			this.sliderCards.DefaultValue = 0;
			this.sliderCards.Max = this.autoBuyMaxCards;
			this.sliderCards.OnValueChanged += delegate(float oldValue, float newValue, float sanitizedValue)
			{
				this.labelTotalNum.text = (sanitizedValue * this.bingoGameClient.GetRoomCardPrize()).ToString();
			};

			this.sliderGames = this.GetChildWidget<Slider>("SliderGames");
			this.sliderGames.Continous = true;
			this.sliderGames.DefaultValue = 0;
			this.sliderGames.Max = this.autoBuyMaxGames;
			this.sliderGames.OnValueChanged += delegate(float oldValue, float newValue, float sanitizedValue)
			{
			};

			Button ButtonSave = GetChildButton("ButtonSave");
			ButtonSave.OnTouched = delegate(Button _){
				this.bingoGameClient.RequestAutoBuy((int) sliderCards.SliderValue, (int) sliderGames.SliderValue);
			};
			int[] cardsInButtons = new int[] {1, 2, 3, 4, 5, 5};

			if(maxRoomCards >= 25)
			{
				cardsInButtons[2] = 5;
				cardsInButtons[3] = 10;
				cardsInButtons[4] = 20;
			}
			cardsInButtons[5] = maxRoomCards;

			int costCard = this.bingoGameClient.GetRoomCardPrize();

			for (int i = 0; i < 6; ++i)
			{
				this.buyButtons[i] = new BingoBuyButton(this, i, i == 0, i==5, cardsInButtons[i], costCard);
			}

			this.UpdateAutoBuy(this.AutoCards, this.AutoGames);
			this.UpdateCardsBought(this.purchasedCards.ToArray(), this.remainingCardsList.ToArray());
		}

		this.luckyBallParticle = GetGameObject ("ParticleLuckyBall");
		if (this.luckyBallParticle != null) {
			this.luckyBallParticle.SetActive (false);
		}
	}

	public void Init(BingoGameScene parentScene)
	{
		this.gameScene = parentScene;
		this.luckyBallButton = GetButton("ButtonLuckyBall").gameObject;
	}

	private void OnTabsChanged(TabButton oldTab, TabButton newTab)
	{
		Node node = this.tabsArrow.GetOrAddComponent<Node>();
		node.StopAllActions();
		node.RunAction(new NodeActionMoveTo(0.8f, new Vector2(this.tabsArrow.transform.localPosition.x, newTab.transform.localPosition.y), false, null)
		{
			Interpolator = new Interpolator.ElasticOut(0.7f)
		});
	}

	protected override void OnActiveChanged(bool bEnable)
	{
		base.OnActiveChanged(bEnable);

		if (!bEnable)
		{
			this.purchasedCardsSent = new List<int> ();
			this.remainingCardsList.Clear();
			this.remainingCardsList.AddUniqueRange(this.roomCards);

			this.timerWidget.Running = false;
		}
		else
		{
			this.timerWidget.Running = true;
		}
	}

	private void InitTimer()
	{
		if (this.timerWidget == null)
		{
			this.timerClock = GetChildGameObject("TimerClock").GetComponent<Node>();

			this.timerWidget = this.GetChildWidget<TimerWidget>("TimerWidget");

			this.timerWidget.OnUpdateSec += delegate(long secs)
			{
				if (gameScene.IsGameStarted()) return;

				if (secs <= 10)
				{
					// La hacemos parpadear con sonido cuando queda poco
					NodeActionSequence action = new NodeActionSequence(new NodeActionScaleTo(0.125f, 1.2f),
						new NodeActionScaleTo(0.125f, 1f));
					this.timerClock.RunAction(action);

					BingoSFX.PlayCountdown();
				}
				else if(secs >= 10 && !bingoGameClient.IsInRoockieRoom())
				{
					this.lastResourceEnabled = true;
				}

				if (secs == 30)
				{
					BingoVoices.PlayStartSoon();
				}
			};


			this.timerWidget.OnEnd += delegate()
			{
				PSLog.L(BingoLogCategories.Timer).Invoke(PSLog.Format(BingoLogCategories.Timer, "Timer reached end..."));

				if (gameScene.IsGameStarted()) return;

				if (!GameController.Instance.Connection.IsConnectionReady())
					return;

				this.timerClock.RunAction(new NodeActionScaleTo(0.125f, 1f));

				bool purchaseCards = this.autoBuyEnabled || this.purchasedCardsSent.Count > 0;

				if (!autoBuyEnabled && this.lastResourceEnabled && purchasedCardsSent.Count == 0)
				{
					PSLog.L(BingoLogCategories.Timer).Invoke(
						PSLog.Format(BingoLogCategories.Timer, "Performing last resource auto buy!"));

					this.BuyCards(1, true);
					purchaseCards = true;
				}

				if (purchaseCards)
				{
					this.timerWidget.Running = false;
					this.gameScene.OpenLoadingCardsPopup ();
				}
			};
		}
	}

	public void UpdateTimer(bool isGameState, long timeInit, int durationGame, int durationStore)
	{
		this.InitTimer();

		this.timerWidget.Init(TimerWidget.TimerMode.CountDown,
			TimeUtils.CurrentTimeMillis(),
			(timeInit + durationStore + (isGameState ? durationGame : 0)) + gameClient.TimeOffset, TimerWidget.ProgressDirection.Right);

		timerWidget.DisplayMode = TimeUtils.DisplayType.HoursMinutesSecondsSpecial;
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		for (int i = 0; i < this.buyButtons.Length; ++i)
		{
			if (this.buyButtons[i] != null)
			{
				this.buyButtons[i].Update();
			}
		}
	}

	public void SetLuckyBallInfo(int price, CurrencyType currency)
	{

	}

	public void DisableLuckyBallBuyButton()
	{
		this.luckyBallEnabled = false;
		if (bingoGameClient.IsInRoockieRoom())
		{
			luckyBallButton.SetActive(false);
		}
		else
		{
			this.luckyBallButton.GetComponent<Button>().Disable();
			this.luckyBallButton.GetComponent<tk2dBaseSprite>().SetSprite("ico_bola-de-la-suerte-numero");
			luckyBallParticle.SetActive(true);
		}
	}

	public void HideLuckyBallButton()
	{
		this.luckyBallButton.gameObject.SetActive(false);
		if (this.IsPopupOpen<PopupBingoLuckyBall>())
		{
			this.ClosePopup<PopupBingoLuckyBall>();
		}
	}

	public void ShowLuckyBallButton()
	{
		this.luckyBallButton.gameObject.SetActive(true);
	}

	public void EnableLuckyBallBuyButton()
	{
		this.luckyBallEnabled = true;
		this.luckyBallButton.GetComponent<Button>().Enable();
		this.luckyBallButton.GetComponent<tk2dBaseSprite>().SetSprite("ico_bola-de-la-suerte");
	}

	public void EnableAutoBuy(bool enable)
	{
		autoBuyEnabled = enable;
	}

	public void UpdateAutoBuy(int cards, int games)
	{
		this.AutoCards = cards;
		this.AutoGames = games;

		if (this.sliderCards != null && this.sliderGames != null)
		{
			this.sliderCards.SetValue(this.autoBuyEnabled ? cards : 0);
			this.sliderGames.SetValue(this.autoBuyEnabled ? games : 0);
		}

		if (cards > 0 && games > 0)
		{
			this.autoPurchaseContent.SetActive(false);
			this.autoPurchaseMessage.SetActive(true);

			tk2dTextMesh LabelCardsAutoBuy = this.GetChildLabel("CardsAutoBuyLabel");
			tk2dTextMesh LabelGamesAutoBuy = this.GetChildLabel("GamesAutoBuyLabel");

			LabelCardsAutoBuy.text =
				SingletonDefault<Locales>.GetInstance().Get("BingoGameScene.AutomaticPurchase4", cards);
			LabelGamesAutoBuy.text =
				SingletonDefault<Locales>.GetInstance().Get("BingoGameScene.AutomaticPurchase6", games);

			Button ButtonCancel = this.GetChildButton("ButtonCancel");

			ButtonCancel.OnTouched = delegate(Button _)
			{
				// Enviamos en el mensaje que no queremos compra automática
				this.bingoGameClient.RequestAutoBuy(0, 0);
			};
		}
		else
		{
			this.autoPurchaseContent.SetActive(true);
			this.autoPurchaseMessage.SetActive(false);
		}
	}

	public void UpdateGiftedNumberCards(int numCards = -1, int _usedGiftCards = 0)
	{
		var bingoGiftButton = this.buyButtons.First();
		if (bingoGiftButton != null)
		{
			bingoGiftButton.UpdateGiftedNumberCards(numCards == -1 ? bingoGiftButton.Gifts : numCards, _usedGiftCards);
		}
	}
		
	public void OnBingoStatusReceived(BingoStatus status)
	{
		this.autoBuyEnabled = this.AutoGames != 0 && this.AutoCards != 0 || status.GetAutoBuyConfig(ref this.AutoGames, ref this.AutoCards);
		UpdateAutoBuy(this.AutoCards, this.AutoGames);

		freeCardsAmount = status.FreeCardsAmount;

		this.purchasedCards = status.GetPurchasedCardsIds().ToList();
		this.remainingCardsList = status.GetRemainingCardsIds().ToList();

		if (remainingCardsList.Count == 0 && purchasedCards.Count == 0)
		{
			remainingCardsList.AddUniqueRange(roomCards);
		}

		if (remainingCardsList != null && remainingCardsList.Count > 0 || (purchasedCards != null && purchasedCards.Count>0))
		{
			roomCards.Clear();
			roomCards.AddUniqueRange(remainingCardsList);
			roomCards.AddUniqueRange(purchasedCards);
		}

		int remainingFreeCards = status.GetRemainingGifts();

		this.UpdateCardsBought(this.purchasedCards.ToArray(), this.remainingCardsList.ToArray());
	}

	private IEnumerator ShowAutoBuyTab()
	{
		TabWidget tabs = this.GetComponent<TabWidget>();
		while (tabs.InTransition)
		{
			yield return new WaitForSeconds(0.2f);
		}

		TabButton button = this.GetChildWidget<TabButton>("ButtonAutomatic");
		tabs.OnTabButtonSelected(button);
		button.Check(true);
	}

	void OnEnable()
	{
		if (autoBuyEnabled)
		{
			this.StartCoroutine(ShowAutoBuyTab());
		}
	}

	public void BuyCards(int numCards, bool onZero)
	{
		if (numCards > 0)
		{
			//Miramos si tenemos que abrir el popup del tutorial para explicar el timer
			GameObject popup = GameObject.Find("PopupBingoTutorial");
			PopupBingoTutorial script;
			if (popup != null)
			{
				script = popup.GetComponent<PopupBingoTutorial>();
				if (script.TutorialTag.Equals("buttons"))
				{
					script.Close();
					bool isOpen = this.IsPopupOpen<PopupBingoTutorial>();
					if (!isOpen)
						(GameController.Instance.CurrentScene as TaldaRio.Node).OpenPopup<PopupBingoTutorial>("Bingo/Prefabs/Popups",
							delegate (PopupBingoTutorial p) {
								p.Init(GetChildGameObject("TimerClock"), PopupBingoTutorial.ArrowPos.Timer, "timer");
							});
				}
			}

			var cards = this.GetCardsToPurchase(numCards);

			this.bingoGameClient.BuyCards(cards, onZero);

			this.purchasedCardsSent.AddUniqueRange(cards.ToList());
		}
	}

	public void UseGiftCards(int numCards, Button button)
	{
		if (numCards > 0)
		{
			var cards = GetCardsToPurchase(numCards);

			this.bingoGameClient.UseGiftCards(cards);
			this.purchasedCardsSent.AddUniqueRange(cards.ToList());

			button.Disable();
		}
	}

	private int[] GetCardsToPurchase(int numCards)
	{
		var ids = new List<int>();
		var remainingIds = remainingCardsList.GetRange(0, remainingCardsList.Count);

		for (int i = 0; i < numCards; ++i)
		{
			if (remainingIds.Count == 0)
				break;

			var index = UnityEngine.Random.Range(0, remainingIds.Count);
			ids.Add(remainingIds[index]);
			remainingIds.RemoveAt(index);
		}

		return ids.ToArray();
	}

	public void UpdateCardsBought(int[] purchasedCards, int[] remainingCardsList)
	{
		this.purchasedCardsSent = purchasedCards.ToList ();
		purchasedCardsConfirmed = purchasedCards.ToList();
		this.remainingCardsList = remainingCardsList.ToList ();

		var remainingCards = maxRoomCards - this.purchasedCardsSent.Count;

		for (int i = 0; i < this.buyButtons.Length; ++i)
		{
			if (this.buyButtons[i] != null)
			{
				this.buyButtons[i].UpdateState(remainingCards);
			}
		}

		if (this.LabelNumCardsBought != null)
		{
			this.LabelNumCardsBought.text = this.purchasedCardsSent.Count.ToString();
		}

	}

	public void CancelLastBuy()
	{
		this.purchasedCardsSent = new List<int>(purchasedCardsConfirmed);
	}

	public void HideBuyButtons(bool hide)
	{
		this.tabButtons.SetActive(!hide);
		this.tabContent.SetActive(!hide);
	}

	public void ResetUseGiftCards()
	{
		for (int i = 0; i < this.buyButtons.Length; ++i)
		{
			if (this.buyButtons[i] != null)
			{
				this.buyButtons[i].CanUseGiftCards = false;
			}
		}
	}

}
