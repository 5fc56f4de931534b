/*
 * Wraps one tournament round's server data, reading start, end, the active flag and the id from
 * the raw object on each access, with 0 or false when a key is missing.
 */
namespace TaldaRio.Tournaments
{
using TaldaRio.Extensions;

    using Sfs2X.Entities.Data;

    public class TournamentRound : SFSObjectWrapper<TournamentRound>
    {
        public TournamentRound(object obj) : base(obj) { }

        public long Start { get { return rawObj.GetLong("start", 0); } }
        public bool Active { get { return rawObj.GetBool("active", false); } }
        public long End { get { return rawObj.GetLong("end", 0); } }
        public int Id { get { return rawObj.GetInt("id", 0); } }
    }
}
