/*
 * Holds one player's profile and ranking figures for friend and leaderboard lists. It can be
 * filled from four server payload shapes: a keyed SFS object, a positional array for top players,
 * a shorter positional array for online-friend updates, or an extracted relationship record. Each
 * constructor or UpdateFriend overload sets what its payload carries and zeroes or defaults the
 * rest. CompareWeekPoints orders entries for display and falls back to CompareRankingWeekPoints
 * for points order.
 */
using Sfs2X.Entities.Data;
using System;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model;
using TaldaRio.Model.Friend;

public class Friend {

	public Friend( ISFSObject parameters)
	{
		this.Rank = 0;
		this.Online = false;
		this.Room = null;
		
		UpdateFriend(parameters);
	}

    /**
	 * Constructor for Top players
	 */
    public Friend( ISFSArray parameters , int pos )
    {
	    this.Rank = pos;
		
		// The id may arrive as a long or an int, so the long read is tried first; if the int read
		// also fails, its error is rethrown. Indices 5 and 6 below follow the same pattern.
		try
		{
			PlatformId = parameters.GetLong(0);
		}
		catch
		{
			try
			{
				PlatformId = parameters.GetInt(0);
			}
			catch(Exception e)
			{
				throw e;
			}
		}
	    
	    // Top-player rows carry one name, used as both nickname and real name.
	    var name = parameters.GetUtfString(1);
	    
	    this.Nickname = name;
	    this.Realname = name;
	    this.WeekPoints = parameters.GetInt(3);
		this.Level = parameters.GetInt(4);
		try 
		{
			TotalPoints = parameters.GetLong(5);
		} 
		catch 
		{
			try 
			{
				TotalPoints = parameters.GetInt(5);
			}
			catch(Exception e)
			{
				throw e;
			}
		}
		
		try
		{
			TalsavikId = parameters.GetLong(6);
		}
		catch
		{
			try
			{
				TalsavikId = parameters.GetInt(6);
			}
			catch(Exception e)
			{
				throw e;
			}
		}
    }
    
    /**
     * Constructor for online friends update
     */
    public Friend( ISFSArray friend )
    {
	    // This layout differs from the top-player one: name at 1, platform id at 3, id at 6, level
	    // at 8.
	    this.TalsavikId = friend.GetLong(6);
	    this.PlatformId = friend.GetLong(3);
	    this.Nickname = friend.GetString(1, "Nick_not_found");
	    this.Realname = this.Nickname;
	    this.Online = true;
	    this.Level = friend.GetInt(8);

	    // Points are absent here, so they are zeroed; Room is an empty object rather than null,
	    // which CompareWeekPoints treats as being in a room.
	    this.WeekPoints = 0;
	    this.TotalPoints = 0;
	    this.Coins = 0;
	    this.Achievements = 0;

	    Room = new SFSObject();
	    Server = 0;
    }


    public Friend( FriendExtract friend )
    {
	    UpdateFriend( friend );
    }
    
    public int Rank { get; private set; }
    
    public long TalsavikId { get; private set; }
    public long PlatformId { get; private set; }
    public UserFriend.AuthType AuthType { get; private set; }

    public string Nickname { get; private set; }
    public string Realname { get; private set; }

	public bool Online { get; set; }

    public int Level { get; private set; }
    public long WeekPoints { get; private set; }
    public long TotalPoints { get; private set; }
    public long Coins { get; private set; }
    public int Achievements { get; private set; }
    public ISFSObject Room { get; private set; }
    public short Server { get; private set; }

	public void UpdateFriend(ISFSObject parameters)   
	{
		this.TalsavikId = parameters.GetLong("id");
		this.PlatformId = parameters.GetLong("f");
		// A missing nickname falls back to the id as text, and a missing real name falls back to
		// the nickname.
		this.Nickname = parameters.GetString("nickname", this.TalsavikId + string.Empty);
		this.Realname = parameters.GetString("realName", this.Nickname);
		this.Online = parameters.GetBool("online");
		// The "p" long array holds week points at index 0 and level at index 1.
		this.Level = Convert.ToInt32(parameters.GetLongArray("p").GetValue(1));
		this.WeekPoints = Convert.ToInt64(parameters.GetLongArray("p").GetValue( 0 ));
		this.TotalPoints = (long)parameters.GetLongArray("p").GetValue( 0 );
		this.Coins = parameters.GetLong("coinsl");
		this.Achievements = parameters.GetInt("achievement");
		this.Room = parameters.GetSFSObject("r");
		this.Server = parameters.GetShort("server", -1);
	}

	public void UpdateFriend( FriendExtract friend )
	{
		TaldaRio.Model.Friend.User frd = friend.Relationship.Friend;
		this.TalsavikId = frd.Id;
		// Extracted records carry no platform id, so -1 marks it as absent.
		this.PlatformId = -1;
		this.AuthType = friend.Relationship.authType;
		this.Nickname = friend.Relationship.Friend.Nickname;
		this.Realname = friend.Relationship.Friend.RealName;
		// Online only when the friend has a server and plays the same video game id as the local
		// client.
		bool onlineForMyGame = friend.VideoGame != null && friend.VideoGame.Id == PersistentSingleton< GameController , ShowInHierarchyNoSpawn >.Instance.Client.IdVideoGame;
		this.Online = friend.Server != null ? onlineForMyGame : false;
		this.Level = 0;
		this.WeekPoints = 0;
		this.TotalPoints = 0;
		this.Coins = 0;
		this.Achievements = 0;
		this.Room = new SFSObject();
		this.Server = friend.Server != null ? friend.Server.Id : (short)0;
	}
	
	/**
	 * Ensure that we never show the realname to users using another auth mechanism.
	 */
	public bool ShouldShowRealName()
	{
		return AuthType == UserFriend.AuthType.Facebook;
	}
	
	/**
	 * Get the name to show for a user in the UI.
	 */
	public string GetDisplayName()
	{
		string name = ShouldShowRealName() ? Realname : Nickname;
		return String.IsNullOrEmpty(name) ? "JohnCena" : name;
	}

    /// <summary>
    /// Sorts by week points descending, then total points descending, then real name ascending; a
    /// null other puts this entry first. For example, 50 against 30 week points returns
    /// 30.CompareTo(50) = -1, so the 50 goes first.
    /// </summary>
    public int CompareRankingWeekPoints( Friend otherObject )
    {
	    if(( object )otherObject != null)
	    {
		    if(this.WeekPoints == otherObject.WeekPoints)
		    {
			    if(this.TotalPoints != otherObject.TotalPoints)
			    {
				    return otherObject.TotalPoints.CompareTo(this.TotalPoints);
			    }
			    return this.Realname.CompareTo(otherObject.Realname);
		    }
		    else
		    {
			    return otherObject.WeekPoints.CompareTo(this.WeekPoints);
		    }
		}
	    return -1;
    }

    public int CompareWeekPoints( Friend otherObject )
    {
        // Online entries come before offline ones; two offline entries go straight to the points
        // ranking.
        if( this.Online && !otherObject.Online )
	        return -1;

		if( !this.Online && otherObject.Online )
			return 1;
		
		if( !this.Online && !otherObject.Online )
			return this.CompareRankingWeekPoints( otherObject );
        
        // Among online entries, those with a room come first, then multiplayer rooms ("g" false)
        // ahead of single-player ones, then points.
        if( this.Room != null && otherObject.Room == null )
		        return -1;
		 
		if( this.Room == null && otherObject.Room != null )
		        return 1;
    	
    	
		if( this.Room != null )
		{
			bool isSinglePlayerRoomA = this.Room.GetBool("g");
			bool isSinglePlayerRoomB = otherObject.Room.GetBool("g");

			if (!isSinglePlayerRoomA && isSinglePlayerRoomB)
				return -1;

			if (isSinglePlayerRoomA && !isSinglePlayerRoomB)
				return 1;
			
			return this.CompareRankingWeekPoints(otherObject);
		}
		
        return this.CompareRankingWeekPoints( otherObject );        
    }
}
