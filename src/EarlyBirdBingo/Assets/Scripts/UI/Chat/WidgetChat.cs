/*
 * Drives an in-game chat panel that shows server chat messages, Twitter statuses and periodic
 * notices read from locale strings. Each arriving message becomes a LoggedChatMessage, is
 * filtered, and is added to the shared cachedMessages list. OnUpdate works through that list
 * between roll transitions, and UpdateMessageList turns each entry into a pooled message box
 * stacked in a scrollable holder. For the newest entry it also shows a short-lived mini
 * notification box. ToggleFullChat slides the full history, the input field and a dim backdrop in
 * or out and swaps sorting layers; OnAwake must run before OnStart, which lays everything out from
 * the template's geometry.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI.Chat;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Twitter;

/// <summary>
/// A widget that owns one message template, a pool built from it and the full-history holder;
/// lastMessageDone is the index of the first cached entry that has not yet been turned into a box.
/// </summary>
public class WidgetChat : Widget
{
    /// <summary>
    /// A value type, so each message is copied into the queue and captured by copy in the tap
    /// lambdas that SpawnMessage creates.
    /// </summary>
    public struct LoggedChatMessage
    {
        public string                       Message;
        public string                       SenderName;
        public long                         SenderID;
        public string                       Locale;
        public bool                         IsLobbyMessage;
        public ProjectSettings.DeviceType   Device;
        public ChatMessageType              Type;
        public Color                        TextColor;
        public string                       URL;
        /// <summary>
        /// For TwitterStatus entries this holds the TwitterStatus object; SpawnMessage casts it
        /// back to read the media entity and the profile image.
        /// </summary>
        public object                       ExtraData;

        public override string ToString()
        {
            // Device, TextColor, URL and ExtraData are left out of the text.
            return string.Format( "Message:{0}, SenderName:{1}, SenderID: {2}, Locale:{3}, IsLobbyMessage:{4}, Type:{5}", Message, SenderName, SenderID, Locale, IsLobbyMessage, Type );
        }
    }

    /// <summary>
    /// If this prefab is set, OnAwake instantiates it under this transform and uses it as chatRoot;
    /// otherwise the named children are looked up directly under this widget.
    /// </summary>
    public GameObject       chatPrefab;
    private GameObject      chatInstance;
    private Transform       chatRoot;

    private MenuMetroButton MenuMetro;

    /// <summary>
    /// The whole widget is moved to this layer while the full chat is open, and to
    /// ROLLED_SORTING_LAYER while it is closed.
    /// </summary>
    public    const string  UNROLLED_SORTING_LAYER          = "Top";
    public    const string  ROLLED_SORTING_LAYER            = "UI";

    /// <summary>
    /// Twitter images are clamped to these fractions of the camera width, so a 1000-unit-wide
    /// screen allows images from 100 to 400 units wide.
    /// </summary>
    public    const float   TWITTER_MIN_IMAGE_SIZE          = 0.1f;
    public    const float   TWITTER_MAX_IMAGE_SIZE          = 0.4f;

    // Database properties
    public    const string  GAME_CHAT_CONFIG_PROP           = "game.conf.chat";
    /// <summary>
    /// Global config keys read through GameController, each with a default at its call site.
    /// </summary>
    public    const string  GAME_CHAT_ENABLE_TWITTER_PROP   = "game.conf.chat.twitter.enable";
    public    const string  GAME_CHAT_TWITTER_ACCOUNTS_PROP = "game.conf.chat.twitter.acounts";
    public    const string  GAME_CHAT_LAST_LIFE_TIME_PROP   = "game.conf.chat.lastlifetime";
    public    const string  GAME_CHAT_PERIODIC_INTERVAL     = "game.conf.chat.periodic.interval";
    public    const string  GAME_CHAT_PERIODIC_ENABLED      = "game.conf.chat.periodic.enabled";

    public delegate void OnMessagesUpdatedDelegate( WidgetChat chat );
    /// <summary>
    /// Invoked after every roll toggle and after each newest message is processed, so listeners can
    /// refresh unread counts.
    /// </summary>
    public         OnMessagesUpdatedDelegate OnMessagesUpdated;

    public    bool  HideMiniChat                             = false;
    /// <summary>
    /// Raised by one for each newest-message update that arrives while the chat is rolled, and
    /// reset to zero when it unrolls.
    /// </summary>
    public    int   UnreadMessages                           { get; private set; }
    public    bool  IsChatUnrolled                           { get; private set; }
    /// <summary>
    /// The mini notification box shown while rolled; it is cleared to null when its display time
    /// ends, and the delayed callbacks compare against it before removing a box.
    /// </summary>
    public    GameObject CurrentMessageBox                   { get; private set; }

    /// <summary>
    /// Created in OnAwake with capacity queuedMessagesSize; it receives every message for which a
    /// full-list box was spawned.
    /// </summary>
    public    FixedSizedQueue<LoggedChatMessage>             queuedMessages {get; private set; }

    /// <summary>
    /// Reads the stored chat-locale preference, falls back to the current locale code, and maps the
    /// result through LocaleCodes.LocaleCodeChat; the value is passed to every OnCheckValidMessage
    /// handler.
    /// </summary>
    public string   ChatLocale
    {
        get { return LocaleCodes.LocaleCodeChat(PlayerPrefs.GetString("game.chat.locale",
                                                Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode)); }
    }

    /// <summary>
    /// Set in OnStart to true only when the project has lobby chat and the current scene is a
    /// lobby; it lets lobby messages through in OnReceivedChatMessage.
    /// </summary>
    private bool            registerLobbyChat               = false;

    /// <summary>
    /// Added to Node.openWidgetContainers while the chat is unrolled and removed again when it
    /// rolls.
    /// </summary>
    private TaldaRio.WidgetContainer                    container;
    private TaldaRio.Button                             chatUnrollButton;
    private GameObject                                      dimBackdrop;
    private GameObject                                      fullChatHolder;
    private GameObject                                      messageTemplate;
    private TaldaRio.GameObjectPool.Pool                pool;
                                                            
    private Transform                                       boxTemplate;
    private TaldaRio.TextField                          chatInputField;
    private Transform                                       chatInputFieldBG;
    private ScrollZone                                      chatScrollZone;

    /// <summary>
    /// Avatar x positions for own messages, other senders' full-list messages and other senders'
    /// notifications, all computed in OnStart.
    /// </summary>
    private float                                           avatarLeftPos;
    private float                                           avatarRightPos;
    private float                                           notificationAvatarRightPos;
    /// <summary>
    /// The resting local coordinates that the slide animations return to; each slide starts 200 or
    /// 2000 units away from them.
    /// </summary>
    private float                                           currentMessageBoxOutPosition;
    private float                                           chatInputOutPosition;
    private float                                           fullChatOutPosition;
    /// <summary>
    /// Only rollButtonRolledSortingOrder is assigned and read, by OnStart and
    /// ResetRollButtonSortingOrder.
    /// </summary>
    private int                                             rollButtonRolledSortingOrder;
    private int                                             chatLabelRolledSortingOrder;
    
    /// <summary>
    /// Background tints: the first for system and Twitter entries, the second for other senders,
    /// the third for the local player's own messages.
    /// </summary>
    private readonly Color  serverBoxColor                  = new Color (0.95686275f, 0.95686275f, 0.95686275f, 255);
    private readonly Color  otherBoxColor                   = new Color (0.6509804f , 0.9019608f , 1          , 255);
    private readonly Color  ownBoxColor                     = new Color (0.68235296f, 0.9254902f , 0.6627451f  , 255);
    
    /// <summary>
    /// Holds both pending and displayed messages, capped at maxNumberCachedMessages. AddNewMessage
    /// and OnUpdate both lock on it.
    /// </summary>
    private List<LoggedChatMessage>                         cachedMessages = new List<LoggedChatMessage>();
    private List<string>                                    validTwitterAccounts = new List<string>();

    public  Color   DimColor                                = new Color (243.0f / 255.0f, 243.0f / 255.0f, 243.0f / 255.0f, 198.0f / 255.0f);
    /// <summary>
    /// When the cache grows past this count, UpdateMessageList drops the oldest entry and returns
    /// the oldest box in the holder to the pool.
    /// </summary>
    public  int     maxNumberCachedMessages                 = 20;
    
    private int     queuedMessagesSize                      = 50;
    /// <summary>
    /// -1 means the periodic-message config has not been read yet; ShowPeriodicMessage loads it on
    /// its first call.
    /// </summary>
    private int     periodicMessageInterval                 = -1;
    private int     lastMessageDone                         = 0;
    /// <summary>
    /// Duration of every slide and rotation, and also the minimum real-time gap between UI
    /// transitions that IsUpdatingUI enforces.
    /// </summary>
    private float   rollTime                                = 0.35f;
    private bool    periodicMessagesEnabled                 = true;
    /// <summary>
    /// Set by RequestToggleFullChat and consumed by OnUpdate, so a tap during an animation is
    /// handled once the transition window has passed.
    /// </summary>
    private bool    requestedRoll                           = false;
    private float   lastUITransitionTime                    = 0.0f;

    /// <summary>
    /// These statics are shared by every WidgetChat, so the rotation index and the next due time
    /// carry over when a new chat widget is created.
    /// </summary>
    public    static List<string>   periodicMessages        = new List<string>();
    public    static List<string>   periodicUrls            = new List<string>();
    private   static float nextMessageTime                  = -1.0f;
    private   static int   currentMessageIndex              = -1;

    public delegate bool OnCheckValidMessageDelegate( LoggedChatMessage msg, string chatLocale );
    /// <summary>
    /// A multicast hook; IsChatMessageValid calls each handler in turn and rejects the message at
    /// the first false result.
    /// </summary>
    public OnCheckValidMessageDelegate OnCheckValidMessage;

    public enum ChatMessageType
    {
        UserMessage,
        SystemMessage,
        TwitterStatus,
    }
    
    /// <summary>
    /// Builds the chat hierarchy. Everything except the message queue and the report button depends
    /// on the ChatBoxTemplate child; without it the widget disables itself.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        // Registers for per-frame callbacks, which drive OnUpdate.
        GameController.RegisterUpdateCallback( this );

        if (chatInstance == null && chatPrefab != null)
        {
            chatInstance                = Instantiate(chatPrefab) as GameObject;
            chatInstance.transform.parent = transform;
            chatInstance.transform.localPosition = Vector3.zero;
            chatRoot                    = chatInstance.transform;
        }
        else
        {
            chatRoot                    = transform;
        }

        // Added here because ToggleFullChat registers and unregisters this container as the chat
        // opens and closes.
        container                       = gameObject.AddComponent<ChatWidgetContainer>();
        PropagateTouch                  = true;
        IsChatUnrolled                  = false;
        boxTemplate                     = chatRoot.FindChild( "ChatBoxTemplate" );

        if (boxTemplate != null)
        {
            messageTemplate             = boxTemplate.gameObject;
            messageTemplate.GetOrAddComponent<WidgetChatMessage>();
            // Every message box, whether for the full list or a notification, is requested from
            // this pool built on the template and returned to it when discarded.
            pool                        = PersistentSingleton<GameObjectPool, ReuseGameObject>.Instance.InitPool(messageTemplate,
                                                                 new GameObjectPool.PoolConfig( 10,
                                                                                                -1,
                                                                                                GameObjectPool.PoolBehaviorType.AutoGrow ) );
            // Notification boxes start 200 units below this template y and slide up to it.
            currentMessageBoxOutPosition = messageTemplate.transform.localPosition.y;

            chatUnrollButton            = GetChildButton("ChatRollButton");
            // The tap only records a request; OnUpdate performs the toggle once no transition or
            // pending message is being processed.
            chatUnrollButton.OnTouched  +=
                delegate( TaldaRio.Button _but )
                {
                    RequestToggleFullChat();
                };
            chatUnrollButton.transform.localRotation = Quaternion.Euler(0, 0, 0);
            chatInputField              = GetChildWidget<TextField>("ChatInputField");
            chatInputField.OnDoneDelegate += OnEnteredChatMessage;
            // The input field and its background stay hidden until the chat is unrolled.
            chatInputField.gameObject.SetActive(false);
            chatInputFieldBG            = chatRoot.FindChild( "ChatInputBackground" );
            chatInputFieldBG.gameObject.SetActive(false);
            
            chatScrollZone              = GetChildWidget<ScrollZone>("ChatScrollZone");
            // Scroll limits start at zero and are widened by UpdateMessageList as boxes are
            // stacked, so an empty chat cannot scroll.
            chatScrollZone.transform.position = messageTemplate.transform.position;
            chatScrollZone.OnScrolled   += OnScrollChat;
            chatScrollZone.ShouldLimitScroll = true;
            chatScrollZone.ScrollLimitsX = Vector2.zero;
            chatScrollZone.ScrollLimitsY = Vector2.zero;
            chatScrollZone.PropagateTouch = true;
            
            // Every full-list box is parented to this holder under the scroll zone, and
            // OnScrollChat moves the holder to follow the scroll.
            if( fullChatHolder == null )
            {
                fullChatHolder          = new GameObject("ChatFullHolder");
                fullChatHolder.transform.parent = chatScrollZone.transform;
                fullChatHolder.transform.localPosition = Vector3.zero;
                fullChatHolder.AddComponent<Node>();
                fullChatHolder.SetActive(false);
                fullChatOutPosition     = fullChatHolder.transform.localPosition.x;
            }

            if( cachedMessages != null )
            {
                cachedMessages          = new List<LoggedChatMessage>();
            }
            
            cachedMessages.Clear();
            
            // The cache has just been cleared, so this starts processing at index zero.
            lastMessageDone             = cachedMessages.Count;
            
            if (HideMiniChat)
            {
                chatUnrollButton.gameObject.SetActive(false);
            }

            // This branch only runs when boxTemplate was found, so the widget ends up enabled
            // here.
            enabled                     = boxTemplate != null;
        }
        else
        {
            enabled                     = false;
        }

        // Created even when the template is missing, so queuedMessages is never null after
        // OnAwake.
        queuedMessages                  = new FixedSizedQueue<LoggedChatMessage>(queuedMessagesSize);

        //* Configuramos el ReportButton */
        var reportButton = GetChildButton("ReportButton");
        // The report button is optional; when it is present it opens the rules popup.
        if (reportButton)
        {
            reportButton.OnTouched = (TaldaRio.Button _) => {
                this.OpenPopup<PopupRules>(delegate(PopupRules p) { p.Init(); });
            };   
        }
    }

    /// <summary>
    /// Computes registerLobbyChat before base.OnStart runs, then removes the widget from lobby
    /// scenes that have no lobby chat and lays out positions from the template.
    /// </summary>
    protected override void OnStart()
    {
        var baseSettings                = BaseSettings<ProjectSettings>.GetInstance();
        registerLobbyChat               = baseSettings.GameSettings.HasLobbyChat && Node.CurrentScene.IsLobby;
        
        base.OnStart();
        
        if( Node.CurrentScene.IsLobby && !baseSettings.GameSettings.HasLobbyChat )
        {
            gameObject.SetActive(false);
            return;
        }
        
        if( boxTemplate != null )
        {
            cachedMessages.Clear();

            // The template avatar is placed just to the right of the menu button, raised by a
            // third of that button's height.
            var chatBoxAvatar           = messageTemplate.transform.FindChild( "ChatMessageAvatar" );
            
            MenuMetro                   = Node.CurrentScene.MenuMetroButton;
            chatBoxAvatar.position      = MenuMetro.transform.position +
                                          Vector3.right *
                                             (MenuMetro.transform.GetComponent<Renderer>().bounds.size.x +
                                              chatBoxAvatar.GetComponent<Renderer>().bounds.size.x * 0.5f) +
                                          Vector3.up *
                                             (MenuMetro.transform.GetComponent<Renderer>().bounds.size.y * 0.33f);
            // The avatar x for the local player's own messages. For example, a menu button at x=0
            // that is 100 wide and an avatar 60 wide give 0 + 100 + 30 = 130.
            avatarLeftPos               = MenuMetro.transform.position.x +
                                          MenuMetro.transform.GetComponent<Renderer>().bounds.size.x +
                                          chatBoxAvatar.GetComponent<Renderer>().bounds.size.x * 0.5f;

            // Notification avatars for other senders sit half an avatar width left of the roll
            // button; full-list avatars at avatarRightPos sit a further button width to the left.
            notificationAvatarRightPos  = chatUnrollButton.transform.position.x - chatBoxAvatar.GetComponent<Renderer>().GetBounds().size.x * 0.5f;
            avatarRightPos              = chatUnrollButton.transform.position.x -
                                          chatUnrollButton.GetComponent<Renderer>().bounds.size.x -
                                          chatBoxAvatar.GetComponent<Renderer>().bounds.size.x * 0.5f;

            tk2dSlicedSprite boxBackground = messageTemplate.GetOrAddComponent<Node>().GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground");
            // The template box width is the gap between the avatar's right edge and the roll
            // button's left edge, minus 15; its height is 80.
            boxBackground.dimensions    = new Vector2( chatUnrollButton.GetComponent<Renderer>().bounds.min.x -
                                                       chatBoxAvatar.GetComponent<Renderer>().bounds.max.x - 15.0f, 80.0f);
            
            // If a placeholder exists, the roll button is moved onto it after the positions above
            // have been measured from its old place.
            var messageRollPlaceholder  = GetGameObject("ChatRollButtonPlaceholder");
            
            if (messageRollPlaceholder)
            {
                chatUnrollButton.transform.position = messageRollPlaceholder.gameObject.transform.position;
            } 
            
            // The input field starts at the avatar's left edge and spans to the roll button less
            // 50 units.
            chatInputField.transform.position   = Vector3.right * chatBoxAvatar.GetComponent<Renderer>().bounds.min.x +
                                                  Vector3.up * chatBoxAvatar.GetComponent<Renderer>().bounds.center.y;
            chatInputField.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2( chatUnrollButton.GetComponent<Renderer>().bounds.min.x -
                                                                                      MenuMetro.transform.GetComponent<Renderer>().bounds.max.x - 50.0f,
                                                                                      chatInputField.GetComponent<tk2dSlicedSprite>().dimensions.y );
            chatInputOutPosition        = chatInputField.transform.localPosition.x;

            tk2dTextMesh messageLabel   = messageTemplate.GetComponent<Node>().GetChildLabel("ChatMessageLabel");
            // Message text wraps 50 units inside the template box width.
            messageLabel.wordWrapWidth  = (int)(boxBackground.dimensions.x - 50.0f);
            
            // Must run after chatInputField is set, because the backdrop copies its sorting layer.
            AddDim();
            
            // The template is hidden; only pooled copies of it are shown.
            messageTemplate.SetActive(false);
            gameObject.IncSortingOrderRecursively(Node.CurrentScene.ChatBaseSortlingLayer + 1 );
            gameObject.SetSortingLayerRecursively(ROLLED_SORTING_LAYER);

            if( chatUnrollButton != null )
            {
                // Saves the button's order for ResetRollButtonSortingOrder, then puts it below the
                // menu button while the chat is rolled.
                rollButtonRolledSortingOrder = chatUnrollButton.GetSortingOrder();
                chatUnrollButton.gameObject.SetSortingOrder(MenuMetro.MinSortingOrder - 1);
            }
        }
    }
    
    /// <summary>
    /// Always listens for "lobby.message". It also listens for "twitter.status" when the Twitter
    /// flag is on and at least one account is configured; the accounts are lowercased so they match
    /// the lowercased screen name in OnReceivedTwitterStatus.
    /// </summary>
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        
        SubscribeToServerExtension("lobby.message", OnReceivedChatMessage);
        
        if( GameController.GetGlobalFlag( GAME_CHAT_ENABLE_TWITTER_PROP, false ) )
        {
            var twitterAccounts         = GameController.GetGlobalArray( GAME_CHAT_TWITTER_ACCOUNTS_PROP, new ArrayList(0) );
            
            if( twitterAccounts != null && twitterAccounts.Count > 0 )
            {
                validTwitterAccounts    = twitterAccounts.To<string>().ToLower();
                SubscribeToServerExtension("twitter.status", OnReceivedTwitterStatus);
            }   
        }
    }
    
    /// <summary>
    /// Reports every point as inside the widget.
    /// </summary>
    public override bool ContainsPoint(Vector2 point)
    {
        return true;
    }
    
    /// <summary>
    /// Skips all work during a transition window. Otherwise it turns every pending cached entry
    /// into a box, or, if none are pending, performs a queued roll toggle, and then checks whether
    /// a periodic message is due.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        
        if( !IsUpdatingUI() && messageTemplate != null )
        {
            lock( cachedMessages )
            {
                if( lastMessageDone < cachedMessages.Count && cachedMessages.Count > 0 )
                {
                    while( lastMessageDone < cachedMessages.Count && cachedMessages.Count > 0 )
                    {
                        // UpdateMessageList reads cachedMessages[lastMessageDone] itself; the flag
                        // is true only for the last entry. For example, with lastMessageDone 3 and
                        // count 5, index 3 is added without animation and index 4 with it.
                        UpdateMessageList( lastMessageDone == cachedMessages.Count - 1 );
                        lastMessageDone++;
                    }
                }
                else if( requestedRoll )
                {
                    requestedRoll           = false;
                    ToggleFullChat();
                }
            }
            
            // Runs on every frame outside a transition, even while cached entries were just
            // processed.
            ShowPeriodicMessage();
        }
    }

    /// <summary>
    /// Creates a full-screen dim sprite from a 1x1 texture at one pixel per unit, so its scale
    /// equals the camera extents in world units. It starts with alpha 0 and is faded by
    /// ToggleFullChat, and it looks up the object named "GameCamera".
    /// </summary>
    private void AddDim()
    {
        Texture2D colorPixel            = new Texture2D(1, 1);
        colorPixel.SetPixel(0, 0, DimColor);
        colorPixel.Apply();

        dimBackdrop                     = new GameObject();
        dimBackdrop.name                = "DIM";
        var backdropSpriteRenderer      = dimBackdrop.AddComponent<SpriteRenderer>();
        Rect pixelSpriteRect            = new Rect(0.0f, 0.0f, colorPixel.width, colorPixel.height );
        var pixelSprite                 = Sprite.Create(colorPixel, pixelSpriteRect, new Vector2(0.5f, 0.5f), 1);
        backdropSpriteRenderer.sortingLayerName = chatInputField.GetComponent<Renderer>().sortingLayerName;
        backdropSpriteRenderer.sortingOrder     = 0;
        backdropSpriteRenderer.material.mainTexture = colorPixel;
        backdropSpriteRenderer.sprite           = pixelSprite;
        var backdropColor               = backdropSpriteRenderer.color;
        backdropColor.a                 = 0.0f;
        backdropSpriteRenderer.color    = backdropColor;

        dimBackdrop.transform.parent    = transform;
        var backdropNewZ                = new Vector3(0, 0, -1.0f);
        dimBackdrop.transform.position  = backdropNewZ;
        var mainCamera                  = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
        dimBackdrop.transform.localScale = new Vector3( mainCamera.ScreenExtents.width,
                                                        mainCamera.ScreenExtents.height,
                                                        1.0f ); 
        dimBackdrop.AddComponent<Node>();   
    }
    
    /// <summary>
    /// True within rollTime seconds (0.35 by default) of the last transition, measured in real time
    /// so it is not affected by the time scale.
    /// </summary>
    private bool IsUpdatingUI()
    {
        return (Time.realtimeSinceStartup - lastUITransitionTime) < rollTime;
    }
    
    /// <summary>
    /// The toggle is deferred to OnUpdate so that it never overlaps a running transition or
    /// unprocessed messages.
    /// </summary>
    public void RequestToggleFullChat()
    {
        requestedRoll                       = true;
    }

    public void SetRollButtonSortingOrder( int soringOrder )
    {
        if( chatUnrollButton != null )
        {
            chatUnrollButton.gameObject.SetSortingOrder( soringOrder );
        }
    }
    
    /// <summary>
    /// Restores the order saved in OnStart; ToggleFullChat calls this on unroll.
    /// </summary>
    public void ResetRollButtonSortingOrder()
    {
        if( chatUnrollButton != null )
        {
            chatUnrollButton.gameObject.SetSortingOrder(rollButtonRolledSortingOrder);
        }   
    }
    
    /// <summary>
    /// Flips IsChatUnrolled and animates every part of the panel to match. It stamps
    /// lastUITransitionTime first so that OnUpdate waits rollTime before doing more work.
    /// </summary>
    private void ToggleFullChat()
    {
        lastUITransitionTime                = Time.realtimeSinceStartup;
        
        if(IsChatUnrolled)
        {
            IsChatUnrolled = false;
            
            chatUnrollButton.RunAction(new NodeActionRotateTo( rollTime, 0 ));
            
            // The notification box is brought back only if it is not already animating.
            if( CurrentMessageBox && !CurrentMessageBox.GetComponent<Node>().HasRunningActions() )
            {
                CurrentMessageBox.gameObject.SetActive(true);
                var newPosition                     = CurrentMessageBox.transform.localPosition;
                // The box starts 200 units below its resting y, slides up, and stays for the
                // lastlifetime config (60 seconds by default). Then, if it is still the current
                // box, it slides 2000 units right and returns to the pool.
                newPosition.y                       = currentMessageBoxOutPosition - 200;
                CurrentMessageBox.transform.localPosition = newPosition;
                var newRolledMessageBox             = CurrentMessageBox.GetComponent<Node>();
                
                newRolledMessageBox.RunAction(new NodeActionSequence( new NodeActionMoveTo( rollTime, newRolledMessageBox.transform.localPosition + Vector3.up * 200f ),
                    new NodeActionDelay(GameController.GetGlobalFloat( GAME_CHAT_LAST_LIFE_TIME_PROP, 60f ) ).OnFinish(
                        (NodeAction a) =>
                        {
                            // A newer notification may have replaced this box during the delay; in
                            // that case the newer box's own sequence handles removal and this one
                            // is left alone.
                            if(CurrentMessageBox == newRolledMessageBox.gameObject)
                            {
                                CurrentMessageBox           = null;
                                newRolledMessageBox.GetComponent<Node>().RunAction(
                                    new NodeActionSequence( new NodeActionMoveTo( rollTime, (Vector2)newRolledMessageBox.transform.localPosition + Vector2.right * 2000.0f),
                                                            new NodeActionInvoke( delegate() { pool.Return(newRolledMessageBox.gameObject); } ) ) );
                            }
                        })
                    )
                );
            }
            
            Node.openWidgetContainers.Remove(container);
            
            // The dim fades out in 0.2 × rollTime (0.07 s by default) and fades in on unroll in
            // 0.5 × rollTime.
            dimBackdrop.GetComponent<Node>().RunAction(new NodeActionFadeOut( rollTime * 0.2f ));
            
            if( chatInputField )
            {
                chatInputField.gameObject.SetActive(true);
                var newPosition                 = chatInputField.transform.localPosition;
                newPosition.x                   = chatInputOutPosition;
                chatInputField.transform.localPosition = newPosition;
                
                // The input slides 2000 units right, then is hidden and shifted back by 2000 units
                // so that its position matches chatInputOutPosition again.
                chatInputField.GetComponent<Node>().RunAction(
                    new NodeActionSequence( new NodeActionMoveTo( rollTime, chatInputField.transform.localPosition + Vector3.right * 2000.0f ),
                                            new NodeActionInvoke( delegate()
                                                {
                                                    chatInputField.gameObject.SetActive(false);
                                                    chatInputFieldBG.gameObject.SetActive(false);
                                                    chatInputField.transform.localPosition -= Vector3.right * 2000.0f;
                                                }
                                            )
                                          )
                );
            }
            
            if( fullChatHolder )
            {
                fullChatHolder.SetActive(true);
                var newPosition                 = fullChatHolder.transform.localPosition;
                newPosition.x                   = fullChatOutPosition;
                fullChatHolder.transform.localPosition = newPosition;
                
                fullChatHolder.GetComponent<Node>().RunAction(
                    new NodeActionSequence( new NodeActionMoveTo( rollTime, fullChatHolder.transform.localPosition + Vector3.right * 2000.0f ),
                                            new NodeActionInvoke( delegate()
                                                {
                                                    fullChatHolder.SetActive(false);
                                                    fullChatHolder.transform.localPosition -= Vector3.right * 2000.0f;
                                                }
                                            )
                                          )
                );
            }   
        }
        else
        {
            // Unrolling always jumps the scroll back to position zero, which shows the newest
            // messages.
            chatScrollZone.ForceDisplacemet(new Vector2(0, -chatScrollZone.ScrollPosition.y));
            ResetRollButtonSortingOrder();
            IsChatUnrolled                      = true;
            UnreadMessages                      = 0;
            
            chatUnrollButton.RunAction(new NodeActionRotateTo( rollTime, 180.0f ));
            
            // The notification slides 200 units down and is hidden, but it stays CurrentMessageBox
            // so that rolling can bring it back.
            if( CurrentMessageBox && !CurrentMessageBox.GetComponent<Node>().HasRunningActions() )
            {
                var unrollMsgBox                = CurrentMessageBox;
                var unrollMsgHorPos             = unrollMsgBox.transform.localPosition;
                unrollMsgHorPos.y               = currentMessageBoxOutPosition;
                unrollMsgBox.transform.localPosition = unrollMsgHorPos;
                                              
                unrollMsgBox.GetComponent<Node>().RunAction(
                                new NodeActionSequence( new NodeActionMoveTo( rollTime, unrollMsgBox.transform.localPosition + Vector3.down * 200.0f ),
                                                        new NodeActionInvoke( delegate() { unrollMsgBox.gameObject.SetActive(false); } )
                                                      )
                );
            }
            
            Node.openWidgetContainers.Add(container);

            dimBackdrop.GetComponent<Node>().RunAction(new NodeActionFadeIn( rollTime * 0.5f ));
            
            if( chatInputField )
            {
                chatInputField.gameObject.SetActive(true);
                var inputHorPos                 = chatInputField.transform.localPosition;
                // Input and history start 2000 units to the left and slide in to their resting x.
                inputHorPos.x                   = chatInputOutPosition - 2000.0f;
                chatInputField.transform.localPosition = inputHorPos;
                
                chatInputField.GetComponent<Node>().RunAction(
                    new NodeActionMoveTo( rollTime, chatInputField.transform.localPosition + Vector3.right * 2000.0f ) );
                chatInputFieldBG.gameObject.SetActive(true);
            }
            
            if( fullChatHolder )
            {
                fullChatHolder.SetActive(true);
                var outFullChatPos              = fullChatHolder.transform.localPosition;
                outFullChatPos.x                = fullChatOutPosition - 2000.0f;
                fullChatHolder.transform.localPosition = outFullChatPos;
                
                fullChatHolder.GetComponent<Node>().RunAction(
                    new NodeActionMoveTo( rollTime, fullChatHolder.transform.localPosition + Vector3.right * 2000.0f ) );
            }   
        }
            
        if( HideMiniChat )
        {
            // With HideMiniChat, the roll button is visible only while the chat is open.
            chatUnrollButton.gameObject.SetActive(IsChatUnrolled);
        }
        
        gameObject.SetSortingLayerRecursively( IsChatUnrolled ? UNROLLED_SORTING_LAYER : ROLLED_SORTING_LAYER );
        
        Node.CurrentScene.UpdateNotifications();
        if( OnMessagesUpdated != null )
        {
            OnMessagesUpdated( this );
        }

        //* Ocultamos el popup de MiniGameWebview si el chat está desplegado */
        if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsPopupOpen<TaldaRio.Scripts.Popups.PopupMiniGameWebview>()) {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.FindPopup<TaldaRio.Scripts.Popups.PopupMiniGameWebview>().ChangeVisibility(!IsChatUnrolled);
        }
    }
    
    /// <summary>
    /// Adds one cached entry to the full history and, when animate is true, refreshes the mini
    /// notification and the unread count. It stamps lastUITransitionTime, which makes later frames
    /// wait rollTime before the next batch.
    /// </summary>
    private void UpdateMessageList(bool animate)
    {
        if( messageTemplate == null )
        {
            return;
        }

        lastUITransitionTime        = Time.realtimeSinceStartup;
        // Keeps the index within the list; for example, with 5 entries an index of 7 becomes 4.
        lastMessageDone             = Mathf.Clamp(lastMessageDone, 0, cachedMessages.Count - 1);
        
        var message                 = cachedMessages[lastMessageDone];
        var newBox                  = SpawnMessage(message);

        // If spawning fails, the entry is dropped from the cache and no box is added.
        if( newBox == null )
        {
            if( cachedMessages.InRange(lastMessageDone) )
            {
                cachedMessages.RemoveAt(lastMessageDone);
            }
            return;
        }
        
        queuedMessages.Enqueue(message);
        
        var msgBoxHolder            = newBox.GetComponent<Node>();
        
        // Past the cap, the oldest entry is removed and the index shifts down one to keep pointing
        // at the same entry. The oldest box is found by the lowest name, because "zzz" sorts after
        // every "ChatMsgNNN" name. The new box is not yet in the holder, so it is never picked.
        if (cachedMessages.Count > maxNumberCachedMessages)
        {
            cachedMessages.RemoveAt(0);
            lastMessageDone         = Mathf.Max(0, lastMessageDone - 1);
            
            string earliestDate     = "zzz";
            GameObject earliestMessage = null;
            
            foreach(Transform trans in fullChatHolder.transform)
            {
                if (string.Compare(trans.name, earliestDate) < 0)
                {
                    earliestDate    = trans.name;
                    earliestMessage = trans.gameObject;
                }
            }
            
            if (earliestMessage)
            {
                pool.Return(earliestMessage);
            }
        }

        // Each new box pushes the stack up by its height plus 15; an 80-high box gives 95.
        var heightDelta             = msgBoxHolder.GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground").dimensions.y + 15.0f;

        // Every existing box moves up. The lower scroll limit is set to the lowest -y + height +
        // 30 across them, so scrolling can reach the oldest box.
        foreach( Transform trans in fullChatHolder.transform )
        {
            trans.localPosition     += Vector3.up * heightDelta;
            var msgHeight           = trans.GetComponent<Node>().GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground").dimensions.y;
            chatScrollZone.ScrollLimitsY.x = Mathf.Min(chatScrollZone.ScrollLimitsY.x, -trans.localPosition.y + msgHeight + 30.0f);
        }
        
        msgBoxHolder.transform.parent   = fullChatHolder.transform;
        // The new box sits at heightDelta + 15 above the holder origin; a 95 delta puts it at 110.
        msgBoxHolder.transform.localPosition = (heightDelta + 15.0f) * Vector3.up;
        
        // The name uses the child count after parenting, zero-padded to three digits, so a third
        // child becomes "ChatMsg003" and names sort in insertion order.
        msgBoxHolder.name               = "ChatMsg" + string.Format( "{0:000}", fullChatHolder.transform.childCount );
        
        // When open and scrolled to the bottom, the holder drops by heightDelta and slides back,
        // so the list glides up. When scrolled up, a displacement keeps the reader's view in
        // place.
        if( IsChatUnrolled && chatScrollZone.ScrollPosition.y <= 0.0f )
        {
            fullChatHolder.transform.localPosition -= heightDelta * Vector3.up;
            fullChatHolder.GetComponent<Node>().RunAction(
                new NodeActionMoveTo( rollTime, fullChatHolder.transform.localPosition + heightDelta * Vector3.up ) );
        }
        else if( chatScrollZone.ScrollPosition.y > 0.0f )
        {
            chatScrollZone.ForceDisplacemet(new Vector2( 0.0f, -heightDelta));
        }

        if( animate )
        {
            if( IsChatUnrolled )
            {
                // While open, the notification is spawned and swapped in at once, and the previous
                // one returns to the pool without a slide; ToggleFullChat animates it when the
                // chat rolls.
                var unrolledMessageBox  = HideMiniChat ? null : SpawnMessage(message, true);
                var newRolledMessageBox = unrolledMessageBox == null ? null : unrolledMessageBox.GetComponent<Node>();
                if( newRolledMessageBox )
                {
                    newRolledMessageBox.name = "LastChatMsg";
                    pool.Return(CurrentMessageBox);
                    CurrentMessageBox       = newRolledMessageBox.gameObject;
                }
            }
            else 
            {
                if( !HideMiniChat )
                {
                    // While rolled, the old notification slides 2000 units right and is pooled,
                    // and the new one follows the same rise, wait and exit sequence as in
                    // ToggleFullChat.
                    var rolledMessageBox    = SpawnMessage(message, true);
                    var newRolledMessageBox = rolledMessageBox == null ? null : rolledMessageBox.GetComponent<Node>();
                    if(newRolledMessageBox != null)
                    {
                        newRolledMessageBox.name    = "LastChatMsg";
                        if( CurrentMessageBox )
                        {
                            var oldBox          = CurrentMessageBox;
                            oldBox.GetComponent<Node>().RunAction(
                                new NodeActionSequence( new NodeActionMoveTo( rollTime, (Vector2)oldBox.transform.localPosition + 2000.0f * Vector2.right ),
                                                        new NodeActionInvoke( delegate() { pool.Return(oldBox); } ) ) );
                        }
                        
                        if(!newRolledMessageBox.HasRunningActions())
                        {
                            var newPosition             = newRolledMessageBox.transform.localPosition;
                            newPosition.y               = currentMessageBoxOutPosition - 200f;
                            newRolledMessageBox.transform.localPosition = newPosition;

                            var displayTime             = GameController.GetGlobalFloat(GAME_CHAT_LAST_LIFE_TIME_PROP, 60f);
                            var moveToAction            = new NodeActionMoveTo( rollTime, newRolledMessageBox.transform.localPosition + 200f * Vector3.up );
                            var delayAction             = new NodeActionDelay( displayTime );
                            var fadeOutAction           = new NodeActionInvoke( delegate()
                                {
                                    // Only removes the box if no newer notification has replaced
                                    // it during the delay.
                                    if(CurrentMessageBox == newRolledMessageBox.gameObject)
                                    {
                                        CurrentMessageBox           = null;
                                        newRolledMessageBox.GetComponent<Node>().RunAction(
                                            new NodeActionSequence( new NodeActionMoveTo( rollTime, (Vector2)newRolledMessageBox.transform.localPosition + 2000.0f * Vector2.right  ),
                                                                    new NodeActionInvoke( delegate() { pool.Return(newRolledMessageBox.gameObject); } ) ) );
                                    }
                                });

                            newRolledMessageBox.RunAction(new NodeActionSequence( moveToAction, delayAction, fadeOutAction ));
                        }
                        
                        CurrentMessageBox       = newRolledMessageBox.gameObject;
                    }    
                }
            }

            if( !IsChatUnrolled )
            {
                // Only newest-message updates count, so a batch processed in one frame adds one
                // unread.
                UnreadMessages   += 1;
            }
            
            Node.CurrentScene.UpdateNotifications();
            if( OnMessagesUpdated != null )
            {
                OnMessagesUpdated( this );
            }
        }
    }
    
    /// <summary>
    /// Sends non-empty text to the server and clears the field; the text is not added to the local
    /// list here.
    /// </summary>
    private void OnEnteredChatMessage(TextField field)
    {
        string msgText              = field.GetText();
        
        if( !string.IsNullOrEmpty(msgText) )
        {
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.SendChatMessage( msgText );
            field.Clear();
            // Scrolls back to position zero so the newest messages are in view.
            chatScrollZone.ForceDisplacemet(new Vector2( 0.0f, -chatScrollZone.ScrollPosition.y));
        }
    }
    
    /// <summary>
    /// A message passes only if its device is Unknown or matches this device, its sender is not
    /// blocked, and every OnCheckValidMessage handler returns true. The handlers are consulted only
    /// when the first two checks pass, and null entries are skipped.
    /// </summary>
    protected bool IsChatMessageValid(LoggedChatMessage msg)
    {
        bool isMsgValid             = true;

        if(msg.Device != ProjectSettings.DeviceType.Unknown &&
           msg.Device != BaseSettings<ProjectSettings>.GetInstance().GetDeviceType())
        {
            isMsgValid              = false;
        }
        
        if( IsUserBlocked(msg.SenderID) )
        {
            isMsgValid              = false;
        }

        if (isMsgValid && OnCheckValidMessage != null)
        {
            foreach (OnCheckValidMessageDelegate del in OnCheckValidMessage.GetInvocationList())
            {
                if (del == null)
                {
                    continue;
                }

                if (!del(msg, ChatLocale))
                {
                    isMsgValid = false;
                    break;
                }
            }
        }

        return isMsgValid;
    }
    
    /// <summary>
    /// Returns false whenever the friends feature is off; otherwise it scans the blocked list for a
    /// matching user id.
    /// </summary>
    private bool IsUserBlocked(long _id)
    {
        if( !gameClient.FeaturesFriends() )
        {
            return false;
        }
        
        var blockedList             = FriendListManager.Instance.BlockedList.GetListData();

        for(int i = 0; i < blockedList.Count; ++i)
        {
            if(blockedList[i].User.Id == _id)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Turns a pushed Twitter status into a chat entry only if its lowercased screen name is among
    /// the configured accounts; otherwise it logs a warning.
    /// </summary>
    private void OnReceivedTwitterStatus(ISFSObject status)
    {
        if( messageTemplate == null )
        {
            return;
        }

        var newStatus               = SFSObjectWrapper<TwitterStatus>.CreateOrNull(status);
        
        if( validTwitterAccounts.Contains(newStatus.User.ScreenName.ToLowerInvariant()) )
        {
            // Device Unknown lets the entry pass the device filter, and the status URL makes the
            // full-list box tappable.
            LoggedChatMessage newChatMessage = new LoggedChatMessage {
                            Message = newStatus.GetText(),
                            SenderName = newStatus.User.DisplayName,
                            Locale = Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode,
                            IsLobbyMessage = false,
                            ExtraData = newStatus,
                            TextColor = Color.black,
                            Type    = ChatMessageType.TwitterStatus,
                            Device = ProjectSettings.DeviceType.Unknown,
                            URL     = newStatus.GetStatusURL() };
            
            AddNewMessage(newChatMessage);
        }
        else
        {
            PSLog.W(CommonLogCategories.Chat).Invoke( PSLog.Format( CommonLogCategories.Chat, "No Valid twitter accounts configured. No tweets will be shown." ) );
        }
    }
    /// <summary>
    /// Parses a chat push. "z" defaults to "LOBBY". "d" carries the text at 0, the locale at 1, a
    /// sender array at 4 (name at 1, id at 6) and benefits at 5.
    /// </summary>
    private void OnReceivedChatMessage(ISFSObject parameters)
    {
        if( messageTemplate == null )
        {
            return;
        }
        
        bool isLobbyChat            = parameters.GetString("z", "LOBBY") == "LOBBY";
        var commonParams            = parameters.GetArray("d") as ISFSArray;
        var senderParams            = commonParams.GetArray(4);

        // Lobby-channel messages are dropped outside lobbies unless registerLobbyChat is set.
        if( isLobbyChat && !registerLobbyChat && !Node.CurrentScene.IsLobby )
        {
            return;
        }
        
        var senderName              = senderParams != null ? senderParams.GetString(1, string.Empty) : string.Empty;
        var senderID                = senderParams != null ? senderParams.GetLong(6, 0L) : 0;
        
        LoggedChatMessage newChatMessage = new LoggedChatMessage {
            Message = commonParams.GetString(0, string.Empty).Trim(),
            SenderName = senderName,
            SenderID = senderID,
            Locale = commonParams.GetUtfString(1),
            IsLobbyMessage = isLobbyChat,
            Type = senderName == string.Empty && senderID == 0 ? ChatMessageType.SystemMessage : ChatMessageType.UserMessage,
            TextColor = Color.black,
            Device = ProjectSettings.DeviceType.Unknown
        };

        var benefitsArray           = commonParams.GetArray(5);

        if (benefitsArray == null)
        {
            benefitsArray           = new SFSArray();
        }

        var benefits                 = SFSObjectWrapper<Benefit>.CreateFromArray(benefitsArray);

        // The first LobbyChatColor benefit, if any, replaces the black text colour.
        if (benefits != null)
        {
            foreach( var benefit in benefits )
            {
                if (benefit.Description == Benefit.BenefitDesc.LobbyChatColor)
                {
                    newChatMessage.TextColor = benefit.GetColorValue( newChatMessage.TextColor );
                    break;
                }
            }
        }

        AddNewMessage(newChatMessage);
    }
    
    /// <summary>
    /// Validation happens on arrival, so rejected messages never enter the cache or count toward
    /// its cap.
    /// </summary>
    private void AddNewMessage(LoggedChatMessage newChatMessage)
    {
        if(!IsChatMessageValid(newChatMessage) ||
            messageTemplate == null)
        {
            return;
        }
        
        lock(cachedMessages)
        {
            cachedMessages.Add(newChatMessage);
        }
    }
    
    /// <summary>
    /// Builds one message box from the pool. notification selects the mini-box layout: a different
    /// sorting order, truncated text, a different avatar x, no Twitter image and no tap action.
    /// Returns null when MenuMetro or the scene is missing, or when any step throws, in which case
    /// the box goes back to the pool.
    /// </summary>
    private GameObject SpawnMessage(LoggedChatMessage msg, bool notification = false)
    {
        if( MenuMetro == null || Node.CurrentScene == null )
        {
            return null;
        }

        GameObject msgBox           = null;

        try
        {
            msgBox                  = pool.Request();

            var msgBoxScript        = msgBox.GetOrAddComponent<WidgetChatMessage>();

            msgBox.SetSortingLayerRecursively(IsChatUnrolled ? UNROLLED_SORTING_LAYER : ROLLED_SORTING_LAYER );
            msgBoxScript.transform.position = messageTemplate.transform.position;
            msgBoxScript.transform.parent = messageTemplate.transform.parent;
            msgBoxScript.gameObject.SetActive(true);

            var baseSortOrder       = CalculeBaseSortingOrder(notification);
            // Own messages are detected by comparing the local player id with SenderID; system
            // messages carry id 0.
            var clientIsSender      = gameClient.GetPlayerTalsavikId() == msg.SenderID;
            
            {
                var boxBackground               = msgBoxScript.GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground");
                // Non-user entries get the server tint; user messages get the own or other tint.
                boxBackground.color             = msg.Type != ChatMessageType.UserMessage ? serverBoxColor : clientIsSender ? ownBoxColor : otherBoxColor;
                boxBackground.gameObject.SetSortingOrder(baseSortOrder + 1);

                var messageAvatar               = SpawnedMessageAvatar(msgBoxScript, baseSortOrder, clientIsSender, notification );
            
                // Labels
                var messageServerLabel          = msgBoxScript.GetChildLabel("ChatServerMessageLabel");
                var messageUsernameLabel        = msgBoxScript.GetChildLabel("ChatUsernameLabel");
                var messageLabel                = msgBoxScript.GetChildLabel("ChatMessageLabel");
                var urlRemoteSprite             = msgBoxScript.GetChildWidget<URLRemoteSprite>("ChatURLRemoteSprite");
            
                if( msg.Type == ChatMessageType.UserMessage )
                {
                    messageServerLabel.SetActive(false);
                    urlRemoteSprite.SetActive(false);
                
                    messageUsernameLabel.gameObject.SetSortingOrder(baseSortOrder + 2);
                    messageUsernameLabel.text               = msg.SenderName;
                    messageUsernameLabel.color              = msg.TextColor;
                    messageUsernameLabel.anchor             = clientIsSender ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
                
                    messageLabel.gameObject.SetSortingOrder(baseSortOrder + 2);
                    messageLabel.text                       = ProcessPromptMessage(msg.Message, notification, messageLabel, messageAvatar );
                    messageLabel.color                      = msg.TextColor;
                    messageLabel.anchor                     = clientIsSender ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
                
                    var messageBounds                       = messageLabel.GetEstimatedMeshBoundsForString(messageLabel.text);
                    var usrBounds                           = messageUsernameLabel.GetEstimatedMeshBoundsForString(messageUsernameLabel.text);
                    // The box is 50 units wider than the wider label and 20 units taller than both
                    // labels stacked.
                    var dimensions                          = new Vector2( Mathf.Max(messageBounds.size.x, usrBounds.size.x) + 50.0f,
                                                                           messageBounds.size.y + usrBounds.size.y + 20.0f );
                
                    messageAvatar.LoadFromURL( AvatarRemoteSprite.GenerateResourceURL( msg.SenderID, AvatarRemoteSprite.AvatarType.MediumAvatar ) );
                    
                    var messageAvatarButton                 = messageAvatar.GetOrAddComponent<TaldaRio.Button>();
                    messageAvatarButton.ContainsEvenIfNotVisible = true;
                    // Tapping the avatar requests the sender's profile.
                    messageAvatarButton.OnTouched           = (TaldaRio.Button _) =>
                        {
                            gameClient.RequestUserProfile(msg.SenderID);
                        };

                    PlaceAndScaleBoxBackground( boxBackground, clientIsSender, dimensions, messageAvatar);
                    PlaceAsNormalMessage( boxBackground, messageLabel, messageUsernameLabel );
                }
                else if( msg.Type == ChatMessageType.SystemMessage )
                {
                    messageLabel.SetActive(false);
                    messageUsernameLabel.SetActive(false);
                    urlRemoteSprite.SetActive(false);
                
                    messageServerLabel.text                 = ProcessPromptMessage(msg.Message, notification, messageLabel, messageAvatar);
                    messageServerLabel.anchor               = TextAnchor.UpperRight;
                
                    messageServerLabel.gameObject.SetSortingOrder(baseSortOrder + 2);
                    var msgBounds                           = messageServerLabel.GetEstimatedMeshBoundsForString(messageServerLabel.text);
                    // A system box is the label size plus 50 horizontally and 40 vertically.
                    var dimensions                          = new Vector2(msgBounds.size.x + 50.0f, msgBounds.size.y + 40.0f);
                    
                    PlaceAndScaleBoxBackground( boxBackground, clientIsSender, dimensions, messageAvatar);
                    PlaceAsSystemMessage( boxBackground, messageServerLabel );
                }
                else if( msg.Type == ChatMessageType.TwitterStatus )
                {
                    var tMessage                            = msg.ExtraData as TwitterStatus;
                    // Notifications never look up a media entity, so they show no image.
                    var tEntity                             = notification ? null : tMessage.GetFirstValidEntity();
                    urlRemoteSprite.SetActive(!notification && tEntity != null);
                    messageServerLabel.SetActive(false);
                
                    messageUsernameLabel.gameObject.SetSortingOrder(baseSortOrder + 2);
                    messageUsernameLabel.text               = msg.SenderName;
                    messageUsernameLabel.color              = Color.blue;
                    messageUsernameLabel.anchor             = clientIsSender ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
                
                    messageLabel.gameObject.SetSortingOrder(baseSortOrder + 2);
                    messageLabel.text                       = ProcessPromptMessage(msg.Message, notification, messageLabel, messageAvatar);
                    messageLabel.color                      = msg.TextColor;
                    messageLabel.anchor                     = clientIsSender ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
                
                    var messageBounds                       = messageLabel.GetEstimatedMeshBoundsForString(messageLabel.text);
                    var usrBounds                           = messageUsernameLabel.GetEstimatedMeshBoundsForString(messageUsernameLabel.text);

                    if(!notification && tEntity != null )
                    {
                        var cameraRect                      = Node.CurrentScene.MainCamera.ScreenExtents;
                        var width                           = cameraRect.width;
                        // The image width follows the text width, clamped to 10–40% of the screen;
                        // text 50 wide on a 1000-wide screen gives 100.
                        var remoteImageWidth                = Mathf.Clamp(messageBounds.size.x, width * TWITTER_MIN_IMAGE_SIZE, width * TWITTER_MAX_IMAGE_SIZE);
                        var remoteSize                      = new Vector2(0.0f, 0.0f);
                        // Without a usable media size, the aspect defaults to 2 (height is half
                        // the width) and the sprite is set to scale to fit.
                        var aspectRation                    = 2.0f;
                        var mediaEntity                     = tEntity as TwitterMediaEntity;
                    
                        if( mediaEntity != null && mediaEntity.CalcBestSize(remoteImageWidth) )
                        {
                            aspectRation                    = mediaEntity.BestSize.AspectRation;
                        }
                        else
                        {
                            urlRemoteSprite.ScaleToFit      = true;
                        }
                        
                        // For example, width 300 with aspect 1.5 gives a 300 × 200 image.
                        remoteSize                          = new Vector2( remoteImageWidth, remoteImageWidth / aspectRation );
                        urlRemoteSprite.ScaleToSize(remoteSize);
                    }
                    
                    var remoteBounds                        = urlRemoteSprite.IsActive ? urlRemoteSprite.GetBounds() : new Bounds();

                    // The image adds its width to the max and its height plus 20 to the total when
                    // it is shown.
                    var dimensions                          = new Vector2( Mathf.Max(messageBounds.size.x, usrBounds.size.x, urlRemoteSprite.IsActive ? remoteBounds.size.x : 0.0f) + 50.0f,
                                                                           messageBounds.size.y + usrBounds.size.y + ( urlRemoteSprite.IsActive ? remoteBounds.size.y + 20.0f : 0.0f) + 20.0f );
                
                    if( urlRemoteSprite.IsActive )
                    {
                        urlRemoteSprite.gameObject.SetSortingOrder(baseSortOrder + 2);
                        urlRemoteSprite.LoadFromURL( tEntity.GetRemoteResource() );  
                    }

                    messageAvatar.LoadFromURL( tMessage.User.ProfileImageURL );   

                    PlaceAndScaleBoxBackground( boxBackground, clientIsSender, dimensions, messageAvatar);
                    PlaceAsTwitterStatus( boxBackground, messageLabel, messageUsernameLabel, urlRemoteSprite, remoteBounds );
                }
                
                // Only full-list boxes with a URL become tappable; a tap toggles the chat and
                // opens the URL in a non-modal web view.
                if( !notification && !String.IsNullOrEmpty(msg.URL) )
                {
                    var messageButton                       = boxBackground.GetOrAddComponent<TaldaRio.Button>();
                    messageButton.ScaleOnTouch              = false;
                    messageButton.UseMaxBounds              = false;
                    messageButton.OnTouched                 =
                        delegate(TaldaRio.Button _)
                        {
                            ToggleFullChat();
                            Utils.OpenInWebView( msg.URL, webViewIsModal: false, webViewUseCloseButton: true, webViewUseNavigation: true );
                        };
                }
                
                // Boxes from other senders shift left by four avatar widths.
                if( !clientIsSender )
                {
                    PlaceMessageBox(msgBoxScript, messageAvatar);
                }
            }
            
            return msgBox;
        }
        catch(Exception ex)
        {
            PSLog.F(CommonLogCategories.Chat).Invoke( PSLog.Format( CommonLogCategories.Chat, "Failed to spawn chat message with error: {0}", ex ) );

            if(msgBox != null)
            {
                pool.Return(msgBox);
            }
            return null;
        }
        finally
        {
        }
    }
    
    /// <summary>
    /// Configures the box's avatar cache, sets its sorting order above the background with the
    /// border one step higher, and sets its x: own messages at avatarLeftPos, others at
    /// avatarRightPos or, for notifications, notificationAvatarRightPos.
    /// </summary>
    private URLRemoteSprite SpawnedMessageAvatar(Node messageBox, int baseSortOrder, bool isUserClientMessage, bool notification = false )
    {
        var messageAvatar                                   = messageBox.GetChildWidget<URLRemoteSprite>("ChatMessageAvatar");
        
        if( messageAvatar == null )
        {
            return messageAvatar;
        }
        
        messageAvatar.CacheType                             = DownloadController.CacheType.ExpireTimeMem;
        messageAvatar.Cachevalue                            = 86400;

        messageAvatar.gameObject.SetSortingOrder(baseSortOrder + 2);

        var imageBorder                                     = messageAvatar.GetChildBaseSprite("ChatAvatarBorderSprite");
        imageBorder.gameObject.SetSortingOrder(baseSortOrder + 3);
        var newPosition                                     = messageAvatar.transform.position;
        newPosition.x                                       = !isUserClientMessage ? !notification ? avatarRightPos : notificationAvatarRightPos : avatarLeftPos;
        messageAvatar.transform.position                    = newPosition;
        
        return messageAvatar;
    }
    
    /// <summary>
    /// Mirrors the background for other senders (x scale -1) and places it 10 units plus half an
    /// avatar width from the avatar on the facing side. An avatar 60 wide at x=500 puts another
    /// sender's box at 460.
    /// </summary>
    private void PlaceAndScaleBoxBackground(tk2dSlicedSprite boxBackground, bool isUserClientMessage, Vector2 dimensions, Component avatar )
    {
        var boxBackgroundScale        = boxBackground.transform.localScale;
        boxBackgroundScale.x          = !isUserClientMessage ? -1 : 1;
        boxBackground.transform.localScale = boxBackgroundScale;
        boxBackground.dimensions      = dimensions;
        
        var boxPosition               = boxBackground.transform.position;
        var avatarPosition            = avatar.transform.position;
        boxPosition.x                 = avatarPosition.x + boxBackgroundScale.x * ( 10.0f + avatar.GetComponent<Renderer>().bounds.size.x * 0.5f );
        boxBackground.transform.position = boxPosition;
    }
    
    private void PlaceMessageBox(Component messageBox, Component avatar )
    {
        var boxBounds                 = avatar.GetComponent<Renderer>().bounds;
        var boxPosition               = messageBox.transform.position;
        boxPosition.x                 -= boxBounds.size.x * 4.0f;
        messageBox.transform.position = boxPosition;        
    }
    
    /// <summary>
    /// The labels are offset 30 and 33 units from the box position in the box's facing direction,
    /// so mirrored boxes place text to the left.
    /// </summary>
    private void PlaceAsNormalMessage( Component boxBackground, Component messageLabel, Component messageUsername )
    {
        var boxScaleX         = boxBackground.transform.localScale;
        var boxPosX           = boxBackground.transform.position;
        
        var usrPosition       = messageUsername.transform.position;
        usrPosition.x         = boxPosX.x + boxScaleX.x * 30.0f;
        messageUsername.transform.position = usrPosition;
        
        var textPosition      = messageLabel.transform.position;
        textPosition.x        = boxPosX.x + boxScaleX.x * 33.0f;
        messageLabel.transform.position = textPosition;
    }
    
    private void PlaceAsSystemMessage(Component boxBackground, Component serverMessageLabel)
    {
        var boxScaleX         = boxBackground.transform.localScale;
        var boxPosX           = boxBackground.transform.position;
        
        var textPosition      = serverMessageLabel.transform.position;
        textPosition.x        = boxPosX.x + boxScaleX.x * 33.0f;
        serverMessageLabel.transform.position = textPosition;
    }   
    
    /// <summary>
    /// Labels are placed as in a normal message; an active image is centred horizontally and sits
    /// near the bottom of the box.
    /// </summary>
    private void PlaceAsTwitterStatus( Component boxBackground, Component messageLabel, Component messageUsername, Component urlRemoteSprite, Bounds remoteSpriteBounds )
    {
        var boxScaleX         = boxBackground.transform.localScale;
        var boxPos            = boxBackground.transform.position;
        var boxBounds         = boxBackground.GetBounds();
        
        var usrPosition       = messageUsername.transform.position;
        usrPosition.x         = boxPos.x + boxScaleX.x * 30.0f;
        messageUsername.transform.position = usrPosition;
        
        var textPosition      = messageLabel.transform.position;
        textPosition.x        = boxPos.x + boxScaleX.x * 33.0f;
        messageLabel.transform.position = textPosition;
        
        if( urlRemoteSprite.IsActive() )
        {
            var messagePosition     = new Vector2( boxBounds.center.x, boxPos.y - boxBounds.size.y + remoteSpriteBounds.size.y * 0.5f + 10.0f );
            urlRemoteSprite.transform.position = messagePosition;   
        }
    }
    
    /// <summary>
    /// Only notifications are shortened. With a text 600 wide, a limit of 400 and a "0" glyph 20
    /// wide, 10 characters are over, so 30 − 10 = 20 characters are kept and "..." is appended.
    /// </summary>
    private string ProcessPromptMessage( string message, bool notification, tk2dTextMesh messageLabel, Component avatar )
    {
        var messageBounds                   = messageLabel.GetEstimatedMeshBoundsForString(message);

        var maxMessageSizeX                 = CalculePromptMessageMaxSize(avatar);
        
        if( notification && messageBounds.size.x > maxMessageSizeX)
        {
            var defuaultChar                = messageLabel.GetEstimatedMeshBoundsForString("0");
            var extraPixels                 = (int)((messageBounds.size.x - maxMessageSizeX) / defuaultChar.size.x);
            var idealCharCount              = Mathf.FloorToInt( messageBounds.size.x / defuaultChar.size.x ) - extraPixels;
            return message.Substring(0, Mathf.Min( message.Length - 1, idealCharCount ) ) + "...";   
        }
        
        return message;
    }
    
    /// <summary>
    /// The gap between the menu button and the roll button, less the avatar width and 100 units of
    /// margin.
    /// </summary>
    private float CalculePromptMessageMaxSize(Component avatar)
    {
        var unrollButtonBounds              = chatUnrollButton.GetComponent<Renderer>().bounds;
        return unrollButtonBounds.min.x - MenuMetro.GetBounds().max.x - avatar.GetBounds().size.x - 100.0f;
    }
    
    /// <summary>
    /// Notifications sit four below the menu button's lowest order; full-list boxes sit just above
    /// the scene's chat base order.
    /// </summary>
    private int CalculeBaseSortingOrder( bool notification = false )
    {
        return notification ? MenuMetro.MinSortingOrder - 4 : Node.CurrentScene.ChatBaseSortlingLayer + 1;
    }
    
    /// <summary>
    /// The holder's local y follows the scroll position directly.
    /// </summary>
    private void OnScrollChat(ScrollZone scroll)
    {
        if(fullChatHolder)
        {
            var newPos              = fullChatHolder.transform.localPosition;
            newPos.y                = scroll.ScrollPosition.y;
            fullChatHolder.transform.localPosition = newPos;
        }
    }

    /// <summary>
    /// On the first call this reads the periodic config and gathers game-specific and then common
    /// message and URL strings by key pattern; a false flag or an interval of zero or less turns
    /// the feature off for this widget. After that it emits the next message whenever the interval
    /// (120 s by default, game time) has passed.
    /// </summary>
    public void ShowPeriodicMessage()
    {
        if (!periodicMessagesEnabled)
        {
            return;
        }

        if (periodicMessageInterval == -1)
        {
            periodicMessagesEnabled = GameController.GetGlobalFlag(GAME_CHAT_PERIODIC_ENABLED, true);
            
            if (!periodicMessagesEnabled)
            {
                return;
            }
            
            periodicMessageInterval = GameController.GetGlobalInt(GAME_CHAT_PERIODIC_INTERVAL, 120);
        
            if (periodicMessageInterval <= 0)
            {
                periodicMessagesEnabled = false;
                return;
            }

            periodicMessages        = Singleton<Locales, SingletonNoFeatures>.Instance.GetMatching(new Wildcard("Chat.Periodic.Game.Messages.*.msg", RegexOptions.IgnoreCase));
            periodicUrls            = Singleton<Locales, SingletonNoFeatures>.Instance.GetMatching(new Wildcard("Chat.Periodic.Game.Messages.*.url", RegexOptions.IgnoreCase));

            periodicMessages.AddRange(Singleton<Locales, SingletonNoFeatures>.Instance.GetMatching(new Wildcard("Chat.Periodic.Common.Messages.*.msg", RegexOptions.IgnoreCase)));
            periodicUrls.AddRange(Singleton<Locales, SingletonNoFeatures>.Instance.GetMatching(new Wildcard("Chat.Periodic.Common.Messages.*.url", RegexOptions.IgnoreCase)));
        }

        // Messages and URLs are paired by index, so nothing is shown unless both lists are
        // non-empty and the same length.
        if (periodicMessages.Count > 0 &&
            periodicMessages.Count == periodicUrls.Count &&
            Time.time > nextMessageTime)
        {
            nextMessageTime = Time.time + periodicMessageInterval;
            // The shared index cycles through the list; with 3 messages it goes -1, 0, 1, 2, 0.
            // Because nextMessageTime starts at -1, the first message is due immediately.
            currentMessageIndex = (currentMessageIndex + 1) % periodicMessages.Count;

            LoggedChatMessage newChatMessage = new LoggedChatMessage
            {
                Message = periodicMessages[currentMessageIndex],
                SenderName = string.Empty,
                SenderID = 0,
                Locale = Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode,
                IsLobbyMessage = false,
                Type = ChatMessageType.SystemMessage,
                TextColor = Color.black,
                Device = ProjectSettings.DeviceType.Unknown,
                URL = periodicUrls[currentMessageIndex]
            };

            // Goes through AddNewMessage, so periodic messages face the same validation as server
            // messages.
            AddNewMessage(newChatMessage);
        }
    }
}
