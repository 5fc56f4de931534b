/*
 * Turns campaign data into a tree of decision nodes and walks it as the player decides. The
 * constructor builds the tree from the root, sets the current node to the root, then builds a flat
 * list with one node per action, and filters that list down to HTML actions. DecisionWasMade runs
 * the current action's command when the player accepts, then advances the current node. The
 * flat-list nodes are separate objects from the nodes in the root tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using TaldaRio;
using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    public class Campaign
    {
        public CampaignData Data;
        public Hashtable ClientData;
        
        public int Id;
        public ActionDecision RootDecision;
        public ActionDecision CurrentDecision;
        public List<ActionDecision> ActionDecisions;
        public List<ActionDecision> HtmlActionDecisions;

        public Campaign(CampaignData campaignData, Hashtable clientData)
        {
            Data = campaignData;
            // Id and ClientData must be assigned before any node is built, because the
            // ActionDecision constructor reads both from this campaign.
            ClientData = clientData;
            
            Id = Data.Tree.IdCampaign;

            RootDecision = new ActionDecision(this, Data.GetTreeActionData(), Data.Tree);

            CurrentDecision = RootDecision;

            ActionDecisions = ScrapActionDecisions();
            // Must run after ActionDecisions is filled, because it filters that list.
            HtmlActionDecisions = ScrapHtmlActionDecisions();
        }

        public bool HasHtmlActionDecisions
        {
            get { return HtmlActionDecisions != null && HtmlActionDecisions.Count > 0; }
        }

        public override string ToString()
        {
            var actionDecisionsStringBuilder = new StringBuilder();
            foreach (var actionDecision in ActionDecisions)
                actionDecisionsStringBuilder.AppendFormat("[{0}],", actionDecision);

            var htmlActionDecisionStringBuilder = new StringBuilder();
            foreach (var actionDecision in HtmlActionDecisions)
                htmlActionDecisionStringBuilder.AppendFormat("[{0}],", actionDecision);

            return string.Format("[Data: {0}, Id: {1}, RootDecision: {2}, CurrentDecision: {3}, ActionDecisions: {4}, HtmlActionDecisions: {5}, HasHtmlActionDecisions: {6}]", Data, Id, RootDecision, CurrentDecision, actionDecisionsStringBuilder, htmlActionDecisionStringBuilder, HasHtmlActionDecisions);
        }

        public ActionDecision DecisionWasMade(ActionDecisionType decisionType, Hashtable data)
        {
            var currentAction = CurrentDecision.Action.Data;

            // The command runs only for ACCEPT or ALL, and only when the action has one. Other
            // decision types just move through the tree.
            if ((decisionType == ActionDecisionType.ACCEPT) || (decisionType == ActionDecisionType.ALL))
            {
                if (currentAction.ActionCommand != null)
                {
                    CampaignCommandProcessor.ProcessCommand(currentAction.ActionCommand.Name, currentAction.Content, data);
                }
            }

            var decisionsToMake = CurrentDecision.DecisionsToMake;
            // Moves to the child for the exact decision type, falls back to the ALL child, or
            // becomes null when neither exists. A null return marks the end of the tree, and the
            // method must not be called again, since it reads CurrentDecision.Action.
            CurrentDecision = (decisionsToMake.ContainsKey(decisionType)) ? decisionsToMake[decisionType] : ((decisionsToMake.ContainsKey(ActionDecisionType.ALL)) ? decisionsToMake[ActionDecisionType.ALL] : null);

            return CurrentDecision;
        }

        private List<ActionDecision> ScrapActionDecisions()
        {
            // Each action's node is built from the first matching tree node that
            // DelveActionDecisionDataFrom finds.
            return Data.Actions.Select(actionData => new ActionDecision(this, actionData, DelveActionDecisionDataFrom(actionData, Data.Tree))).ToList();
        }

        private List<ActionDecision> ScrapHtmlActionDecisions()
        {
            return ActionDecisions.Where(actionDecision => (actionDecision.Action.Type == ActionType.HTML)).ToList();
        }

        public ActionDecision FindActionDecisionById(int idActionDecision)
        {
            // First throws InvalidOperationException if no node has this Id. Only the flat list is
            // searched, not the root tree.
            return ActionDecisions.First(actionDecision => (actionDecision.Id == idActionDecision));
        }
        
        /// <summary>
        /// Searches the tree depth-first for a node whose IdAction matches, checking the given node
        /// first. For example, if the root has IdAction 1 and its ACCEPT child has IdAction 2, a
        /// search for action 2 returns that child. Children are tried in dictionary order, and the
        /// first hit is returned.
        /// </summary>
        private static ActionDecisionData DelveActionDecisionDataFrom(ActionData action, ActionDecisionData decision)
        {
            if (decision.IdAction == action.Id)
                return decision;

            ActionDecisionData actionDecision;
            foreach (var mapEntry in decision.ActionDecisions)
            {
                if (mapEntry.Value.IdAction == action.Id)
                {
                    actionDecision = mapEntry.Value;
                }
                else
                {
                    ActionDecisionData delve = DelveActionDecisionDataFrom(action, mapEntry.Value);
                    if (delve != null)
                    {
                        actionDecision = delve;
                    }
                    else
                    {
                        // No match was found in this branch, so the search moves on to the next
                        // sibling.
                        continue;
                    }
                }
                    
                return actionDecision;
            }
            Debug.Log(String.Format("No ActionDecisionData for id: {0} found in tree.", action.Id));
            // Reached only when no node in the subtree matches. Callers then receive null.
            return null;
        }
    }
}
