/*
 * Wraps the hash for one campaign action. Scalar settings such as name, timing, visibility and
 * multipliers are read from the hash on each access. UpdateObject derives Type, ActionCommand,
 * GraphicResources and Translations from the hash once. The nested wrappers are built through
 * CreateOrNull from sub-hashes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign
{
    public class ActionData : SFSObjectWrapper<ActionData>
    {
        public ActionData(object obj) : base(obj)
        {
        }

        public int Id
        {
            get { return rawHash.Get("id", -1); }
        }

        /// <summary>
        /// Set only in UpdateObject.
        /// </summary>
        public ActionType Type { get; private set; }

        public string Name
        {
            get { return rawHash.Get("name", string.Empty); }
        }

        public long RepeatShow
        {
            get { return rawHash.Get("repeatShow", -1); }
        }

        public string TimeShow
        {
            get { return rawHash.Get("timeShow", string.Empty); }
        }

        public bool Visible
        {
            get { return rawHash.Get("visible", false); }
        }

        public long VisibleTime
        {
            get { return rawHash.Get("visibleTime", -1L); }
        }

        public ActionCommandData ActionCommand { get; private set; }

        public Hashtable Content
        {
            // Each read looks the sub-hash up again; an empty Hashtable is passed as the fallback
            // when "content" is missing.
            get { return rawHash.GetHash("content", new Hashtable()); }
        }

        public Hashtable Multipliers
        {
            get { return rawHash.GetHash("multipliers", new Hashtable()); }
        }

        public int MultiplierDuration
        {
            get { return rawHash.Get("multiplierDuration", -1); }
        }

        public GraphicResourcesData GraphicResources;
        /// <summary>
        /// Keys are the hash's translation keys; values wrap each entry's value as
        /// ActionTranslationData.
        /// </summary>
        public Dictionary<string, ActionTranslationData> Translations;

        public override void UpdateObject()
        {
            base.UpdateObject();
            int val = rawHash.Get("type", -1);
            // Integers that ActionType does not define map to UNDEFINED. For example, 99 or the -1
            // fallback gives UNDEFINED, while a defined value is cast straight through.
            Type = !System.Enum.IsDefined(typeof (ActionType), val) ? ActionType.UNDEFINED : (ActionType) val;
            // An empty Hashtable is passed when "actionCommand" is missing, and CreateOrNull
            // decides what that yields. The same applies to graphicResources below.
            ActionCommand = SFSObjectWrapper<ActionCommandData>.CreateOrNull(rawHash.GetHash("actionCommand", new Hashtable()));
            GraphicResources = SFSObjectWrapper<GraphicResourcesData>.CreateOrNull(rawHash.GetHash("graphicResources", new Hashtable()));
            // The map is rebuilt on each update, so translations from an earlier hash are dropped.
            Translations = new Dictionary<string, ActionTranslationData>();
            Hashtable hashTranslations = rawHash.GetHash("translations", new Hashtable());
            foreach (DictionaryEntry translation in hashTranslations)
            {
                // The cast requires every translation key to be a string. Keys cannot repeat,
                // because they come from a Hashtable.
                Translations.Add((string) translation.Key, SFSObjectWrapper<ActionTranslationData>.CreateOrNull(translation.Value));
            }
        }

        public override string ToString()
        {
            var translStr = new StringBuilder();
            foreach (var translation in Translations)
            {
                translStr.AppendFormat("[{0}: {1}],", translation.Key, translation.Value);
            }
            return
                string.Format(
                    "[id: {0}, type: {1}, name: {2}, repeatShow: {3}, timeShow: {4}, visible: {5}, visibleTime: {6}, actionCommand: {7}, content: {8}, multipliers: {9}, multiplierDuration: {10}, graphicResources: {11}, translations: {12}]",
                    Id, Type, Name, RepeatShow, TimeShow, Visible, VisibleTime, ActionCommand, Content,
                    Multipliers,
                    MultiplierDuration,
                    GraphicResources, translStr);
        }
    }
}
