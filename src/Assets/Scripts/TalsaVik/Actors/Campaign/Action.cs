/*
 * Wraps one action's data together with the campaign it belongs to. The action type is read from
 * that data once, at construction.
 */
using System;
using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    public class Action
    {
        public Action(Campaign psCampaign, ActionData actionData)
        {
            this.Campaign = psCampaign;
            Data = actionData;
            Type = actionData.Type;
        }

        public Campaign Campaign { get; private set; }
        public ActionData Data { get; private set; }
        public ActionType Type { get; private set; }

        public override string ToString()
        {
            return string.Format("[Data: {0}, Type: {1}]", Data, Type);
        }
    }
}
