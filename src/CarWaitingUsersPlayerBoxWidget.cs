using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// WaitingUsersPlayerBoxWidget. Represents an area to wait for the users and show their Data (Level, Nickname, Win) and Avatar.
/// </summary>
public class WaitingUsersPlayerBoxWidget : Node
{
	/// <summary>
	/// The user shown in this box.
	/// </summary>
	private UserVariables user;
	
	/// <summary>
	/// Flag to control awake status
	/// </summary>
	private bool hasAwoken;
	
	private CheckBox checkBoxSelect;
	
	private UnityEngine.GameObject playerInfo;
	private UnityEngine.GameObject waitingPlayer;

	/// <summary>
	/// Child objects are looked up here, so the labels can only be written after this runs.
	/// </summary>
	protected override void OnAwake () {
		base.OnAwake ();
		
		playerInfo = GetChildGameObject ("PlayerInfo");
		waitingPlayer = GetChildGameObject ("WaitingPlayer");
		
		checkBoxSelect = GetChildCheckBox ("CheckboxSelect");
		ShowSelect (false);
		
		user = new UserVariables (0);

		// hasAwoken is still false here, so this call stores the empty user but leaves every label
		// at its prefab value.
		SetEmptyUser ();
		
		// Set last so that SetPlayerData writes labels only once the child objects above exist.
		hasAwoken = true;
	}
	
	protected override void OnStart ()
	{
		base.OnStart ();
		
		SetHost (false);

		// Touching the checkbox never toggles a lasting state: RequestPartner always unchecks it
		// again.
		checkBoxSelect.OnTouched = _ => RequestPartner ();
	}
	
	/// <summary>
	/// Init the default specified z.
	/// </summary>
	/// <param name="defaultZ">Default z.</param>
	public void Init(int defaultZ){
		this.defaultZ = defaultZ;
	}
	
	/// <summary>
	/// Sets the empty user.
	/// </summary>
	public void SetEmptyUser(){
		user.EmptyUser (0);
		SetPlayerData (user);
	}
	
	/// <summary>
	/// Sets the box information.
	/// </summary>
	/// <param name="user">User.</param>
    public void SetPlayerData(UserVariables user)
	{
		this.user = user;
		
		// Before OnAwake only the reference is stored, and OnAwake then replaces it with an empty
		// user.
		if (hasAwoken) {
		
			GetChildLabel ("LabelLevel").text = user.Level.ToString();
			GetChildLabel ("LabelNickname").text = GameController.GetInstance().Client.GetNickname (user.PlayerId);
			// Integer percentage, truncated; zero games played shows "0%" instead of dividing by
			// zero. Example: 7 won of 9 played gives 700 / 9 = 77, shown as "77%".
			GetChildLabel ("LabelWinValue").text = 
				(user.GamesPlayed != 0 ? ((user.GamesWon * 100) / user.GamesPlayed).ToString () : "0") + "%";
			GetChildLabel ("LabelAchievementsValue").text = user.AchievementsWon.ToString() + "/" + user.AchievementsTotal.ToString();
					
			SetAvatar (user.TalsavikId);
					
			// A TalsavikId of 0 marks an empty slot, which shows the waiting placeholder instead
			// of the player info.
			ShowWaitingUser (user.TalsavikId == 0);
			
		}
	}
	
	public void SetHost(bool isHost){
		GetChildSprite ("SpriteHost").gameObject.SetActive (isHost);
	}
	
	public void ShowSelect(bool canSelect){
		// Only the room owner can see the checkbox; for everyone else it stays hidden whatever
		// canSelect is.
		checkBoxSelect.gameObject.SetActive (
			gameClient.GetTalsavikId (gameClient.GetRoomOwner ()) != gameClient.IdUser ? false : canSelect);
	}
	
	public void SelectPartner(bool select){
		checkBoxSelect.SetChecked (select, true);
	}
	
	/// <summary>
	/// Gets the player identifier.
	/// </summary>
	/// <returns>The player identifier.</returns>
	public int GetPlayerId(){
		return user.PlayerId;
	}
	
	/// <summary>
	/// User slot is busy?
	/// </summary>
	/// <returns><c>true</c> if this instance is user; otherwise, <c>false</c>.</returns>
	public bool IsUser(){
		// A slot counts as taken when PlayerId is zero or more; TalsavikId is not checked here.
		return user.PlayerId >= 0;
	}
	
	/// <summary>
	/// Sets the avatar.
	/// </summary>
	/// <param name="talsavikId">Identifier.</param>
	public void SetAvatar(long talsavikId)
	{
		// An id of 0 leaves the current avatar sprite unchanged.
		if (talsavikId != 0) {
			var sprite = GetChildSprite ("RemoteAvatar").GetComponent<AvatarRemoteSprite> ();
			sprite.SetAvatarSprite (talsavikId, AvatarRemoteSprite.AvatarType.Auto);
		}
	}

    private void RequestPartner ()
    {
        // A partner is requested only while the checkbox is both visible and checked.
        if (checkBoxSelect.gameObject.activeSelf && checkBoxSelect.Checked) {
            gameClient.RequestGamePartner (user.TalsavikId);
        }

        checkBoxSelect.Uncheck (true);
    }
	
	public long GetTalsavikId(){
		return user.TalsavikId;
	}
			
	private void ShowWaitingUser (bool show) {
		waitingPlayer.SetActive (show);
		playerInfo.SetActive (!show);
	}
}
