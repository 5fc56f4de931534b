/*
 * Wraps the hash describing one graphic resource of a campaign action: id, name, path, trigger
 * time, duration and an animation flag. Every property reads the hash on access, with -1, an empty
 * string or false as the fallback.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign
{
    public class GraphicResourcesData : SFSObjectWrapper<GraphicResourcesData>
    {
        public GraphicResourcesData(object obj) : base(obj)
        {
        }

        public int Id
        {
            get { return rawHash.Get("id", -1); }
        }

        public string Name
        {
            get { return rawHash.Get("name", string.Empty); }
        }

        public string Path
        {
            get { return rawHash.Get("path", string.Empty); }
        }

        public int TriggerTime
        {
            get { return rawHash.Get("triggerTime", -1); }
        }

        public int Duration
        {
            get { return rawHash.Get("duration", -1); }
        }

        public bool Animation
        {
            get { return rawHash.Get("animation", false); }
        }

        public override string ToString()
        {
            // ActionData's ToString embeds this text for its graphicResources field.
            return string.Format("[id: {0}, name: {1}, path: {2}, triggerTime: {3}, duration: {4}, animation: {5}]", Id,
                Name, Path, TriggerTime, Duration, Animation);
        }
    }
}
