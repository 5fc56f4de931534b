/*
 * Wraps a received hash describing a campaign action command and exposes its id, name and version
 * as strings; each getter reads the underlying hash when it is called.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign
{
    public class ActionCommandData : SFSObjectWrapper<ActionCommandData>
    {
        public ActionCommandData(object obj) : base(obj)
        {
        }

        public string Id
        {
            // The empty string is passed as the fallback, so Id, Name and Version come back empty
            // rather than null.
            get { return rawHash.Get("id", string.Empty); }
        }

        public string Name
        {
            get { return rawHash.Get("name", string.Empty); }
        }

        public string Version
        {
            get { return rawHash.Get("version", string.Empty); }
        }

        public override string ToString()
        {
            return string.Format("[id: {0}, name: {1}, version: {2}]", Id, Name, Version);
        }
    }
}
