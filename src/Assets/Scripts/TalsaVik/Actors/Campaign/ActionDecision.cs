using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaldaRio;
using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    /// <summary>
    /// A node of a campaign decision tree. Each node wraps its action and maps every decision type
    /// to the child node reached by that choice. The constructor builds the whole subtree below a
    /// node recursively from its decision data.
    /// </summary>
    public class ActionDecision
    {
        public int Id;
        public Campaign Campaign;
        public int IdCampaign;
        public Action Action;
        public ActionDecisionData DecisionData;
        public string Url;
        public Dictionary<ActionDecisionType, ActionDecision> DecisionsToMake;
        public Dictionary<int, ActionDecision> NextDecisions;

        public ActionDecision(Campaign psCampaign, ActionData actionData, ActionDecisionData actionDecisionData)
        {
            Id = actionDecisionData.Id;

            // Build linked campaign
            this.Campaign = psCampaign;
            // Reads the campaign Id while building, so the campaign's Id must already be set
            // before any node is built.
            IdCampaign = this.Campaign.Id;

            // ACTION
            this.Action = new Action(this.Campaign, actionData);

            DecisionData = actionDecisionData;
            // A non-empty URL template is expanded through GetHtmlActionUrl using the campaign's
            // client data. An empty template leaves Url null.
            Url = !string.IsNullOrEmpty(DecisionData.Url) ? CampaignApiRequests.GetHtmlActionUrl(DecisionData.Url, psCampaign.ClientData) : null;

            DecisionsToMake = new Dictionary<ActionDecisionType, ActionDecision>();

            if (DecisionData != null)
            {
                foreach (var actionDecision in DecisionData.ActionDecisions)
                {
                    // Each child's action data is looked up by Id in the campaign data, and the
                    // child builds its own children in turn. Building a root therefore creates new
                    // node objects for its entire subtree.
                    DecisionsToMake[actionDecision.Key] = new ActionDecision(this.Campaign, this.Campaign.Data.GetActionDataById(actionDecision.Value.IdAction), actionDecision.Value);
                }
            }
        }

        public ActionType Type
        {
            get
            {
                return Action.Type;
            }
        }
        
        public static string AsStringJsonObject(ActionDecision decision)
        {
            var json = new StringBuilder();
            json.Append('{');
            // For example, Id 5 with Url "x" produces {"id": 5, "url": "x"}. A null Url is
            // formatted as an empty string between the quotes.
            json.AppendFormat("\"id\": {0}, \"url\": \"{1}\"", decision.Id, decision.Url);
            json.Append('}');

            return json.ToString();
        }

        public static string AsStringJsonArray(List<ActionDecision> decisions)
        {
            var json = new StringBuilder();
            json.Append('[');
            for (var actionDecisionIndex = 0; actionDecisionIndex < decisions.Count; ++actionDecisionIndex)
            {
                var actionDecision = decisions[actionDecisionIndex];
                json.AppendFormat("{0}", AsStringJsonObject(actionDecision));
                // A comma goes between items but not after the last one. An empty list produces
                // "[]".
                if (actionDecisionIndex != decisions.Count - 1)
                    json.Append(',');
            }
            json.Append(']');

            return json.ToString();
        }

        public override string ToString()
        {
            var decisionsStringBuilder = new StringBuilder();
            foreach (var decision in DecisionsToMake)
                decisionsStringBuilder.AppendFormat("[{0}: {1}],", decision.Key, decision.Value);

            return string.Format("[Id: {0}, IdCampaign: {1}, Action: {2}, DecisionData: {3}, Url: {4}, DecisionsToMake: {5}]", Id, IdCampaign, Action, DecisionData, Url, decisionsStringBuilder);
        }
    }
}
