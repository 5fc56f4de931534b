/*
 * Wraps one tournament match and adds a container that groups two matches for UI lists.
 * TournamentGame reads its ids and start/finish values from the server object on each access,
 * defaulting to 0. UpdateObject rebuilds Players from the "players" array and uses an empty array
 * when that key is absent.
 */
namespace TaldaRio.Tournaments
{
using System.Collections.Generic;

    using TaldaRio.Extensions;

    using Sfs2X.Entities.Data;

    /// <summary>
    /// Container to group two games
    /// </summary>
    public class TournamentGamePair : TaldaRio.UI.UITypes.DataProvider
    {
        public TournamentGame Game1;
        public TournamentGame Game2;

        /// <summary>
        /// Both references are stored as given, with no null check.
        /// </summary>
        public TournamentGamePair(TournamentGame game1, TournamentGame game2)
        {
            this.Game1 = game1;
            this.Game2 = game2;
        }
    }

    public class TournamentGame : SFSObjectWrapper<TournamentGame>
    {
        public TournamentGame(object obj) : base(obj) { }

        public long Id { get { return rawObj.GetLong("id", 0); } }
        public long Start { get { return rawObj.GetLong("start", 0); } }
        public long Finish { get { return rawObj.GetLong("finish", 0); } }
        public long IdGame { get { return rawObj.GetLong("idGame", 0); } }

        public List<TournamentPlayer> Players { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The players list is rebuilt on every update, so earlier references to Players keep
            // the old list.
            var playersArr = rawObj.GetArray("players", new SFSArray());
            Players = TournamentPlayer.CreateFromArray(playersArr);
        }
    }
}
