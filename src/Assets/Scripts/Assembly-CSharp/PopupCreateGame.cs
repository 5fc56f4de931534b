using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Extensions;
using PriroVio;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupCreateGame : Popup
{
	[Serializable]
	public class GameMode
	{
		public string ServerKey;

		public string LocaleKey;

		public bool ForcePairs;

		public int[] AllowedNumPlayers = new int[2] { 2, 4 };

		public bool ThreePlayersOnlyInPrivate = true;

		public GameMode()
		{
		}

		public GameMode(Hashtable hash)
		{
			ServerKey = hash.Get("ServerKey", string.Empty);
			LocaleKey = hash.Get("LocaleKey", string.Empty);
			AllowedNumPlayers = hash.GetList("AllowedNumPlayers", AllowedNumPlayers.ToList()).ToArray();
			ThreePlayersOnlyInPrivate = hash.Get("ThreePlayersOnlyInPrivate", true);
			ForcePairs = hash.Get("ForcePairs", false);
		}
	}

	public const string LAST_MODE_PREF = "game.creategame.lastmode";

	public GameObject CreateGameFriendWidget;

	private static readonly string[] gameConfigOrdering = new string[4] { "ImagePrivateGame", "ImagePairsGame", "ImageRoundsGame", "ImageFastGame" };

	private Item privateGameItem;

	private Item pairsGameItem;

	private Item fastGameItem;

	private bool hasPrivateGameItem;

	private bool hasPairsGameItem;

	private bool hasFastGameItem;

	private long minCoins = 6000L;

	private GameMode[] gameModes;

	private int currentGameModeIndex;

	private bool hasRounds;

	private int betIncrement = 60;

	private int defaultSliderPercent = 30;

	private const int max = 500000000;

	private long betCoins;

	private readonly int inventoryBaseRequestId = (int)((DateTime.UtcNow.Ticks % 2147483647L));

	private tk2dTextMesh labelBetPrice;

	private CheckBox checkBoxPlayers2;

	private CheckBox checkBoxPlayers3;

	private CheckBox checkBoxPlayers4;

	private Node privateGameConfig;

	private Node roundsGameConfig;

	private Node pairsGameConfig;

	private Node fastGameConfig;

	private CheckBox checkBoxPrivateGame;

	private CheckBox checkBoxRoundsGame;

	private CheckBox checkBoxPairsGame;

	private CheckBox checkBoxFastGame;

	private Slider sliderBar;

	private Button buttonInviteFriendsFacebook;

	private Button buttonInviteFriendsNative;

	private readonly List<Node> displayedGameOptions = new List<Node>();

	private long roundsGameMinimumBet;

	private long[] sliderSlicesCoins;

	private const string NUM_PLAYERS_KEY = "creategame.players";

	private const string ROUNDS_KEY = "creategame.rounds";

	private const string PAIRS_KEY = "creategame.pairs";

	private const string FAST_KEY = "creategame.fast";

	private bool usingPrefs;

	private readonly List<CreateGameFriendWidget> listFriends = new List<CreateGameFriendWidget>();

	private GameMode currentGameMode
	{
		get
		{
			return gameModes[currentGameModeIndex];
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = delegate
		{
			Close();
		};
		GetChildButton("ButtonCreate").OnTouched = delegate
		{
			CreateGame();
		};
		buttonInviteFriendsFacebook = GetChildButton("ButtonInviteFriendsFacebook");
		buttonInviteFriendsFacebook.OnTouched = delegate
		{
			OpenPopup<PopupInviteFriends>(delegate(PopupInviteFriends p)
			{
				p.Init(null, null, null, null);
			});
		};
		buttonInviteFriendsNative = GetChildButton("ButtonInviteFriendsNative");
		buttonInviteFriendsNative.OnTouched = delegate
		{
			GetLinkAndShareIt();
		};
		PreloadChildren();
		HideGameConfigs();
		roundsGameMinimumBet = GameController.GetGlobalInt("rounds_game_minimum_bet", 0);
	}

	private void GetLinkAndShareIt()
	{
		GetShareLink(delegate(string link)
		{
			PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.ShareController.ShareUrl(link, "Iniciar partida");
		});
	}

	private void GetShareLink(Action<string> Callback)
	{
		string text = string.Format("{0}/api/user/match/{1}/{2}/link", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel());
		text = BaseAuthentication.ExtraParams.AddToUrl(text);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("coins", betCoins.ToString());
		dictionary.Add("players", GetNumPlayers().ToString());
		text = text.BuildURL(dictionary, false);
		PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(text, delegate(HTTPClient.ResponseData response)
		{
			if (response.HasError)
			{
				Callback(string.Empty);
				return;
			}
			Hashtable hashtable = response.Data.FromJSONString();
			if (!hashtable.ContainsKey("url"))
			{
				Callback(string.Empty);
			}
			else
			{
				Callback(hashtable.GetString("url", string.Empty));
			}
		}, 30f);
	}

	protected override void OnStart()
	{
		base.OnStart();
		LoadGameConfigs();
		InitPlayerButtonsDelegates();
		Node.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder");
		if (PlayerPrefs.HasKey("creategame.players") || PlayerPrefs.HasKey("creategame.rounds") || PlayerPrefs.HasKey("creategame.pairs") || PlayerPrefs.HasKey("creategame.fast"))
		{
			LoadPrefsConfig();
		}
	}

	private void PreloadChildren()
	{
		checkBoxPlayers2 = GetChildCheckBox("CheckBoxPlayers2");
		checkBoxPlayers3 = GetChildCheckBox("CheckBoxPlayers3");
		checkBoxPlayers4 = GetChildCheckBox("CheckBoxPlayers4");
		privateGameConfig = GetChildNode("ImagePrivateGame");
		roundsGameConfig = GetChildNode("ImageRoundsGame");
		pairsGameConfig = GetChildNode("ImagePairsGame");
		fastGameConfig = GetChildNode("ImageFastGame");
		checkBoxPrivateGame = privateGameConfig.GetChildCheckBox("CheckBox");
		checkBoxRoundsGame = roundsGameConfig.GetChildCheckBox("CheckBox");
		checkBoxPairsGame = pairsGameConfig.GetChildCheckBox("CheckBox");
		checkBoxFastGame = fastGameConfig.GetChildCheckBox("CheckBox");
	}

	private void InitPlayerButtonsDelegates()
	{
		SetCheckBoxPlayersDelegate(checkBoxPlayers2);
		SetCheckBoxPlayersDelegate(checkBoxPlayers3);
		SetCheckBoxPlayersDelegate(checkBoxPlayers4);
		checkBoxPairsGame.OnTouched += delegate
		{
			if (!checkBoxPlayers4.IsChecked())
			{
				checkBoxPlayers4.OnTouched(checkBoxPlayers4);
			}
			if (currentGameMode.ForcePairs)
			{
				checkBoxPairsGame.Check();
			}
			CheckAndResolveNumPlayersGameModeConflicts();
		};
		checkBoxPrivateGame.OnTouched += delegate
		{
			CheckAndResolveNumPlayersGameModeConflicts();
		};
		checkBoxRoundsGame.OnTouched += delegate
		{
			CheckMinimumBetForRoundsGame();
		};
		CheckAndResolveNumPlayersGameModeConflicts();
	}

	private void CheckMinimumBetForRoundsGame()
	{
		if (roundsGameMinimumBet <= 0 || !checkBoxRoundsGame.IsChecked())
		{
			return;
		}
		if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.Coins < roundsGameMinimumBet)
		{
			checkBoxRoundsGame.SetChecked(false);
			Node.CurrentScene.OpenPopup<PopupGeneric>(delegate(PopupGeneric popup)
			{
				popup.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupGeneric.RoundsGameNotEnoughCoinsTitle"), Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupGeneric.RoundsGameNotEnoughCoinsDesc", Convert.ToString(roundsGameMinimumBet)), 1, null, null);
				popup.buttonAccept.OnTouched = delegate
				{
					popup.Close();
					PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestCurrencyPacks(CurrencyType.Coins);
				};
			});
		}
		else if (betCoins < roundsGameMinimumBet)
		{
			SetBetToBeGreaterThan(roundsGameMinimumBet);
		}
	}

	private void SetBetToBeGreaterThan(long floorValue)
	{
		int firstSliceWithMoreCoinsThan = GetFirstSliceWithMoreCoinsThan(floorValue);
	}

	private int GetFirstSliceWithMoreCoinsThan(long coins)
	{
		for (int i = 0; i < sliderSlicesCoins.Length; i++)
		{
			if (sliderSlicesCoins[i] >= coins)
			{
				return i;
			}
		}
		return sliderSlicesCoins.Length - 1;
	}

	private long GetFirstBetWithMoreCoinsThan(long bet)
	{
		for (int i = 0; i < sliderSlicesCoins.Length; i++)
		{
			if (sliderSlicesCoins[i] >= bet)
			{
				return sliderSlicesCoins[i];
			}
		}
		return minCoins;
	}

	private void SetNumPlayers(CheckBox checkBox)
	{
		checkBoxPlayers2.Uncheck();
		checkBoxPlayers3.Uncheck();
		checkBoxPlayers4.Uncheck();
		checkBox.Check();
		CheckAndResolveNumPlayersGameModeConflicts();
	}

	private void SetNumPlayers(int amount)
	{
		checkBoxPlayers2.Uncheck();
		checkBoxPlayers3.Uncheck();
		checkBoxPlayers4.Uncheck();
		switch (amount)
		{
		case 2:
			checkBoxPlayers2.Check();
			break;
		case 3:
			checkBoxPlayers3.Check();
			break;
		case 4:
			checkBoxPlayers4.Check();
			break;
		default:
			checkBoxPlayers2.Check();
			break;
		}
	}

	private void SetCheckBoxPlayersDelegate(CheckBox checkBoxPlayer)
	{
		checkBoxPlayer.OnTouched += delegate
		{
			SetNumPlayers(checkBoxPlayer);
		};
	}

	public void Init(bool hasRounds, int minCoins, GameMode[] gameModes, int defaultGameModeIndex = 0)
	{
		this.hasRounds = hasRounds;
		this.minCoins = minCoins;
		betCoins = minCoins;
		this.gameModes = gameModes;
		labelBetPrice = GetChildLabel("LabelBetPrice");
		DrawBet();
		RefreshSocialUI();
		currentGameModeIndex = ((gameModes == null) ? 0 : Mathf.Clamp(PlayerPrefs.GetInt("game.creategame.lastmode", defaultGameModeIndex), 0, gameModes.Length - 1));
		ApplyGameMode();
		InitGameModeConfig();
	}

	private void InitGameModeConfig()
	{
		Button childButton = GetChildButton("ButtonGameModePrev");
		Button childButton2 = GetChildButton("ButtonGameModeNext");
		childButton.OnTouched = delegate
		{
			currentGameModeIndex = Utils.Mod(currentGameModeIndex - 1, gameModes.Length);
			ApplyGameMode();
		};
		childButton2.OnTouched = delegate
		{
			currentGameModeIndex = Utils.Mod(currentGameModeIndex + 1, gameModes.Length);
			ApplyGameMode();
		};
		if (gameModes.Length == 1)
		{
			childButton.SetActive(false);
			childButton2.SetActive(false);
			tk2dTextMesh childLabel = GetChildLabel("ButtonCreate/LabelMode");
			if ((bool)childLabel)
			{
				childLabel.SetActive(false);
			}
			tk2dTextMesh childLabel2 = GetChildLabel("ButtonCreate/LabelCreate");
			if ((bool)childLabel2)
			{
				childLabel2.transform.localPosition = Vector3.zero;
			}
		}
	}

	private void ApplyGameMode()
	{
		InitGameMode();
		CheckAndResolveNumPlayersGameModeConflicts();
		GameMode gameMode = currentGameMode;
		if (gameMode.ForcePairs && checkBoxPlayers4.IsChecked())
		{
			checkBoxPairsGame.Check();
		}
		tk2dTextMesh childLabel = GetChildLabel("ButtonCreate/LabelMode");
		if (gameMode.LocaleKey == null)
		{
			childLabel.SetActive(false);
		}
		else
		{
			childLabel.text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(gameMode.LocaleKey);
		}
	}

	private bool CheckNumPlayersGameModeConflicts(int numPlayers)
	{
		GameMode gameMode = currentGameMode;
		bool flag = checkBoxPairsGame.IsChecked();
		bool flag2 = checkBoxPrivateGame.IsChecked();
		if (!gameMode.AllowedNumPlayers.Contains(numPlayers))
		{
			return false;
		}
		switch (numPlayers)
		{
		case 2:
			if (flag)
			{
				return false;
			}
			break;
		case 3:
			if (flag)
			{
				return false;
			}
			if (gameMode.ThreePlayersOnlyInPrivate && !flag2)
			{
				return false;
			}
			break;
		case 4:
			break;
		}
		return true;
	}

	private void InitGameMode()
	{
		checkBoxPlayers2.SetActive(false);
		checkBoxPlayers3.SetActive(false);
		checkBoxPlayers4.SetActive(false);
		bool flag = false;
		foreach (int allowedNumPlayer in currentGameMode.AllowedNumPlayers)
		{
			switch (allowedNumPlayer)
			{
			case 2:
				checkBoxPlayers2.SetChecked(!flag);
				checkBoxPlayers2.SetActive(true);
				flag = true;
				break;
			case 4:
				checkBoxPlayers4.SetChecked(!flag);
				checkBoxPlayers4.SetActive(true);
				flag = true;
				break;
			case 3:
				checkBoxPlayers3.SetChecked(!flag);
				checkBoxPlayers3.SetActive(true);
				flag = true;
				break;
			}
		}
	}

	private void CheckAndResolveNumPlayersGameModeConflicts()
	{
		int num = FindNumPlayers();
		if (num == 4 && currentGameMode.ForcePairs)
		{
			checkBoxPairsGame.Check();
		}
		if (num != 4 && checkBoxPairsGame.IsChecked())
		{
			checkBoxPairsGame.Uncheck();
		}
		if (num == 3 && currentGameMode.ThreePlayersOnlyInPrivate)
		{
			checkBoxPrivateGame.Check();
		}
	}

	private void UpdatePanelPlayers()
	{
	}

	private void HideGameConfigs()
	{
		privateGameConfig.gameObject.SetActive(false);
		roundsGameConfig.gameObject.SetActive(false);
		pairsGameConfig.gameObject.SetActive(false);
		fastGameConfig.gameObject.SetActive(false);
		roundsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
		roundsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
	}

	private void LoadGameConfigs()
	{
		Dictionary<string, List<Item>> itemsByEquipmentType = gameClient.ItemsByEquipmentType;
		privateGameItem = itemsByEquipmentType.GetOrDefault("lobby.private.game").NullToEmpty().FirstOrDefault();
		pairsGameItem = itemsByEquipmentType.GetOrDefault("lobby.pair.game").NullToEmpty().FirstOrDefault();
		fastGameItem = itemsByEquipmentType.GetOrDefault("lobby.fast.game").NullToEmpty().FirstOrDefault();
		if (hasRounds)
		{
			AddGameConfig(roundsGameConfig);
		}
		if (gameClient.FreePrivateGame)
		{
			AddGameConfig(privateGameConfig);
			hasPrivateGameItem = true;
			privateGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
			privateGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
		}
		else if (privateGameItem != null)
		{
			AddGameConfig(privateGameConfig);
			RequestInventory(privateGameItem, inventoryBaseRequestId);
		}
		if (gameClient.FreePairsGame)
		{
			AddGameConfig(pairsGameConfig);
			hasPairsGameItem = true;
			pairsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
			pairsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
		}
		else if (pairsGameItem != null)
		{
			AddGameConfig(pairsGameConfig);
			RequestInventory(pairsGameItem, inventoryBaseRequestId + 1);
		}
		if (gameClient.FreeFastGame)
		{
			AddGameConfig(fastGameConfig);
			hasFastGameItem = true;
			fastGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
			fastGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
		}
		else if (fastGameItem != null)
		{
			AddGameConfig(fastGameConfig);
			RequestInventory(fastGameItem, inventoryBaseRequestId + 2);
		}
		SortGameConfigs();
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		SubscribeToServerExtension("store.inventory", OnReceivedInventory);
	}

	private void AddGameConfig(Node configNode)
	{
		displayedGameOptions.Add(configNode);
		configNode.gameObject.SetActive(true);
	}

	private void SortGameConfigs()
	{
		displayedGameOptions.Sort((Node n1, Node n2) => Array.IndexOf(gameConfigOrdering, n1.name) - Array.IndexOf(gameConfigOrdering, n2.name));
		for (int i = 0; i < displayedGameOptions.Count; i++)
		{
			Node node = displayedGameOptions[i];
			Transform childTransform = GetChildTransform("GameConfigVirtualPosition" + i);
			node.transform.localPosition = childTransform.localPosition;
		}
	}

	private void OnReceivedInventory(ISFSObject obj)
	{
		Inventory inventory = new Inventory(obj);
		if (inventory.RequestId == inventoryBaseRequestId)
		{
			UpdateConfigItem(privateGameConfig, privateGameItem, inventory);
		}
		if (inventory.RequestId == inventoryBaseRequestId + 1)
		{
			UpdateConfigItem(pairsGameConfig, pairsGameItem, inventory);
		}
		if (inventory.RequestId == inventoryBaseRequestId + 2)
		{
			UpdateConfigItem(fastGameConfig, fastGameItem, inventory);
		}
	}

	private void RequestInventory(Item sample, int requestId)
	{
		ItemScope? scope = sample.Scope;
		string[] equipmentTypes = sample.EquipmentTypes;
		if (scope.HasValue && equipmentTypes.Length == 1)
		{
			gameClient.RequestInventory(scope.Value, equipmentTypes[0], requestId);
		}
		else
		{
			Debug.Log("RequestInventory: Not the item you're looking for: " + sample.GetDump());
		}
	}

	private void UpdateConfigItem(Node configNode, Item sample, Inventory inventory)
	{
		InventoryItem inventoryItem = inventory.Items.Find((InventoryItem item) => sample.EquipmentTypes[0].Equals(item.Item.EquipmentTypes[0]));
		if (inventoryItem != null)
		{
			if (sample.Equals(privateGameItem))
			{
				hasPrivateGameItem = true;
			}
			if (sample.Equals(pairsGameItem))
			{
				hasPairsGameItem = true;
				if (!usingPrefs)
				{
					checkBoxPairsGame.Check();
					SetNumPlayers(checkBoxPlayers4);
				}
			}
			if (sample.Equals(fastGameItem))
			{
				hasFastGameItem = true;
				if (!usingPrefs)
				{
					checkBoxFastGame.Check();
				}
			}
			CheckAndResolveNumPlayersGameModeConflicts();
		}
		tk2dTextMesh childLabel = configNode.GetChildLabel("LabelPrice");
		tk2dSprite childSprite = configNode.GetChildSprite("SpriteCurrency");
		if (inventoryItem == null)
		{
			bool globalFlag = GameController.GetGlobalFlag("game.create_game_items_prefer_credits");
			int num = 0;
			int num2 = 0;
			if (sample.CostCoins.HasValue)
			{
				num = sample.CostCoins.Value;
			}
			if (sample.CostCredits.HasValue)
			{
				num2 = sample.CostCredits.Value;
			}
			childLabel.text = ((!globalFlag) ? num.ToString() : num2.ToString());
			childSprite.SetSprite((!globalFlag) ? "coin" : "credits");
		}
		else
		{
			childLabel.gameObject.SetActive(false);
			childSprite.gameObject.SetActive(false);
		}
	}

	public void RefreshSocialUI()
	{
		if (gameClient.Player.Friends.Count == 0)
		{
			base.transform.FindChild("PanelRight").gameObject.SetActive(false);
			GetChildLabel("LabelNoFriends").text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupCreateGame.noBuddies");
			return;
		}
		base.transform.FindChild("PanelRight").gameObject.SetActive(true);
		buttonInviteFriendsFacebook.gameObject.SetActive(true);
		base.transform.FindChild("PanelRightDisconnected").gameObject.SetActive(false);
		DrawFriends();
	}

	private void DrawBet()
	{
		long coins = gameClient.Player.UserVariables.Coins;
		float num = (float)(coins * defaultSliderPercent) / 100f;
		long num2 = ((coins >= minCoins * 100) ? ((coins >= minCoins * 180) ? ((coins >= minCoins * 660) ? ((coins >= minCoins * 1060) ? ((coins < minCoins * 4460) ? (((coins - minCoins * 660) / (minCoins * 200) + 80 - 1) / 1) : 99) : (((coins - minCoins * 260) / (minCoins * 20) + 60 - 1) / 1)) : (((coins - minCoins * 60) / (minCoins * 10) + 40 - 1) / 1)) : (((coins - minCoins * 20) / (minCoins * 2) + 20 - 1) / 1)) : (((coins / minCoins - 1) / 1)));
		sliderSlicesCoins = new long[num2 + 1];
		for (int i = 0; i <= num2; i++)
		{
			int num3 = i + 1;
			sliderSlicesCoins[i] = ((coins >= minCoins * 100 && num3 > 20) ? ((coins >= minCoins * 180 && num3 > 40) ? ((coins >= minCoins * 660 && num3 > 60) ? ((coins >= minCoins * 1060 && num3 > 80) ? ((coins >= minCoins * 4460 && num3 > 99) ? coins : (minCoins * 660 + (num3 - 80) * (minCoins * 200))) : (minCoins * 260 + (num3 - 60) * (minCoins * 20))) : (minCoins * 60 + (num3 - 40) * (minCoins * 10))) : (minCoins * 20 + (num3 - 20) * (minCoins * 2))) : (num3 * minCoins));
		}
		if (num2 < 1)
		{
			num2 = 1L;
			num = minCoins;
		}
		float step = 1f / (float)num2;
		sliderBar = GetChildWidget<Slider>("Slider");
		sliderBar.Continous = false;
		long num4 = ((!((double)num >= (double)minCoins)) ? minCoins : GetFirstBetWithMoreCoinsThan((long)num));
		betCoins = num4;
		sliderBar.DefaultValue = betCoins;
		sliderBar.Step = step;
		sliderBar.Max = coins;
		if (betCoins > 500000000)
		{
			betCoins = 500000000L;
		}
		labelBetPrice.text = betCoins.ToStringLocale();
		sliderBar.OnValueChanged += delegate(float oldValue, float newValue, float sanitizedValue)
		{
			float num5 = Mathf.Floor(newValue * 100f);
			if (num5 == -100f)
			{
				num5 = 100f;
			}
			int num6 = Mathf.CeilToInt((float)num2 * num5 / 100f);
			if (coins > minCoins)
			{
				betCoins = sliderSlicesCoins[(sliderSlicesCoins.Length > 1) ? num6 : 0];
				if (betCoins > 500000000)
				{
					betCoins = 500000000L;
				}
			}
			else
			{
				betCoins = minCoins;
			}
			labelBetPrice.text = betCoins.ToStringLocale();
		};
	}

	private void DrawFriends()
	{
		for (int i = 0; i < listFriends.Count; i++)
		{
			CreateGameFriendWidget createGameFriendWidget = listFriends[i];
			listFriends[i] = null;
			Destroy(createGameFriendWidget.gameObject);
		}
		listFriends.Clear();
		int num = 0;
		foreach (Transform item in base.transform.FindChild("PanelRight").FindChild("VirtualListFriends"))
		{
			if (num >= gameClient.Player.Friends.Count)
			{
				break;
			}
			GameObject gameObject = InstantiateObject(CreateGameFriendWidget, item.transform);
			gameObject.transform.position = item.gameObject.transform.position;
			CreateGameFriendWidget component = gameObject.GetComponent<CreateGameFriendWidget>();
			component.Init(gameClient.Player.Friends[num], defaultZ);
			listFriends.Add(component);
			num++;
		}
		GetChildLabel("LabelDisconnectedFriends").text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupCreateGame.online", GetNumDisconnectedFriends());
	}

	private void CreateGame()
	{
		PersistentSingleton<Traveler, ShowInHierarchy>.Instance.ShowLoadingPopup(delegate
		{
			bool privateGame = (privateGameItem != null || hasPrivateGameItem) && checkBoxPrivateGame.IsChecked();
			bool roundsGame = checkBoxRoundsGame.IsChecked();
			bool pairsGame = (pairsGameItem != null || hasPairsGameItem) && checkBoxPairsGame.IsChecked();
			bool fastGame = (fastGameItem != null || hasFastGameItem) && checkBoxFastGame.IsChecked();
			string[] invitees = GetFriendsChecked();
			int numPlayers = GetNumPlayers();
			bool useCredits = GameController.GetGlobalFlag("game.create_game_items_prefer_credits");
			Action step = delegate
			{
				if (privateGame && !hasPrivateGameItem)
				{
					gameClient.RequestStoreBuy(privateGameItem, (!useCredits) ? CurrencyType.Coins : CurrencyType.Credits);
				}
				else if (pairsGame && !hasPairsGameItem)
				{
					gameClient.RequestStoreBuy(pairsGameItem, (!useCredits) ? CurrencyType.Coins : CurrencyType.Credits);
				}
				else if (fastGame && !hasFastGameItem)
				{
					gameClient.RequestStoreBuy(fastGameItem, (!useCredits) ? CurrencyType.Coins : CurrencyType.Credits);
				}
				else if (gameModes.Length == 1)
				{
					gameClient.RequestNewRoom(numPlayers, betCoins, privateGame, roundsGame, pairsGame, fastGame, invitees, null);
				}
				else
				{
					gameClient.RequestNewRoom(numPlayers, betCoins, privateGame, roundsGame, pairsGame, fastGame, invitees, currentGameMode.ServerKey);
				}
			};
			SubscribeToServerExtension("store.buy", delegate(ISFSObject obj)
			{
				int @int = obj.GetInt("id");
				if (privateGameItem != null && @int == privateGameItem.Id)
				{
					hasPrivateGameItem = true;
				}
				if (pairsGameItem != null && @int == pairsGameItem.Id)
				{
					hasPairsGameItem = true;
				}
				if (fastGameItem != null && @int == fastGameItem.Id)
				{
					hasFastGameItem = true;
				}
				step();
			});
			PlayerPrefs.SetInt("game.creategame.lastmode", currentGameModeIndex);
			step();
			if (PlayerPrefs.HasKey("lobby.playnow.remember") && !currentGameMode.ServerKey.Equals(PlayerPrefs.GetString("lobby.playnow.remember")))
			{
				PlayerPrefs.DeleteKey("lobby.playnow.remember");
			}
			SaveConfig();
		}, null, true);
	}

	private void SaveConfig()
	{
		PlayerPrefs.SetInt("creategame.players", GetNumPlayers());
		PlayerPrefs.SetInt("creategame.rounds", (!checkBoxRoundsGame.IsChecked()) ? 0 : 1);
		PlayerPrefs.SetInt("creategame.pairs", (!checkBoxPairsGame.IsChecked()) ? 0 : 1);
		PlayerPrefs.SetInt("creategame.fast", (!checkBoxFastGame.IsChecked()) ? 0 : 1);
	}

	private void LoadPrefsConfig()
	{
		usingPrefs = true;
		SetNumPlayers((!PlayerPrefs.HasKey("creategame.players")) ? 2 : PlayerPrefs.GetInt("creategame.players"));
		int num = ((!PlayerPrefs.HasKey("creategame.rounds")) ? 0 : PlayerPrefs.GetInt("creategame.rounds"));
		int num2 = ((!PlayerPrefs.HasKey("creategame.pairs")) ? 0 : PlayerPrefs.GetInt("creategame.pairs"));
		int num3 = ((!PlayerPrefs.HasKey("creategame.fast")) ? 0 : PlayerPrefs.GetInt("creategame.fast"));
		checkBoxRoundsGame.SetChecked(num == 1);
		checkBoxPairsGame.SetChecked(num2 == 1);
		checkBoxFastGame.SetChecked(num3 == 1);
	}

	private void OpenNotEnoughCoins()
	{
		OpenPopup<PopupSystem>(delegate(PopupSystem p)
		{
			p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.ErrorMessage.2"), 2, null, false, null, true, null, false);
		});
	}

	private int GetNumPlayers()
	{
		return checkBoxPairsGame.IsChecked() ? 4 : (checkBoxPlayers2.IsChecked() ? 2 : (checkBoxPlayers3.IsChecked() ? 3 : (checkBoxPlayers4.IsChecked() ? 4 : 2)));
	}

	private int FindNumPlayers()
	{
		if (checkBoxPlayers2.IsChecked())
		{
			return 2;
		}
		if (checkBoxPlayers3.IsChecked())
		{
			return 3;
		}
		if (checkBoxPlayers4.IsChecked())
		{
			return 4;
		}
		return 0;
	}

	private long GetTotalCost()
	{
		long num = betCoins;
		if (checkBoxPrivateGame.IsChecked() && !hasPrivateGameItem)
		{
			long num2 = num;
			int? costCoins = privateGameItem.CostCoins;
			num = num2 + ((!costCoins.HasValue) ? 0 : costCoins.Value);
		}
		if (checkBoxPairsGame.IsChecked() && !hasPairsGameItem)
		{
			long num3 = num;
			int? costCoins2 = pairsGameItem.CostCoins;
			num = num3 + ((!costCoins2.HasValue) ? 0 : costCoins2.Value);
		}
		if (checkBoxFastGame.IsChecked() && !hasFastGameItem)
		{
			long num4 = num;
			int? costCoins3 = fastGameItem.CostCoins;
			num = num4 + ((!costCoins3.HasValue) ? 0 : costCoins3.Value);
		}
		return num;
	}

	private string[] GetFriendsChecked()
	{
		string[] array = new string[GetNumFriendsChecked()];
		int num = 0;
		foreach (CreateGameFriendWidget listFriend in listFriends)
		{
			if (listFriend.IsSelected())
			{
				array[num] = listFriend.GetNickname();
				num++;
			}
		}
		return array;
	}

	private int GetNumFriendsChecked()
	{
		return listFriends.Count((CreateGameFriendWidget friend) => friend.IsSelected());
	}

	private int GetNumDisconnectedFriends()
	{
		return gameClient.Player.Friends.Count((Friend friend) => !friend.Online);
	}
}
