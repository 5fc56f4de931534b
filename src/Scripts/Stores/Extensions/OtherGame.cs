/*
 * Read-only view over a raw hash that describes another game, exposing its names, its Android and
 * iTunes entries and its numeric id.
 */
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class OtherGame : SFSObjectWrapper<OtherGame>
    {
        public OtherGame(object obj)
            : base(obj)
        {

        }

        public string GameName
        {
            get
            {
                // Each string property reads its key with string.Empty passed to Get as the
                // fallback.
                return rawHash.Get("gameName", string.Empty);
            }
        }
        public string ParentGameName
        {
            get
            {
                return rawHash.Get("parentGameName", string.Empty);
            }
        }
        public string Android
        {
            get
            {
                return rawHash.Get("android", string.Empty);
            }
        }
        public string ITunes
        {
            get
            {
                return rawHash.Get("itunes", string.Empty);
            }
        }
        public short IdVideoGame
        {
            get
            {
                // The value is read with an int fallback of 0 and then narrowed to short by the
                // cast.
                return (short)rawHash.Get("idVideoGame", 0);
            }
        }
    }
}
