/*
 * Wraps one prize entry. Scalar values are read on access, and the nested Item is rebuilt on each
 * UpdateObject.
 */
namespace TaldaRio.Tournaments
{
using TaldaRio.Extensions;

    using Sfs2X.Entities.Data;

    public class TournamentPrize : SFSObjectWrapper<TournamentPrize>
    {
        public TournamentPrize(object obj) : base(obj) { }

        public string De { get { return rawObj.GetUtfString("de"); } }
        /// <summary>
        /// Quantity defaults to 1 when the key is absent, while the other integers default to 0.
        /// </summary>
        public int Quantity { get { return rawObj.GetInt("quantity", 1); } }
        public int T { get { return rawObj.GetInt("t", 0); } }
        public int Id { get { return rawObj.GetInt("id", 0); } }
        public int Int { get { return rawObj.GetInt("int", 0); } }
        public string Tr { get { return rawObj.GetUtfString("tr"); } }
        public Item Item { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The nested "item" object is fetched with a null default and passed to CreateOrNull,
            // so Item can be null.
            Item = SFSObjectWrapper<Item>.CreateOrNull(rawObj.GetObject("item", null));
        }
    }
}
