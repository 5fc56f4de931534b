/*
 * Exposes a range's title, description, level bounds and reward multipliers from its server data,
 * with a fallback for each key that is absent.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    public class RangeInfo : SFSObjectWrapper<RangeInfo>
    {
        #region Constructor methods

        public RangeInfo(object obj) : base(obj) {}

        #endregion

        #region Public Properties

        public string Title { get { return rawObj.GetString("title", string.Empty); } }
        public string Description { get { return rawObj.GetString("description", string.Empty); } }

        /// <summary>
        /// Multipliers default to 1, so a range that defines none leaves the scaled amounts
        /// unchanged.
        /// </summary>
        public double CurrencyPackMult { get { return rawObj.GetDouble("multiplier.currencyPack", 1d); } }
        public double DailyBonusMult   { get { return rawObj.GetDouble("multiplier.dailyBonus", 1d); } }
        public double FastPromoMult    { get { return rawObj.GetDouble("multiplier.fastPromo", 1d); } }
        public double FreeCoinsMult    { get { return rawObj.GetDouble("multiplier.freeCoins", 1d); } }
        /// <summary>
        /// The key depends on the current game client's IdVideoGame; an id of 7 reads
        /// "7.multiplier.special".
        /// </summary>
        public double SpecialGameMult  { get { return rawObj.GetDouble(string.Format("{0}.multiplier.special", PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame), 1d); } }

        public int MinLvl { get { return rawObj.GetInt("min", 0); } }
        public int MaxLvl { get { return rawObj.GetInt("max", 0); } }
        #endregion
        #region SFSObjectWrapper
        public override void UpdateObject()
        {
            base.UpdateObject();
        }
        #endregion
    }
}
