/*
 * Wraps one room entry from a SmartFoxServer object (rawObj) and exposes its keys as typed
 * properties and getters, each with a default for a missing key. UpdateObject caches the derived
 * values: the lowercased room name, its localized text, the linked Room from dynRoomToJoin and the
 * unlock type. The timing and super-bingo getters read the "bingo" variable of that linked Room,
 * so they return zero while RoomToJoin is null. PreferedSort supplies a comparer for ordering
 * lists of rooms.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class BingoRoom : SFSObjectWrapper<BingoRoom> {
    /// <summary>
    /// Comparer built by PreferedSort that ranks rooms by whether their name matches a given room
    /// and then by the server-sent order.
    /// </summary>
    private class BingoPreferedSort : IComparer<BingoRoom> {
        private string bestRoom;

        public BingoPreferedSort(string bestRoom) {
            this.bestRoom = bestRoom;
        }

        /// <summary>
        /// The match test compares against RoomName, which UpdateObject lowercases, so bestRoom has
        /// to be lowercase for any room to match; the result of the name test is combined with the
        /// GetOrder comparison.
        /// </summary>
        public int Compare(BingoRoom x, BingoRoom y) {
            return (~Comparison.Of<bool>(x.RoomName == bestRoom, y.RoomName == bestRoom)
                | Comparison.Of<int>(x.GetOrder(), y.GetOrder())
            ).Ord;
        }
    }

    public enum RoomType
    {
        Unknown,
        Bingo,
        Tombola
    }

    /// <summary>
    /// Values follow C# numbering after the explicit -1, so the server's "unlocktype" maps Vip=0,
    /// Coins=1, Friends=2, Prize=3, InviteFriends=4.
    /// </summary>
    public enum RoomUnlockType
    {
        Unkown = -1,
        Vip,
        Coins,
        Friends,
        Prize,
        InviteFriends
    }

    public BingoRoom(object obj)
        : base(obj) {
    }

    public string LocalRoomName { get; private set; }
    public string RoomName { get; private set; }
    public string NameDynRoom { get; private set; }
    public RoomUnlockType UnlockType { get; private set; }
    public bool IsJoinable { get { return rawObj.GetBool("canJoin", false); } }
    public bool IsActive { get { return rawObj.GetBool("active", false); } }
    /// <summary>
    /// Depends on LocalRoomName, which is only assigned in UpdateObject.
    /// </summary>
    public bool IsValid { get { return !LocalRoomName.Contains("KEY_NOT_FOUND"); } }
    public bool IsPlaying { get { return rawObj.GetBool("playing", false); } }
    /// <summary>
    /// A room counts as dynamic whenever it carries a creation time ("cdt"), the same key
    /// GetCreationTime reads.
    /// </summary>
    public bool IsDynamic { get { return rawObj.ContainsKey("cdt"); } }
    public bool IsFull { get { return rawObj.GetBool("isFull", false); } }
    public long BannedTime { get { return rawObj.GetLong("banned", 0L); } }
    public bool IsBanned { get { return BannedTime > 0; } }
    public int MaxFreeCards { get { return rawObj.GetInt("maxFreeCards", 0); } }
    public Room RoomToJoin { get; private set; }
    /// <summary>
    /// Builds a new BingoQueue on each access, so callers should keep the result rather than
    /// reading the property repeatedly.
    /// </summary>
    public BingoQueue Queue { get { if (rawObj.ContainsKey("queue")) { return new BingoQueue(rawObj.GetSFSObject("queue")); } else { return null; } } }

    /// <summary>
    /// Refreshes the cached properties from rawObj after base.UpdateObject; the steps run in order
    /// because later ones read earlier results.
    /// </summary>
    public override void UpdateObject() {
        base.UpdateObject();
        RoomName = rawObj.GetString("roomName", string.Empty).ToLower();
        // The lowercased name becomes part of the localization key, e.g. "Lobby" gives
        // "Bingo.Room.lobby".
        LocalRoomName = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(string.Format("Bingo.Room.{0}", RoomName));
        // When dynRoomToJoin is absent, RoomToJoin keeps whatever value it already had.
        if (rawObj.ContainsKey("dynRoomToJoin")) {
            RoomToJoin = SFSRoom.FromSFSArray(rawObj.GetSFSArray("dynRoomToJoin"));
        }
        // Must follow the RoomToJoin assignment, since GetRoomDynamicName reads it; it gives an
        // empty string when no Room is linked.
        NameDynRoom = GetRoomDynamicName();
        try {
            // A missing key gives -1, which maps to Unkown.
            UnlockType = (RoomUnlockType)rawObj.GetInt("unlocktype", -1);
        } catch {
            UnlockType = RoomUnlockType.Unkown;
        }
    }

    public static IComparer<BingoRoom> PreferedSort(string bestRoom) {
        return new BingoPreferedSort(bestRoom);
    }

    public string GetGraphic() {
        return rawObj.GetString("graphic", string.Empty);
    }

    public string GetSticker() {
        // Keeps only the text after the last '/', e.g. "rooms/stickers/gold.png" gives "gold.png";
        // with no '/' the whole value is returned.
        string sticker = rawObj.GetString("sticker", string.Empty);
        string[] streams = sticker.Split('/');
        if (streams.Length > 0) {
            return streams[streams.Length - 1];
        }
        return string.Empty;
    }
    public string GetSpecialRoomCover() {
        string sticker = rawObj.GetString("specialRoomCover", string.Empty);
        string[] streams = sticker.Split('/');
        if (streams.Length > 0) {
            return streams[streams.Length - 1];
        }
        return string.Empty;
    }
    public int GetNumUsers() {
        return rawObj.GetInt("numUsers", 0);
    }

    public int GetMaxUsers() {
        return rawObj.GetInt("maxUsers", 0);
    }

    public int GetLevel() {
        return rawObj.GetInt("level", 0);
    }

    public int GetUnlockGlobalUsersCredits() {
        return rawObj.GetInt("unlockGlobalUsersCredits", 0);
    }

    public int GetPriceCards() {
        return rawObj.GetInt("prizeCards", 0);
    }

    public int GetMaxCards() {
        return rawObj.GetInt("maxCards", 0);
    }

    public long GetJackpot() {
        return rawObj.GetLong("jackpotl", 0L);
    }

    public int GetUnlockCoins() {
        return rawObj.GetInt("unlockCoins", 0);
    }

    public int GetUnlockCredits() {
        return rawObj.GetInt("unlockCredits", 0);
    }

    public int GetUnlockCoinsBenefit() {
        return rawObj.GetInt("unlockCoinsBenefit", 0);
    }

    public int GetUnlockCreditsBenefit() {
        return rawObj.GetInt("unlockCreditsBenefit", 0);
    }
    public int GetUnlockAmount() {
        return rawObj.GetInt("unlockamount", 0);
    }
    public long GetCreationTime() {
        return rawObj.GetLong("cdt", 0L);
    }

    public int GetOrder() {
        return rawObj.GetInt("or", 0);
    }

    /// <summary>
    /// Writes the ref values only when the array has exactly two entries (achieved, available);
    /// otherwise they keep the caller's values and false is returned.
    /// </summary>
    public bool GetAchievements(ref long achieved, ref long available) {
        long[] achievements = rawObj.GetLongArray("achievements", null) ?? new long[0];
        if (achievements.Length == 2) {
            achieved = achievements[0];
            available = achievements[1];
            return true;
        }
        return false;
    }

    /// <summary>
    /// Auto-buy settings live in the "b" sub-object; games and cards are written only when it
    /// exists, each defaulting to 0.
    /// </summary>
    public bool GetAutoBuyConfig(ref int games, ref int cards) {
        ISFSObject autoBuyData = rawObj.GetObject("b", null);
        if (autoBuyData != null) {
            games = autoBuyData.GetInt("games", 0);
            cards = autoBuyData.GetInt("cards", 0);
            return true;
        }
        return false;
    }

    public RoomType GetRoomType() {
        return GetRoomType(rawObj.GetString("type", string.Empty));
    }

    /// <summary>
    /// Exact, case-sensitive match, so "Bingo" or "" give Unknown.
    /// </summary>
    public static RoomType GetRoomType(string type) {
        switch (type) {
            case "bingo":
                return RoomType.Bingo;
            case "tombola":
                return RoomType.Tombola;
            default:
                return RoomType.Unknown;
        }
    }

    public bool HasNominations() {
        return rawObj.GetBool("nominations", false);
    }

    public int GetNominationsCost() {
        return rawObj.GetInt("nominationsCost", 0);
    }

    public int GetNominationsDuration() {
        // Unlike the other getters, defaults to 60 rather than 0.
        return rawObj.GetInt("nominationsDuration", 60);
    }

    public long GetSuperBingoJackpot() {
        ISFSObject sfsObject = RoomToJoin == null ? null : RoomToJoin.GetVariable("bingo").GetSFSObjectValue();
        return sfsObject == null ? 0L : sfsObject.GetLong("superBingoJackpot", 0L);
    }

    public long GetSuperBingoBall() {
        ISFSObject sfsObject = RoomToJoin == null ? null : RoomToJoin.GetVariable("bingo").GetSFSObjectValue();
        return sfsObject == null ? 0L : sfsObject.GetLong("superBingoBall", 0L);
    }

    /// <summary>
    /// Adds the store duration to the room's init time and, while the "s" flag is set, the game
    /// duration too.
    /// </summary>
    public long GetRoomTimeLeftToStart() {
        //Room time init + room duration store + room duration game
        ISFSObject sfsObject = RoomToJoin == null ? null : RoomToJoin.GetVariable("bingo").GetSFSObjectValue();
        bool isPlaying = sfsObject != null && sfsObject.GetBool("s", false);
        long timeInit = GetRoomTimeInit();
        int durationStore = GetRoomDurationStore();
        int durationGame = GetRoomDurationGame();
        // Example: tI=1000, dS=30, dG=120 with s true gives 1150; with s false it gives 1030. Each
        // missing part counts as 0.
        long durationTotal = timeInit + durationStore + (isPlaying ? durationGame : 0);
        // The result includes timeInit itself, so it is a point in time shifted by the client's
        // TimeOffset, not a span.
        return durationTotal + PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.TimeOffset;
    }

    public ISFSObject GetBingoRoomVariable() {
        return RoomToJoin == null ? null : RoomToJoin.GetVariable("bingo").GetSFSObjectValue();
    }

    public long GetRoomTimeInit() {
        // Returns 0 both when no Room is linked and when the variable lacks "tI"; the duration
        // getters below follow the same rule.
        ISFSObject sfsObject = GetBingoRoomVariable();
        if (sfsObject == null || !sfsObject.ContainsKey("tI")) {
            return 0;
        }
        return sfsObject.GetLong("tI", 0L);
    }

    public int GetRoomDurationStore() {
        ISFSObject sfsObject = GetBingoRoomVariable();
        if (sfsObject == null || !sfsObject.ContainsKey("dS")) {
            return 0;
        }
        return sfsObject.GetInt("dS", 0);
    }

    public int GetRoomDurationGame() {
        ISFSObject sfsObject = GetBingoRoomVariable();
        if (sfsObject == null || !sfsObject.ContainsKey("dG")) {
            return 0;
        }
        return sfsObject.GetInt("dG", 0);
    }

    public string GetRoomDynamicName() {
        return RoomToJoin == null ? string.Empty : RoomToJoin.Name;
    }
};
