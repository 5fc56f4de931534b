/*
 * Client-side model of the local player. It wraps the player's UserVariables and forwards their
 * change events as its own callbacks. It keeps a friend list sorted by weekly points, rebuilt or
 * updated from server payloads or friend extracts, and every update raises OnFriendsUpdated. A
 * counter lets callers suspend and resume variable-update notifications. It also works out loyalty
 * and status ranges, rookie state, age and a segmentation code from stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using TaldaRio.Extensions;
using TaldaRio;
using TaldaRio.Model;

public class Player
{   
    public const int UnknownSegmentationCode = 0;
    public enum GenderType { Undefined, Male, Female };

    public UserVariables UserVariables { get; private set; }
    public List<Friend> Friends { get; private set; }
    public Action OnFriendsUpdated;
    public Action<bool> OnUserVariablesUpdated;
    public Action OnBenefitsUpdated;
    public Action<bool> OnEnableNotifications;

    public long Muted { get; private set; }
    
    public Player()
    {
        UserVariables = new UserVariables();
        UserVariables.OnValuesChanged += OnValuesChanged;
        UserVariables.OnBenefitsChanged += OnBenefitsChanged;
        Friends = new List<Friend>();

        LoyaltyRanges = new List<RangeInfo>();
        StatusRanges = new List<RangeInfo>();
    }
    
    public RangeInfo Loyalty
    {
        get
        {
            // The range index comes from the user variables. An index outside the list gives null
            // rather than an exception.
            if (UserVariables != null && LoyaltyRanges.InRange(UserVariables.LoyaltyRangeIndex))
                return LoyaltyRanges[UserVariables.LoyaltyRangeIndex];

            return null;
        }
    }

    public List<RangeInfo> LoyaltyRanges { get; private set; }
    public RangeInfo Status
    {
        get
        {
            if (UserVariables != null && StatusRanges.InRange(UserVariables.StatusRangeIndex))
                return StatusRanges[UserVariables.StatusRangeIndex];

            return null;
        }
    }
    public List<RangeInfo> StatusRanges { get; private set; }

    public bool IsRookie
    {
        get
        {
            // True only when the game client has at least two level thresholds and the player's
            // level is below the second one. For example, thresholds {1, 5, …} and level 3 give
            // true. A missing client or a shorter array gives false.
            return ((GameClient.Instance != null)
                && (GameClient.Instance.LevelRanges != null)
                && GameClient.Instance.LevelRanges.Length > 1 && GameClient.Instance.LevelRanges[1] > UserVariables.Level);
        }
    }

    // Returns true if notifications are enabled
    public bool NotifyVariablesUpdated
    {
        get { return (notifyVariablesUpdatedMutex == 0); }
    }

    // Stops onVariablesUpdated from notifying even if variables are live.
    public void DisableNotifications()
    {
        // Disabling nests. Each call must be matched by one EnableNotifications call, or by a
        // forced enable, before notifications resume.
        ++notifyVariablesUpdatedMutex;
    }

    // Recovers the ability to notify about vars being updated. When suspended variables get updated Player emits a notification.
    public void EnableNotifications(bool force = false, bool animate = true)
    {
        // The counter is decremented but clamped at zero, while force resets it to zero at once.
        // For example, after two disables, one enable leaves the counter at 1 and sends nothing.
        // When it reaches zero, the accumulated values are flushed and OnUserVariablesUpdated
        // fires with the animate flag.
        notifyVariablesUpdatedMutex = force ? 0 : Math.Max(0, --notifyVariablesUpdatedMutex);
        if (NotifyVariablesUpdated)
        {
            UserVariables.NotifyAccumValues();
            if (OnUserVariablesUpdated != null)
                OnUserVariablesUpdated(animate);
        }
    }

    private int notifyVariablesUpdatedMutex;

    public bool AccountValidated;
    public DateTime Birthday;
    public GenderType Gender;

    public int BirthYear
    {
        // A default DateTime means no birthday is known, and both BirthYear and Age report 0 in
        // that case.
        get { return (Birthday == default(DateTime)) ? 0 : Birthday.Year; }
    }

    public int Age
    {
        // Whole days since birth are divided by 365 and truncated. For example, 7300 days gives
        // 20.
        get { return (Birthday == default(DateTime)) ? 0 : (int)((DateTime.Now - Birthday).TotalDays / 365.0); }
    }

    public string GenderUpper
    {
        get
        {
            return Gender.ToString().ToUpper();
        }
    }

    // Callback: Invoked when user variable values change
    private void OnValuesChanged(UserVariables vars)
    {
        // This handler itself does not check the notification counter. It always passes true for
        // animation.
        if (OnUserVariablesUpdated != null)
            OnUserVariablesUpdated(true);
    }

    // Callback: Invoked when user benefits variable changes
    void OnBenefitsChanged(UserVariables vars)
    {
        if (OnBenefitsUpdated != null)
            OnBenefitsUpdated();
    }

    public void UpdateBenefits(ISFSArray benefits)
    {
        UserVariables.UpdateBenefits(benefits);
    }

    public void UpdateUservariables(SFSUser user, List<string> changedVariables)
    {
        UserVariables.UpdateUser(user, changedVariables);
    }

    // Find a benefit that matches the specified description
    public Benefit FindBenefit(string description)
    {
        // Matching goes through EqualsIgnoreCase on DescriptionRaw. The result is the first match,
        // or null when there are no benefits or none match.
        return (UserVariables.Benefits == null) ? null : UserVariables.Benefits.Find(b => b.DescriptionRaw.EqualsIgnoreCase(description));
    }

    // Find a benefit that matches the specified description
    public Benefit FindBenefit(Benefit.BenefitDesc description)
    {
        return (UserVariables.Benefits == null) ? null : UserVariables.Benefits.Find(b => b.Description == description);
    }

    public bool HasBenefit(string description)
    {
        return FindBenefit(description) != null;
    }

    public bool HasBenefit(Benefit.BenefitDesc description)
    {
        return FindBenefit(description) != null;
    }
    
    public void UpdateUserVariables(ServerCommand command)
    {
        UserVariables.UpdateUser(command);
    }

    public void UpdateRanges(List<RangeInfo> loyaltyRanges, List<RangeInfo> statusRanges)
    {
        // The existing list objects are cleared and refilled rather than replaced, so references
        // to LoyaltyRanges and StatusRanges held elsewhere stay current.
        LoyaltyRanges.Clear();
        LoyaltyRanges.AddRange(loyaltyRanges);

        StatusRanges.Clear();
        StatusRanges.AddRange(statusRanges);
    }

    public void AddFriends(ISFSObject parameters)
    {
        Friends.Clear();

        // Reads the array under key "f". Unlike the other overloads, it does not filter out the
        // player's own id.
        ISFSArray friendList = parameters.GetSFSArray("f");
        for (int i = 0; i < friendList.Size(); i++)
            Friends.Add(new Friend(friendList.GetSFSObject(i)));

        SortFriends();

        if (OnFriendsUpdated != null)
            OnFriendsUpdated();
    }

    public void AddFriends(ISFSArray friends)
    {
        Friends.Clear();

        for (int i = 0; i < friends.Size(); ++i)
        {
            // Element 6 of each inner array is read as the friend's id. Entries carrying the
            // player's own id are skipped.
            long id = friends.GetSFSArray(i).GetLong(6);
            if (id != UserVariables.TalsavikId)
                Friends.Add(new Friend(friends.GetSFSArray(i)));
        }

        SortFriends();

        if (OnFriendsUpdated != null)
            OnFriendsUpdated();
    }

    public void AddFriends(List<TaldaRio.Model.Friend.FriendExtract> newFriends)
    {
        Friends.Clear();

        for (int i = 0; i < newFriends.Count; ++i)
        {
            long id = newFriends[i].Relationship.Friend.Id;
            if (id != UserVariables.TalsavikId)
                Friends.Add(new Friend(newFriends[i]));
        }

        SortFriends();

        if (OnFriendsUpdated != null)
            OnFriendsUpdated();
    }

    public void UpdateFriend(ISFSObject parameters)
    {
        long talsavikId = parameters.GetLong("id");

        // Only the first friend with a matching id is updated. An unknown id changes nothing, but
        // the list is still re-sorted and the event still fires.
        foreach (Friend friend in Friends)
        {
            if (friend.TalsavikId == talsavikId)
            {
                friend.UpdateFriend(parameters);
                break;
            }
        }

        SortFriends();

        if (OnFriendsUpdated != null)
            OnFriendsUpdated();
    }

    public void UpdateFriend(TaldaRio.Model.Friend.FriendExtract friendExtract)
    {
        long id = friendExtract.Relationship.Friend.Id;
        bool found = false;

        foreach (Friend friend in Friends)
        {
            if (friend.TalsavikId == id)
            {
                friend.UpdateFriend(friendExtract);
                found = true;
                break;
            }
        }

        // Unlike the other overload, an unknown friend is appended rather than ignored.
        if (!found)
        {
            Friends.Add(new Friend(friendExtract));
        }

        SortFriends();

        if (OnFriendsUpdated != null)
            OnFriendsUpdated();
    }

    private void SortFriends()
    {
        // The order comes entirely from Friend.CompareWeekPoints. Every add and update path
        // re-sorts through here before notifying.
        Friends.Sort((x, y) => x.CompareWeekPoints(y));
    }

	public int GetSegmentationCode()
	{
		int age = this.Age;
		var gender = this.Gender;
        bool isMale = gender == GenderType.Male;
        bool isFemale = gender == GenderType.Female;
		// Age is bucketed into ranges, and within each bucket female, male and undefined gender
		// each map to their own code. For example, age 30 and male return 3.
		if (age > 0 && age <= 14)
		{
			if (isFemale)
				return 7;
			else if (isMale)
				return 5;
			else
				return 15;
		}
		if (age >= 15 && age <= 17)
		{
			if (isFemale)
				return 1;
			else if (isMale)
				return 4;
			else
				return 16;
		}
		if (age >= 18 && age <= 24)
		{
			if (isFemale)
				return 14;
			else if (isMale)
				return 11;
			else
				return 17;
		}
		if (age >= 25 && age <= 34)
		{
			if (isFemale)
				return 6;
			else if (isMale)
				return 3;
			else
				return 18;
		}
		if (age >= 35 && age <= 44)
		{
			if (isFemale)
				return 2;
			else if (isMale)
				return 8;
			else
				return 19;
		}
		if (age >= 45 && age <= 54)
		{
			if (isFemale)
				return 10;
            else if (isMale)
				return 9;
			else
				return 20;
		}
		if (age >= 55)
		{
			if (isFemale)
                return 13;
			else if (isMale)
				return 12;
			else
				return 21;
		}
		// Reached when age is 0, which includes an unknown birthday. Undefined gender here returns
		// 0, the same value as UnknownSegmentationCode.
		if (isFemale)
			return 22;
		else if (isMale)
			return 23;
		else
			return 0;
	}
}
