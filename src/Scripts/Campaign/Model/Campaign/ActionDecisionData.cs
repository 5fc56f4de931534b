/*
 * Wraps one decision node of a campaign action: numeric ids and a url read straight from the hash,
 * plus child decisions keyed by ActionDecisionType. UpdateObject builds the child map by probing
 * the hash for each enum name. Each child is itself an ActionDecisionData, so a decision can nest
 * further decisions. HasDecisions and ToString read the map that UpdateObject builds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign
{
    public class ActionDecisionData : SFSObjectWrapper<ActionDecisionData>
    {
        public ActionDecisionData(object obj) : base(obj)
        {
        }

        public int Id
        {
            // -1 is the fallback for the integer ids.
            get { return rawHash.Get("id", -1); }
        }

        public int IdCampaign
        {
            get { return rawHash.Get("idCampaign", -1); }
        }

        public int IdAction
        {
            get { return rawHash.Get("idAction", -1); }
        }

        public string Url
        {
            get { return rawHash.Get("url", string.Empty); }
        }

        /// <summary>
        /// Built by UpdateObject; until it has run, this field is null and HasDecisions and
        /// ToString cannot use it.
        /// </summary>
        public Dictionary<ActionDecisionType, ActionDecisionData> ActionDecisions;

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The map is recreated on each update, so decisions from an earlier hash do not
            // linger.
            ActionDecisions = new Dictionary<ActionDecisionType, ActionDecisionData>();
            IEnumerable<ActionDecisionType> actionDecisionKeys = System.Enum.GetValues(typeof(ActionDecisionType)).Cast<ActionDecisionType>();
            foreach (var adKey in actionDecisionKeys)
            {
                // The enum member's name is the hash key, so renaming a member of
                // ActionDecisionType changes which key is looked up. Absent keys are skipped,
                // which leaves the map empty when the hash holds no decision keys.
                if (rawHash.Contains(adKey.ToString()))
                {
                    ActionDecisions.Add(adKey, SFSObjectWrapper<ActionDecisionData>.CreateOrNull(rawHash.GetHash(adKey.ToString(), new Hashtable())));
                }
            }
        }

        public bool HasDecisions()
        {
            // True once at least one enum-named key was found in the hash during UpdateObject.
            return ActionDecisions.Count > 0;
        }

        public override string ToString()
        {
            var adStr = new StringBuilder();
            foreach (var actionDecision in ActionDecisions)
            {
                // Each child renders through its own ToString, which recurses into any nested
                // decisions.
                adStr.AppendFormat("[{0}: {1}],", actionDecision.Key, actionDecision.Value);
            }
            return
                string.Format(
                    "[id: {0}, idCampaign: {1}, idAction: {2}, url: {3}, actionDecisions: {4}]",
                    Id, IdCampaign, IdAction, Url, adStr);
        }
    }
}
