/*
 * Gives a read-only view of a server data object that describes a tournament. Scalar properties
 * read their key on every access and fall back to 0 or false when it is missing. Prizes and Rounds
 * are rebuilt in UpdateObject from the "prize" and "rounds" arrays.
 */
namespace TaldaRio.Tournaments
{
using System.Collections.Generic;
using TaldaRio.Extensions;

    using Sfs2X.Entities.Data;

    public class Tournament : SFSObjectWrapper<Tournament>
    {
        public Tournament(object obj) : base(obj) { }

        public int Id { get { return rawObj.GetInt("id", 0); } }
        public string Title { get { return rawObj.GetUtfString("title"); } }
        public int MaxPlayer { get { return rawObj.GetInt("maxPlayers", 0); } }
        /// <summary>
        /// The coin amount is read as a long from the key "coinsl".
        /// </summary>
        public long Coins { get { return rawObj.GetLong("coinsl", 0); } }
        public int CountPlayers { get { return rawObj.GetInt("countPlayers", 0); } }
        public bool Active { get { return rawObj.GetBool("active", false); } }
        public string Description { get { return rawObj.GetUtfString("description"); } }

        public List<Benefit> Prizes { get; private set; }

        public string Url { get { return rawObj.GetUtfString("url"); } }

        public List<TournamentRound> Rounds { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // A missing array is replaced by an empty SFSArray, so CreateFromArray always receives
            // an array rather than null.
            var prizeArray = rawObj.GetArray("prize", new SFSArray());
            Prizes = SFSObjectWrapper<Benefit>.CreateFromArray(prizeArray);

            var rounds = rawObj.GetArray("rounds", new SFSArray());
            Rounds = TournamentRound.CreateFromArray(rounds);
        }
    }
}
