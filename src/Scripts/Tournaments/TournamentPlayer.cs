/*
 * Wraps one tournament participant's server data and adds a DataProvider that passes a player list
 * to the UI. Every property reads its key on access with a 0, false or empty-string default.
 */
namespace TaldaRio.Tournaments
{
using System.Collections.Generic;

    using TaldaRio.Extensions;

    using Sfs2X.Entities.Data;

    /// <summary>
    /// Container to group a player list
    /// </summary>
    public class TournamentPlayerGroup : TaldaRio.UI.UITypes.DataProvider
    {
        public List<TournamentPlayer> WinnerList;

        public TournamentPlayerGroup(List<TournamentPlayer> winnerList)
        {
            // This stores the caller's list reference, not a copy, so later changes to that list
            // show through.
            this.WinnerList = winnerList;
        }
    }

    public class TournamentPlayer : SFSObjectWrapper<TournamentPlayer>
    {
        public TournamentPlayer(object obj) : base(obj) { }

        public long Id { get { return rawObj.GetLong("id", 0); } }
        public long IdUser { get { return rawObj.GetLong("idUser", 0); } }
        public int WonGames { get { return rawObj.GetInt("wonGames", 0); } }
        public int LossGames { get { return rawObj.GetInt("lossGames", 0); } }
        /// <summary>
        /// Nickname reads with GetString and defaults to an empty string.
        /// </summary>
        public string Nickname { get { return rawObj.GetString("nickname", string.Empty); } }
        public int Level { get { return rawObj.GetInt("level", 0); } }
        public bool Winner { get { return rawObj.GetBool("winner", false); } }
    }
}
