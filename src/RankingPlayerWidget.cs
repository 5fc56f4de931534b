/*
 * Shows one friend or ranked player as a row, either as a leaderboard entry or as a friends-list
 * entry with challenge, invite and change-room actions. Init stores the friend and display
 * options, then UpdateWidget draws every label and decides which controls stay visible. The widget
 * listens to the player's OnFriendsUpdated event from OnAwake until OnDie. On each event it swaps
 * in the fresh Friend with the same TalsavikId and redraws, so the buttons follow the friend's
 * current online and room state.
 */
using TaldaRio.Extensions;
using TaldaRio;

public class RankingPlayerWidget : Node
{
    private Friend friend;
    private bool ranking;
    
    private int pos;
    private float heightAvatar;
    
    private Avatar avatar;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        // Removing the handler before adding it keeps at most one subscription for this instance,
        // even if OnAwake runs again; OnDie removes it.
        gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;
        gameClient.Player.OnFriendsUpdated += OnFriendsUpdated;
        // The row's rendered height, used later in UpdateWidget to place the avatar at 26% of that
        // height.
        heightAvatar = GetComponent<UnityEngine.Renderer>().bounds.size.y;
        GetChildButton("ButtonChallenge").OnTouched += (ButtonScrollBar) => { RequestChallenge (); };
        GetChildButton("ButtonInvite").OnTouched += (ButtonScrollBar) => { RequestInvite (); };
        Button bChangeRoom = GetChildButton("ButtonChangeRoom");
        // Moving to the friend's room needs the friend online and a host found for friend.Server.
        // A host that is already the current one gives a neutral notice, and every other failure
        // gives the same room-not-available error.
        bChangeRoom.OnTouched += (b) => {
            
            if (friend != null && friend.Online) {
                HostItem hostItem = gameClient.FindHostWithId(friend.Server);
                
                if (hostItem != null) {
                    
                    if (!hostItem.IsCurrentHost ()) {
                        
                        GameController.Instance.Connection.MigrateHost(hostItem);
                    }
                    else{
                        ShowErrorMessage("RankingPlayerWidget.AlreadyInSameRoom", PopupError.FeedbackType.Neutral, true);
                    }
                }
                else {
                
                    ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error, true);
                }
            }
            else{
                ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error, true);
            }
        };
        
        bChangeRoom.BlockInput = true;
        
        avatar = GetComponent<Avatar> ();
    }
    
    protected override void OnDie ()
    {
        base.OnDie ();
        gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;
    }
    
    /// <summary>
    /// Stores the row data and redraws at once; pos is zero-based and is only read in ranking mode.
    /// </summary>
    public void Init(Friend friend, int defaultZ, bool ranking, int pos) {
        
        this.friend = friend;
        this.defaultZ = defaultZ;
        this.ranking = ranking;
        this.pos = pos;
        
        UpdateWidget ();
    }
    
    private void UpdateWidget() {
        
        // The avatar is scaled to 0.77, moved up by 26% of the row height and drawn on the "Game
        // popups" layer with order defaultZ + 1, one above the row's own value.
        avatar.InitImage (friend.TalsavikId, 0.77f, 0.77f,
                          0.0f, new UnityEngine.Vector2 (0.0f, heightAvatar * 0.26f),
                          "Game popups", defaultZ + 1);
        
        // A null Realname becomes a single space rather than null text.
        GetChildLabel ("LabelName").text = friend.Realname != null ? friend.Realname : " ";
        GetChildLabel ("LabelWeekExp").text = friend.WeekPoints.ToStringLocale() + " XP";
        GetChildLabel ("LabelTotalExp").text = friend.TotalPoints.ToStringLocale() + " XP";
        GetChildLabel ("LabelLevel").text = friend.Level.ToString();
        
        // Ranking mode hides every social control and the online sprite, and shows the position
        // instead.
        if (ranking) { 
            GetChildButton ("ButtonChallenge").gameObject.SetActive(false);
            GetChildButton ("ButtonChangeRoom").gameObject.SetActive(false);
            GetChildButton ("ButtonInvite").gameObject.SetActive(false);
            GetChildLabel ("LabelInGame").gameObject.SetActive(false);
            GetChildSprite ("SpriteOnline").gameObject.SetActive(false);
            // The top three get their own sprites, "number1" to "number3". From pos 3 on, the
            // shared "number4" sprite is used and the label shows the rank, so pos 5 gives
            // "number4" with the text "6".
            GetChildSprite("SpritePosition").SetSprite("number" + (pos < 3 ? (pos+1).ToString() : "4"));
            
            tk2dTextMesh labelPosition = GetChildLabel("LabelPosition");
            labelPosition.gameObject.SetActive(pos >= 3);
            labelPosition.text = (pos + 1).ToString();
        }
        else{
            // Friend mode first shows all three buttons and the in-game label, then hides what the
            // online and room state rule out.
            GetChildSprite("SpritePosition").gameObject.SetActive(false);
            GetChildLabel ("LabelTitleTotal").gameObject.SetActive(false);
            GetChildButton ("ButtonChallenge").gameObject.SetActive(true);
            GetChildButton ("ButtonChangeRoom").gameObject.SetActive(true);
            GetChildButton ("ButtonInvite").gameObject.SetActive(true);
            GetChildLabel ("LabelInGame").gameObject.SetActive(true);
            
            // The resulting states: online in a room flagged "g" shows only the in-game label;
            // online in a room without that flag leaves only Challenge; online with no room leaves
            // only Change room; offline leaves only Invite.
            if (friend.Online) {
                
                GetChildSprite("SpriteOnline").SetSprite("conectado_on");
                
                if (friend.Room != null) {
                                
                    bool isInGame = friend.Room.GetBool("g");
                    
                    // If already in game, cannot challenge nor change room nor invite
                    if (isInGame) {
                        GetChildButton ("ButtonChallenge").gameObject.SetActive(false);
                        GetChildButton ("ButtonChangeRoom").gameObject.SetActive(false);
                        GetChildButton ("ButtonInvite").gameObject.SetActive(false);
                    }

                    // If not in game, CANNOT migrate to the same room as this user (because it is already migrated)
                    else{
                        GetChildLabel ("LabelInGame").gameObject.SetActive(false);
                        GetChildButton ("ButtonChangeRoom").gameObject.SetActive(false);
                        GetChildButton ("ButtonInvite").gameObject.SetActive(false);
                    }
                }
                
                else{
                    GetChildLabel ("LabelInGame").gameObject.SetActive(false);
                    GetChildButton ("ButtonChallenge").gameObject.SetActive(false);
                    GetChildButton ("ButtonInvite").gameObject.SetActive(false);   
                }
            }
            
            else{
                GetChildSprite("SpriteOnline").SetSprite("conectado_off");
                GetChildButton ("ButtonChallenge").gameObject.SetActive(false);
                GetChildButton ("ButtonChangeRoom").gameObject.SetActive(false);
                GetChildLabel ("LabelInGame").gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Replaces the stored friend with the entry in the refreshed list that has the same
    /// TalsavikId, then redraws. If no entry matches, the old data is drawn again. This relies on
    /// Init having set friend.
    /// </summary>
    private void OnFriendsUpdated() {
        
        for (int i = 0; i < gameClient.Player.Friends.Count; ++i) {
            Friend f = gameClient.Player.Friends[i];
            if (f.TalsavikId == friend.TalsavikId) {
                friend = f;
                break;
            }
        }
        
        UpdateWidget ();
    }
    
    /// <summary>
    /// A challenge is sent through the client's RequestInvite, using the friend's nickname.
    /// </summary>
    private void RequestChallenge() {
        TaldaRio.GameController.GetInstance().Client.RequestInvite(friend.Nickname, null);
    }
    
    private void RequestInvite() {
        // Sends the localized invitation text to the friend's PlatformId; the result callback
        // ignores the response.
        TaldaRio.GameController.GetInstance().FBController.SendInvitation(
            SingletonDefault<Locales>.GetInstance().Get("Facebook.Invitation"),
            new string[] {friend.PlatformId.ToString()},
            res => {}
        );
    }
}
