/*
 * Holds a campaign as a decision tree plus a flat list of actions. UpdateObject builds both from
 * rawHash, and both lookup methods search Actions by id, so they depend on UpdateObject having run
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class CampaignData : SFSObjectWrapper<CampaignData> {

    public ActionDecisionData Tree;
    public List<ActionData> Actions;

    public CampaignData(Object obj) : base(obj) { }

    public override void UpdateObject() {
      base.UpdateObject();

      // An empty Hashtable is passed as the default for a missing "tree" key.
      Tree = SFSObjectWrapper<ActionDecisionData>.CreateOrNull(rawHash.GetHash("tree", new Hashtable()));
      Actions = SFSObjectWrapper<ActionData>.CreateFromArray(rawHash.GetList("actions", new ArrayList()));
    }

    public ActionData GetTreeActionData() {
      // Matches each action's Id against the tree's IdAction; List.Find returns null when nothing
      // matches.
      return Actions.Find(d => d.Id == Tree.IdAction);
    }

    public ActionData GetActionDataById(int dataId) {
      return Actions.Find(d => d.Id == dataId);
    }

    public override string ToString() {
      var actions = new StringBuilder();
      foreach (var action in Actions) {
        // Every entry is followed by a comma, so two actions print as "[a],[b],".
        actions.Append(string.Format("[{0}],", action));
      }
      return string.Format("[tree: {0}, actions: {1}]", Tree, actions);
    }

  }
}
