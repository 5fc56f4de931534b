/*
 * Keeps one player's profile and currencies as the game server reports them, from either SFS user
 * variable changes or the lobby.userVariables answer. Both UpdateUser overloads write fields,
 * route currency values through SetCurrency and raise OnValuesChanged at the end; benefit lists go
 * through UpdateBenefits, which raises OnBenefitsChanged. SetCurrency also adds each change to a
 * per-currency total that callers can read with GetAccumValue, then drop with ClearAccumValues or
 * report once with NotifyAccumValues.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using TaldaRio;

// A player's values as the server sends them: the SFS user variables "uc" (array: nick, level, country, talsavikId),
// "ue" (object, same keys as the lobby.userVariables answer) and "b" (benefits), or the lobby.userVariables answer
// (id, u, n, country, p = [points, level, nextLevelPct, levelPointsMax, weekPoints], cl, cr, mc, g = [played, won],
// a = [won, total], lr, sr, elt, b).
public class UserVariables
{
	public int PlayerId { get; private set; }
	public long TalsavikId { get; private set; }
	public string NickName { get; private set; }
	public string Country { get; private set; }
	public int Level { get; private set; }
	public long Coins { get; private set; }
	public long Credits { get; private set; }
	public long MaxCoins { get; private set; }
	public long UserPoints { get; private set; }
	public long LevelPointsMax { get; private set; }
	public long WeekPoints { get; private set; }
	public long NextLevelPct { get; private set; }
	public int GamesPlayed { get; private set; }
	public int GamesWon { get; private set; }
	public int AchievementsWon { get; private set; }
	public int AchievementsTotal { get; private set; }
	public int LoyaltyRangeIndex { get; private set; }
	public int StatusRangeIndex { get; private set; }
	public List<Benefit> Benefits { get; private set; }
	public string EconomicLogType { get; private set; }

	public event Action<UserVariables> OnValuesChanged;
	public event Action<UserVariables> OnBenefitsChanged;

	// Changes applied since the last ClearAccumValues/NotifyAccumValues, per currency.
	private readonly Dictionary<CurrencyType, long> accum = new Dictionary<CurrencyType, long>();

	public UserVariables() : this(-1)
	{
	}

	public UserVariables(int playerId)
	{
		EmptyUser(playerId);
	}

	public void EmptyUser(int playerId)
	{
		PlayerId = playerId;
		TalsavikId = 0;
		NickName = string.Empty;
		Country = string.Empty;
		Level = 0;
		Coins = Credits = MaxCoins = UserPoints = LevelPointsMax = WeekPoints = NextLevelPct = 0;
		GamesPlayed = GamesWon = AchievementsWon = AchievementsTotal = 0;
		// Range indexes start at -1, not 0, so an unset range differs from the first range.
		LoyaltyRangeIndex = StatusRangeIndex = -1;
		Benefits = new List<Benefit>();
		EconomicLogType = null;
		accum.Clear();
	}

	public long GetCurrency(CurrencyType currency)
	{
		switch (currency)
		{
			case CurrencyType.Coins: return Coins;
			case CurrencyType.Credits: return Credits;
			case CurrencyType.Exp: return UserPoints;
			// Every other currency, including Points, reads and writes WeekPoints.
			default: return WeekPoints;
		}
	}

	private void SetCurrency(CurrencyType currency, long value)
	{
		// Example: Coins 100 set to 150 adds 50 to the Coins total; setting it then to 120 adds
		// -30, leaving 20. An unchanged value records nothing, and no event is raised here.
		long delta = value - GetCurrency(currency);
		if (delta == 0)
			return;
		switch (currency)
		{
			case CurrencyType.Coins: Coins = value; break;
			case CurrencyType.Credits: Credits = value; break;
			case CurrencyType.Exp: UserPoints = value; break;
			default: WeekPoints = value; break;
		}
		long old;
		accum.TryGetValue(currency, out old);
		accum[currency] = old + delta;
	}

	public bool HasEnoughCurrency(CurrencyType currency, long amount)
	{
		return GetCurrency(currency) >= amount;
	}

	public void IncrementCurrency(CurrencyType currency, long amount)
	{
		SetCurrency(currency, GetCurrency(currency) + amount);
		// Raises OnValuesChanged at once, while the change also stays in the accumulated total.
		RaiseValuesChanged();
	}

	// A/B/n test group of this player, stable for its id.
	public int GetTestANIndex(int count)
	{
		// Example: id 7 with count 3 gives group 1; a count of 0 or less gives 0.
		return count <= 0 ? 0 : (int)(Math.Abs(TalsavikId) % count);
	}

	public bool TestABIsPlayerA()
	{
		// Group 0 of two, that is players with an even id.
		return GetTestANIndex(2) == 0;
	}

	public long GetAccumValue(CurrencyType currency)
	{
		long value;
		return accum.TryGetValue(currency, out value) ? value : 0;
	}

	public void ClearAccumValues()
	{
		accum.Clear();
	}

	public void NotifyAccumValues()
	{
		bool changed = false;
		// Changes that cancel out, such as +50 then -50 coins, leave a zero total and raise no
		// event.
		foreach (long value in accum.Values)
			changed |= value != 0;
		// Cleared before the event, so handlers reading GetAccumValue see 0.
		accum.Clear();
		if (changed)
			RaiseValuesChanged();
	}

	public void UpdateBenefits(ISFSArray benefits)
	{
		// A fresh list is made and the event raised even for a null array, which leaves the player
		// with no benefits.
		Benefits = new List<Benefit>();
		if (benefits != null)
		{
			for (int i = 0; i < benefits.Size(); i++)
				Benefits.Add(new Benefit(benefits.GetSFSObject(i)));
		}
		if (OnBenefitsChanged != null)
			OnBenefitsChanged(this);
	}

	public void UpdateUser(SFSUser user, List<string> changedVars)
	{
		if (user == null)
			return;
		PlayerId = user.Id;
		// The SFS user name only fills a nickname that is still empty; a later uc value overwrites
		// it.
		if (string.IsNullOrEmpty(NickName))
			NickName = user.Name;
		foreach (string name in changedVars ?? new List<string>())
		{
			UserVariable variable = user.GetVariable(name);
			// Only the named changed variables are read; unknown names and null values are
			// skipped, and a null list reads none. OnValuesChanged is still raised at the end.
			if (variable == null || variable.IsNull())
				continue;
			switch (name)
			{
				case "uc": ApplyIdentity(variable.GetSFSArrayValue()); break;
				case "ue": Apply(variable.GetSFSObjectValue()); break;
				case "b": UpdateBenefits(variable.GetSFSArrayValue()); break;
			}
		}
		RaiseValuesChanged();
	}

	public void UpdateUser(ServerCommand command)
	{
		// The answer is the "params" object of the event; anything else leaves the player
		// untouched and raises nothing.
		ISFSObject parameters = (command == null || command.SmartFoxEvent == null) ? null : command.SmartFoxEvent.Params["params"] as ISFSObject;
		if (parameters == null)
			return;
		if (parameters.ContainsKey("id"))
			TalsavikId = parameters.GetLong("id");
		if (parameters.ContainsKey("u"))
			PlayerId = parameters.GetInt("u");
		if (parameters.ContainsKey("n"))
			NickName = parameters.GetUtfString("n");
		if (parameters.ContainsKey("country"))
			Country = parameters.GetUtfString("country");
		// Every key is optional: absent ones keep their current value.
		Apply(parameters);
		if (parameters.ContainsKey("b"))
			UpdateBenefits(parameters.GetSFSArray("b"));
		RaiseValuesChanged();
	}

	private void ApplyIdentity(ISFSArray uc)
	{
		// Fewer than four entries leave nickname, level, country and id as they were.
		if (uc == null || uc.Size() < 4)
			return;
		NickName = uc.GetUtfString(0);
		Level = uc.GetInt(1);
		Country = uc.GetUtfString(2);
		TalsavikId = uc.GetLong(3);
	}

	private void Apply(ISFSObject obj)
	{
		if (obj == null)
			return;
		if (obj.ContainsKey("p"))
		{
			long[] p = obj.GetLongArray("p");
			// A shorter array sets only its leading values: [500, 3] sets points to 500 and level
			// to 3 and leaves the rest.
			if (p.Length > 0) SetCurrency(CurrencyType.Exp, p[0]);
			if (p.Length > 1) Level = (int)p[1];
			if (p.Length > 2) NextLevelPct = p[2];
			if (p.Length > 3) LevelPointsMax = p[3];
			if (p.Length > 4) SetCurrency(CurrencyType.Points, p[4]);
		}
		if (obj.ContainsKey("cl"))
			SetCurrency(CurrencyType.Coins, obj.GetLong("cl"));
		if (obj.ContainsKey("cr"))
			SetCurrency(CurrencyType.Credits, obj.GetLong("cr"));
		if (obj.ContainsKey("mc"))
			MaxCoins = obj.GetLong("mc");
		if (obj.ContainsKey("g"))
		{
			int[] g = obj.GetIntArray("g");
			// Games and achievements need both numbers; a one-element array changes nothing.
			if (g.Length > 1) { GamesPlayed = g[0]; GamesWon = g[1]; }
		}
		if (obj.ContainsKey("a"))
		{
			int[] a = obj.GetIntArray("a");
			if (a.Length > 1) { AchievementsWon = a[0]; AchievementsTotal = a[1]; }
		}
		if (obj.ContainsKey("lr"))
			LoyaltyRangeIndex = obj.GetInt("lr");
		if (obj.ContainsKey("sr"))
			StatusRangeIndex = obj.GetInt("sr");
		if (obj.ContainsKey("elt"))
			EconomicLogType = obj.GetUtfString("elt");
	}

	private void RaiseValuesChanged()
	{
		if (OnValuesChanged != null)
			OnValuesChanged(this);
	}
}
