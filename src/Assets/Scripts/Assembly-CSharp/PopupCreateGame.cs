/*
 * A popup for setting up and creating a game room: player count, a stepped bet slider, optional
 * private, rounds, pairs and fast options, a cycled game mode and friend invites. OnAwake wires
 * the buttons, caches children and hides every option panel. The opener's Init then sets the bet
 * range, the modes and the friends list. OnStart shows the options the player may use and asks the
 * server for the inventory of paid ones; replies mark them owned. CreateGame buys any checked
 * option not yet owned, one purchase per server reply, then requests the room. Init must run
 * before OnStart, because the player checkbox handlers read gameModes.
 */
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
	/// <summary>
	/// One selectable mode: the server key sent with the room request, the label key, which player
	/// counts it allows, and whether it forces pairs or limits three players to private games.
	/// </summary>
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

		/// <summary>
		/// Each key missing from the hashtable falls back to the field defaults, for example
		/// players {2, 4}, three players only in private, and no forced pairs.
		/// </summary>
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

	/// <summary>
	/// Option panels are laid out in this order by name. A panel whose name is absent gets IndexOf
	/// -1 and sorts first.
	/// </summary>
	private static readonly string[] gameConfigOrdering = new string[4] { "ImagePrivateGame", "ImagePairsGame", "ImageRoundsGame", "ImageFastGame" };

	private Item privateGameItem;

	private Item pairsGameItem;

	private Item fastGameItem;

	private bool hasPrivateGameItem;

	private bool hasPairsGameItem;

	private bool hasFastGameItem;

	/// <summary>
	/// Default only; Init replaces it with the caller's minimum bet, which is also the unit step of
	/// the bet slider.
	/// </summary>
	private long minCoins = 6000L;

	private GameMode[] gameModes;

	private int currentGameModeIndex;

	private bool hasRounds;

	private int betIncrement = 60;

	/// <summary>
	/// Share of the player's coins, in percent, used to pick the initial bet in DrawBet.
	/// </summary>
	private int defaultSliderPercent = 30;

	private const int max = 500000000;

	private long betCoins;

	/// <summary>
	/// Base id for inventory requests. The private, pairs and fast requests use base, base+1 and
	/// base+2, and OnReceivedInventory matches replies by these ids.
	/// </summary>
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

	/// <summary>
	/// Bet value for each slider slice, ascending, rebuilt by DrawBet from the player's coins.
	/// </summary>
	private long[] sliderSlicesCoins;

	private const string NUM_PLAYERS_KEY = "creategame.players";

	private const string ROUNDS_KEY = "creategame.rounds";

	private const string PAIRS_KEY = "creategame.pairs";

	private const string FAST_KEY = "creategame.fast";

	/// <summary>
	/// Set once saved choices are loaded, so inventory replies no longer auto-check the pairs and
	/// fast options over them.
	/// </summary>
	private bool usingPrefs;

	private readonly List<CreateGameFriendWidget> listFriends = new List<CreateGameFriendWidget>();

	/// <summary>
	/// Throws if Init has not yet supplied gameModes, and it is only valid while the index is
	/// within the array.
	/// </summary>
	private GameMode currentGameMode
	{
		get
		{
			return gameModes[currentGameModeIndex];
		}
	}

	/// <summary>
	/// Option panels are hidden here; LoadGameConfigs in OnStart shows only those the player may
	/// use.
	/// </summary>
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

	/// <summary>
	/// Asks the game host for a shareable match link carrying the current bet and player count. The
	/// callback gets an empty string on an HTTP error or when the JSON has no "url" key, so callers
	/// must handle empty.
	/// </summary>
	private void GetShareLink(Action<string> Callback)
	{
		string url = string.Format("{0}/api/user/match/{1}/{2}/link", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), ProjectSettings.GetPlatformLabel());
		url = BaseAuthentication.ExtraParams.AddToUrl(url);
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("coins", betCoins.ToString());
		parameters.Add("players", GetNumPlayers().ToString());
		url = url.BuildURL(parameters, false);
		PersistentSingleton<HTTPClient, ReuseGameObject>.Instance.Get(url, delegate(HTTPClient.ResponseData response)
		{
			if (response.HasError)
			{
				Callback(string.Empty);
				return;
			}
			Hashtable json = response.Data.FromJSONString();
			if (!json.ContainsKey("url"))
			{
				Callback(string.Empty);
			}
			else
			{
				Callback(json.GetString("url", string.Empty));
			}
		}, 30f);
	}

	/// <summary>
	/// The saved choices are applied after the option panels and checkbox handlers are set up, so
	/// they override the defaults applied by Init and InitPlayerButtonsDelegates.
	/// </summary>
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

	/// <summary>
	/// The pairs handler first selects four players by invoking the 4-player checkbox's own touch
	/// handler, which clears the other counts. When the mode forces pairs, it checks pairs again,
	/// so the player cannot turn it off.
	/// </summary>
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

	/// <summary>
	/// Does nothing when no minimum is configured (zero or less) or rounds is unchecked. A player
	/// with fewer coins than the minimum has rounds unchecked and is offered the coin store.
	/// Otherwise a bet below the minimum is passed on to SetBetToBeGreaterThan.
	/// </summary>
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

	/// <summary>
	/// Index of the first slice worth at least the given coins, or the last slice when none is.
	/// This assumes the slice array is not empty.
	/// </summary>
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

	/// <summary>
	/// Like GetFirstSliceWithMoreCoinsThan but returns the coin value, falling back to minCoins.
	/// For slices 100..5000 and a bet of 1500, it returns 1500.
	/// </summary>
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

	/// <summary>
	/// Radio behaviour: clears all three counts, checks the touched one, then re-applies the pairs
	/// and private rules for the new count.
	/// </summary>
	private void SetNumPlayers(CheckBox checkBox)
	{
		checkBoxPlayers2.Uncheck();
		checkBoxPlayers3.Uncheck();
		checkBoxPlayers4.Uncheck();
		checkBox.Check();
		CheckAndResolveNumPlayersGameModeConflicts();
	}

	/// <summary>
	/// Used when restoring prefs. Any unsupported count falls back to 2, and unlike the CheckBox
	/// overload it does not re-apply the pairs and private rules.
	/// </summary>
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

	/// <summary>
	/// The saved last mode wins over defaultGameModeIndex and is clamped into range, so a stale
	/// index from a longer mode list cannot go out of bounds. DrawBet must run after labelBetPrice
	/// is fetched, since it writes the bet label.
	/// </summary>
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
		Button buttonGameModePrev = GetChildButton("ButtonGameModePrev");
		Button buttonGameModeNext = GetChildButton("ButtonGameModeNext");
		buttonGameModePrev.OnTouched = delegate
		{
			// Utils.Mod wraps the index, so Prev on mode 0 of 3 goes to mode 2.
			currentGameModeIndex = Utils.Mod(currentGameModeIndex - 1, gameModes.Length);
			ApplyGameMode();
		};
		buttonGameModeNext.OnTouched = delegate
		{
			currentGameModeIndex = Utils.Mod(currentGameModeIndex + 1, gameModes.Length);
			ApplyGameMode();
		};
		// With a single mode, the mode switch and mode label are hidden, and the create label is
		// centred.
		if (gameModes.Length == 1)
		{
			buttonGameModePrev.SetActive(false);
			buttonGameModeNext.SetActive(false);
			tk2dTextMesh labelMode = GetChildLabel("ButtonCreate/LabelMode");
			if ((bool)labelMode)
			{
				labelMode.SetActive(false);
			}
			tk2dTextMesh labelCreate = GetChildLabel("ButtonCreate/LabelCreate");
			if ((bool)labelCreate)
			{
				labelCreate.transform.localPosition = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Resets the player checkboxes to the mode's allowed counts, then applies the pairs and
	/// private rules. A null LocaleKey hides the mode label; the default from the hashtable
	/// constructor is empty rather than null, so such a mode still sets the label text.
	/// </summary>
	private void ApplyGameMode()
	{
		InitGameMode();
		CheckAndResolveNumPlayersGameModeConflicts();
		GameMode gameMode = currentGameMode;
		if (gameMode.ForcePairs && checkBoxPlayers4.IsChecked())
		{
			checkBoxPairsGame.Check();
		}
		tk2dTextMesh labelMode = GetChildLabel("ButtonCreate/LabelMode");
		if (gameMode.LocaleKey == null)
		{
			labelMode.SetActive(false);
		}
		else
		{
			labelMode.text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(gameMode.LocaleKey);
		}
	}

	/// <summary>
	/// True only when the count is allowed by the mode, is not 2 or 3 with pairs checked, and is
	/// not 3 outside a private game in a mode that limits three players to private games.
	/// </summary>
	private bool CheckNumPlayersGameModeConflicts(int numPlayers)
	{
		GameMode gameMode = currentGameMode;
		bool pairsGameChecked = checkBoxPairsGame.IsChecked();
		bool privateGameChecked = checkBoxPrivateGame.IsChecked();
		if (!gameMode.AllowedNumPlayers.Contains(numPlayers))
		{
			return false;
		}
		switch (numPlayers)
		{
		case 2:
			if (pairsGameChecked)
			{
				return false;
			}
			break;
		case 3:
			if (pairsGameChecked)
			{
				return false;
			}
			if (gameMode.ThreePlayersOnlyInPrivate && !privateGameChecked)
			{
				return false;
			}
			break;
		case 4:
			break;
		}
		return true;
	}

	/// <summary>
	/// Only counts listed in AllowedNumPlayers are shown. The first listed one is checked and the
	/// later ones unchecked; for {4, 2}, 4 starts selected.
	/// </summary>
	private void InitGameMode()
	{
		checkBoxPlayers2.SetActive(false);
		checkBoxPlayers3.SetActive(false);
		checkBoxPlayers4.SetActive(false);
		bool alreadyChecked = false;
		foreach (int allowedNumPlayer in currentGameMode.AllowedNumPlayers)
		{
			switch (allowedNumPlayer)
			{
			case 2:
				checkBoxPlayers2.SetChecked(!alreadyChecked);
				checkBoxPlayers2.SetActive(true);
				alreadyChecked = true;
				break;
			case 4:
				checkBoxPlayers4.SetChecked(!alreadyChecked);
				checkBoxPlayers4.SetActive(true);
				alreadyChecked = true;
				break;
			case 3:
				checkBoxPlayers3.SetChecked(!alreadyChecked);
				checkBoxPlayers3.SetActive(true);
				alreadyChecked = true;
				break;
			}
		}
	}

	/// <summary>
	/// Keeps the options consistent with the selected count: four players in a forced-pairs mode
	/// checks pairs, any other count clears pairs, and three players in a private-only mode checks
	/// private.
	/// </summary>
	private void CheckAndResolveNumPlayersGameModeConflicts()
	{
		int numPlayers = FindNumPlayers();
		if (numPlayers == 4 && currentGameMode.ForcePairs)
		{
			checkBoxPairsGame.Check();
		}
		if (numPlayers != 4 && checkBoxPairsGame.IsChecked())
		{
			checkBoxPairsGame.Uncheck();
		}
		if (numPlayers == 3 && currentGameMode.ThreePlayersOnlyInPrivate)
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

	/// <summary>
	/// Each option panel is shown when it is free, with its price hidden and the option marked
	/// owned, or, when the store has a matching item, with an inventory request to learn whether it
	/// is owned. The rounds panel depends only on hasRounds.
	/// </summary>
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
		// The comparison subtracts the two ordering indices, so panels follow gameConfigOrdering.
		// Panel i is then moved to the child "GameConfigVirtualPosition" + i, so there must be one
		// such anchor per shown panel.
		displayedGameOptions.Sort((Node n1, Node n2) => Array.IndexOf(gameConfigOrdering, n1.name) - Array.IndexOf(gameConfigOrdering, n2.name));
		for (int i = 0; i < displayedGameOptions.Count; i++)
		{
			Node configNode = displayedGameOptions[i];
			Transform virtualPosition = GetChildTransform("GameConfigVirtualPosition" + i);
			configNode.transform.localPosition = virtualPosition.localPosition;
		}
	}

	/// <summary>
	/// Each reply updates only the panel whose request id it carries; replies with other ids are
	/// ignored.
	/// </summary>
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

	/// <summary>
	/// Requests the inventory only when the item has a scope and exactly one equipment type; any
	/// other item is just logged.
	/// </summary>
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

	/// <summary>
	/// An owned item is matched by its first equipment type. Owning it marks the option available,
	/// and, unless saved prefs were loaded, pre-checks pairs (with four players) or fast. Unowned
	/// items show their price in credits or coins, following the global flag, with a missing cost
	/// shown as 0.
	/// </summary>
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
		tk2dTextMesh labelPrice = configNode.GetChildLabel("LabelPrice");
		tk2dSprite spriteCurrency = configNode.GetChildSprite("SpriteCurrency");
		if (inventoryItem == null)
		{
			bool preferCredits = GameController.GetGlobalFlag("game.create_game_items_prefer_credits");
			int costCoins = 0;
			int costCredits = 0;
			if (sample.CostCoins.HasValue)
			{
				costCoins = sample.CostCoins.Value;
			}
			if (sample.CostCredits.HasValue)
			{
				costCredits = sample.CostCredits.Value;
			}
			labelPrice.text = ((!preferCredits) ? costCoins.ToString() : costCredits.ToString());
			spriteCurrency.SetSprite((!preferCredits) ? "coin" : "credits");
		}
		else
		{
			labelPrice.gameObject.SetActive(false);
			spriteCurrency.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With no friends, the right panel is hidden and a no-friends message is shown instead of
	/// drawing widgets.
	/// </summary>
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

	/// <summary>
	/// Builds ever-wider bet slices in bands, each a multiple of minCoins: steps of 1x up to 20x,
	/// 2x up to 180x, 10x up to 660x, 20x up to 1060x, then 200x, with the last slice at 100 equal
	/// to all coins. Example with minCoins 100 and 5000 coins: 50 slices of 100..5000, a default of
	/// 30% = 1500, and a slider step of 1/49.
	/// </summary>
	private void DrawBet()
	{
		long coins = gameClient.Player.UserVariables.Coins;
		float defaultBet = (float)(coins * defaultSliderPercent) / 100f;
		// For 15000 coins and minCoins 100, (15000 - 2000) / 200 + 19 = 84, so slice number 85 is
		// 2000 + 65 * 200 = 15000.
		long maxSliceIndex = ((coins >= minCoins * 100) ? ((coins >= minCoins * 180) ? ((coins >= minCoins * 660) ? ((coins >= minCoins * 1060) ? ((coins < minCoins * 4460) ? (((coins - minCoins * 660) / (minCoins * 200) + 80 - 1) / 1) : 99) : (((coins - minCoins * 260) / (minCoins * 20) + 60 - 1) / 1)) : (((coins - minCoins * 60) / (minCoins * 10) + 40 - 1) / 1)) : (((coins - minCoins * 20) / (minCoins * 2) + 20 - 1) / 1)) : (((coins / minCoins - 1) / 1)));
		sliderSlicesCoins = new long[maxSliceIndex + 1];
		for (int i = 0; i <= maxSliceIndex; i++)
		{
			int sliceNumber = i + 1;
			sliderSlicesCoins[i] = ((coins >= minCoins * 100 && sliceNumber > 20) ? ((coins >= minCoins * 180 && sliceNumber > 40) ? ((coins >= minCoins * 660 && sliceNumber > 60) ? ((coins >= minCoins * 1060 && sliceNumber > 80) ? ((coins >= minCoins * 4460 && sliceNumber > 99) ? coins : (minCoins * 660 + (sliceNumber - 80) * (minCoins * 200))) : (minCoins * 260 + (sliceNumber - 60) * (minCoins * 20))) : (minCoins * 60 + (sliceNumber - 40) * (minCoins * 10))) : (minCoins * 20 + (sliceNumber - 20) * (minCoins * 2))) : (sliceNumber * minCoins));
		}
		// With coins at or below minCoins, the index is 0 or -1. Raising it to 1 keeps the step
		// finite, and the bet handler then pins the bet to minCoins.
		if (maxSliceIndex < 1)
		{
			maxSliceIndex = 1L;
			defaultBet = minCoins;
		}
		float step = 1f / (float)maxSliceIndex;
		sliderBar = GetChildWidget<Slider>("Slider");
		sliderBar.Continous = false;
		long initialBet = ((!((double)defaultBet >= (double)minCoins)) ? minCoins : GetFirstBetWithMoreCoinsThan((long)defaultBet));
		betCoins = initialBet;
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
			// Slider value 0.5 gives percent 50 and slice ceil(49 * 50 / 100) = 25, which is 2600
			// in the 5000-coin example.
			float sliderPercent = Mathf.Floor(newValue * 100f);
			if (sliderPercent == -100f)
			{
				sliderPercent = 100f;
			}
			int sliceIndex = Mathf.CeilToInt((float)maxSliceIndex * sliderPercent / 100f);
			if (coins > minCoins)
			{
				betCoins = sliderSlicesCoins[(sliderSlicesCoins.Length > 1) ? sliceIndex : 0];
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

	/// <summary>
	/// Old widgets are destroyed before redrawing. Friends fill the VirtualListFriends slots in
	/// order, so friends beyond the number of slots get no widget.
	/// </summary>
	private void DrawFriends()
	{
		for (int i = 0; i < listFriends.Count; i++)
		{
			CreateGameFriendWidget oldWidget = listFriends[i];
			listFriends[i] = null;
			Destroy(oldWidget.gameObject);
		}
		listFriends.Clear();
		int friendIndex = 0;
		foreach (Transform slot in base.transform.FindChild("PanelRight").FindChild("VirtualListFriends"))
		{
			if (friendIndex >= gameClient.Player.Friends.Count)
			{
				break;
			}
			GameObject widgetObject = InstantiateObject(CreateGameFriendWidget, slot.transform);
			widgetObject.transform.position = slot.gameObject.transform.position;
			CreateGameFriendWidget friendWidget = widgetObject.GetComponent<CreateGameFriendWidget>();
			friendWidget.Init(gameClient.Player.Friends[friendIndex], defaultZ);
			listFriends.Add(friendWidget);
			friendIndex++;
		}
		GetChildLabel("LabelDisconnectedFriends").text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupCreateGame.online", GetNumDisconnectedFriends());
	}

	/// <summary>
	/// Inputs are read inside the loading popup callback. The step action is re-run after each
	/// store.buy reply, so missing items are bought one at a time, private first, then pairs, then
	/// fast, before the room request. A single mode sends no server key.
	/// </summary>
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
				int itemId = obj.GetInt("id");
				if (privateGameItem != null && itemId == privateGameItem.Id)
				{
					hasPrivateGameItem = true;
				}
				if (pairsGameItem != null && itemId == pairsGameItem.Id)
				{
					hasPairsGameItem = true;
				}
				if (fastGameItem != null && itemId == fastGameItem.Id)
				{
					hasFastGameItem = true;
				}
				step();
			});
			PlayerPrefs.SetInt("game.creategame.lastmode", currentGameModeIndex);
			step();
			// A remembered play-now choice is dropped when it differs from the mode just used.
			if (PlayerPrefs.HasKey("lobby.playnow.remember") && !currentGameMode.ServerKey.Equals(PlayerPrefs.GetString("lobby.playnow.remember")))
			{
				PlayerPrefs.DeleteKey("lobby.playnow.remember");
			}
			SaveConfig();
		}, null, true);
	}

	/// <summary>
	/// Only the player count and the rounds, pairs and fast choices are stored; the private choice
	/// is not saved.
	/// </summary>
	private void SaveConfig()
	{
		PlayerPrefs.SetInt("creategame.players", GetNumPlayers());
		PlayerPrefs.SetInt("creategame.rounds", (!checkBoxRoundsGame.IsChecked()) ? 0 : 1);
		PlayerPrefs.SetInt("creategame.pairs", (!checkBoxPairsGame.IsChecked()) ? 0 : 1);
		PlayerPrefs.SetInt("creategame.fast", (!checkBoxFastGame.IsChecked()) ? 0 : 1);
	}

	/// <summary>
	/// Missing keys fall back to 2 players with all options off. Setting usingPrefs first stops
	/// later inventory replies from overriding these choices.
	/// </summary>
	private void LoadPrefsConfig()
	{
		usingPrefs = true;
		SetNumPlayers((!PlayerPrefs.HasKey("creategame.players")) ? 2 : PlayerPrefs.GetInt("creategame.players"));
		int roundsPref = ((!PlayerPrefs.HasKey("creategame.rounds")) ? 0 : PlayerPrefs.GetInt("creategame.rounds"));
		int pairsPref = ((!PlayerPrefs.HasKey("creategame.pairs")) ? 0 : PlayerPrefs.GetInt("creategame.pairs"));
		int fastPref = ((!PlayerPrefs.HasKey("creategame.fast")) ? 0 : PlayerPrefs.GetInt("creategame.fast"));
		checkBoxRoundsGame.SetChecked(roundsPref == 1);
		checkBoxPairsGame.SetChecked(pairsPref == 1);
		checkBoxFastGame.SetChecked(fastPref == 1);
	}

	private void OpenNotEnoughCoins()
	{
		OpenPopup<PopupSystem>(delegate(PopupSystem p)
		{
			p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.ErrorMessage.2"), 2, null, false, null, true, null, false);
		});
	}

	/// <summary>
	/// Pairs always means 4 players. With nothing checked it falls back to 2, unlike
	/// FindNumPlayers, which returns 0.
	/// </summary>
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

	/// <summary>
	/// Adds the coin price of each checked option that is not owned to the bet. A missing price
	/// counts as 0.
	/// </summary>
	private long GetTotalCost()
	{
		long totalCost = betCoins;
		if (checkBoxPrivateGame.IsChecked() && !hasPrivateGameItem)
		{
			int? privateCostCoins = privateGameItem.CostCoins;
			totalCost = totalCost + ((!privateCostCoins.HasValue) ? 0 : privateCostCoins.Value);
		}
		if (checkBoxPairsGame.IsChecked() && !hasPairsGameItem)
		{
			int? pairsCostCoins = pairsGameItem.CostCoins;
			totalCost = totalCost + ((!pairsCostCoins.HasValue) ? 0 : pairsCostCoins.Value);
		}
		if (checkBoxFastGame.IsChecked() && !hasFastGameItem)
		{
			int? fastCostCoins = fastGameItem.CostCoins;
			totalCost = totalCost + ((!fastCostCoins.HasValue) ? 0 : fastCostCoins.Value);
		}
		return totalCost;
	}

	/// <summary>
	/// The array is sized from the selected count first, then filled with the selected friends'
	/// nicknames in list order.
	/// </summary>
	private string[] GetFriendsChecked()
	{
		string[] nicknames = new string[GetNumFriendsChecked()];
		int index = 0;
		foreach (CreateGameFriendWidget friend in listFriends)
		{
			if (friend.IsSelected())
			{
				nicknames[index] = friend.GetNickname();
				index++;
			}
		}
		return nicknames;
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
