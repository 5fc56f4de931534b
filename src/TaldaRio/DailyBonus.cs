namespace TaldaRio
{
    using Sfs2X.Entities.Data;
    using System.Collections.Generic;
    using TaldaRio.Extensions;

    /// <summary>
    /// Daily reward
    /// </summary>
    public class DailyBonus : SFSObjectWrapper<DailyBonus>
    {
        /// <summary>
        /// Scalar properties read rawObj on every access; DayInfo, ExtraItem and WheelData change
        /// only when UpdateObject runs.
        /// </summary>
        public DailyBonus(object obj) : base(obj)
        {
        }

        /// <summary>
        /// List of days
        /// </summary>
        public List<DailyBonusDayInfo> DayInfo { get; private set; }

        /// <summary>
        /// Prev sum reward
        /// </summary>
        public long LastCollectedCoins { get { return rawObj.GetLong("lcc"); } }

        /// <summary>
        /// Current sum reward
        /// </summary>
        public long NextCollectedCoins { get { return rawObj.GetLong("ncc"); } }

        /// <summary>
        /// Time to get a reword
        /// </summary>
        public int TimeMinutesCollectedCoin { get { return rawObj.GetInt("tcc"); } }

        /// <summary>
        /// Should be dairy item retrieved?
        /// </summary>
        public bool GrantBonus { get { return rawObj.GetBool("grantBonus"); } }

        /// <summary>
        /// extra 
        /// </summary>
        public Item ExtraItem { get; private set; }

        /// <summary>
        /// Wheel rcompense
        /// </summary>
        public int WheelPrize { get { return rawObj.GetInt("wheelPrize"); } }

        /// <summary>
        /// Data
        /// </summary>
        public int[] WheelData { get; private set; }

        /// <summary>
        /// Update data
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();
            // Missing keys yield an empty list or array rather than null; ExtraItem is null when
            // "extraItem" is absent.
            DayInfo = SFSObjectWrapper<DailyBonusDayInfo>.CreateFromArray(rawObj.GetArray("db", new SFSArray()));
            ExtraItem = SFSObjectWrapper<Item>.CreateOrNull(rawObj.GetObject("extraItem", null));
            WheelData = rawObj.GetIntArray("wheelData", new int[] { });
        }
    }

    /// <summary>
    /// Data dayly rewards
    /// </summary>
    public class DailyBonusDayInfo : SFSObjectWrapper<DailyBonusDayInfo>
    {
        public DailyBonusDayInfo(object obj) : base(obj)
        {
        }

        /// <summary>
        /// List bennefits
        /// </summary>
        public List<Benefit> Benefits { get; private set; }

        /// <summary>
        /// Amount of connected invited friends
        /// </summary>
        public int ConnectedFriends { get { return rawObj.GetInt("f", -1); } }

        /// <summary>
        /// Coins for friend
        /// </summary>
        public int CoinsPerfFriend { get { return rawObj.GetInt("cf", 0); } }

        /// <summary>
        /// Update data
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();
            Benefits = SFSObjectWrapper<Benefit>.CreateFromArray(rawObj.GetArray("b", new SFSArray()));
        }
    }

}
