/*
 * Exposes the display texts of a campaign action (short description, description, accept and
 * reject button labels) as read-only properties over the wrapped hash. Each getter passes
 * string.Empty as the fallback value to the hash lookup.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign
{
    public class ActionTranslationData : SFSObjectWrapper<ActionTranslationData>
    {
        public ActionTranslationData(object obj) : base(obj)
        {
        }

        public string ShortDescription
        {
            get { return rawHash.Get("shortDescription", string.Empty); }
        }

        public string Description
        {
            get { return rawHash.Get("description", string.Empty); }
        }

        public string ButtonAccept
        {
            get { return rawHash.Get("buttonAccept", string.Empty); }
        }

        public string ButtonReject
        {
            get { return rawHash.Get("buttonReject", string.Empty); }
        }

        /// <summary>
        /// Formats all four texts into one bracketed line for logging.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[shortDescription: {0}, description: {1}, buttonAccept: {2}, buttonReject: {3}]",
                ShortDescription, Description, ButtonAccept, ButtonReject);
        }
    }
}
