/*
 * Builds the request paths and URLs for the campaign server. Each call formats a path from the
 * configured game name and the platform label, then hands it to a shared REST client with the
 * caller's success and error callbacks. GetCampaign fetches a campaign for a decision point.
 * PostShow and PostDecision report what happened to one decision node, identified by its Id.
 * GetHtmlActionUrl produces a full link for HTML actions instead of sending a request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using TaldaRio.Extensions;
using TaldaRio;
using TaldaRio.Model.Campaign;
using TalsaVik.Actors.Campaign;

namespace TaldaRio
{
	public static class CampaignApiRequests
	{
        /// <summary>
        /// Looks up the persistent singleton on every access, so each request uses whatever
        /// instance is current.
        /// </summary>
        private static RESTClient client 
        {
            get { return PersistentSingleton<RESTClient, ReuseGameObject>.Instance; }
        }

		public static void GetCampaign(CampaignManager.DecisionPoint decisionPoint, Hashtable clientData, Action<string> onSuccess, Action<string> onError)
        {
            var extraEndpointInfo = string.Format("/campaign/{0}/{1}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());

            var parameters = new Dictionary<string, string>
            {
                {"decisionPoint", decisionPoint.ToString()}
            };

            // Client data is serialised with ToJSONString and sent only when the table holds at
            // least one entry. A null or empty table adds no parameter.
            if (clientData != null && clientData.Count > 0)
                parameters.Add("clientData", clientData.ToJSONString());

            client.Get(extraEndpointInfo, parameters, onSuccess, onError);
        }

        public static void PostShow(ActionDecision decision, Action<string> onSuccess = null, Action<string> onError = null)
        {
            var extraEndpointInfo = string.Format("/campaign/{0}/{1}/show/{2}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), decision.Id);

            // Sends a bare post with no parameters, because the decision Id in the path is all the
            // server gets. Both callbacks default to null.
            client.Post(extraEndpointInfo, onSuccess, onError);
        }

        public static void PostDecision(ActionDecision decision, ActionDecisionType decisionMade, Action<string> onSuccess = null, Action<string> onError = null)
        {
            var extraEndpointInfo = string.Format("/campaign/{0}/{1}/action/{2}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), decision.Id);

            var parameters = new Dictionary<string, string>
            {
                {"decision", string.Format("{0}", (int) decisionMade)}
            };

            client.Post(extraEndpointInfo, null, parameters, onSuccess, onError);
		}

        public static string GetHtmlActionUrl(string htmlActionDestination, Hashtable clientData)
        {
            // The token from the REST client is always included. Client data is added under the
            // same non-empty rule as in GetCampaign.
            var parameters = new Dictionary<string, string> { {"talsavikToken", client.GetPSToken()}};
            if (clientData != null && clientData.Count > 0)
                parameters.Add("clientData", clientData.ToJSONString());

            var replacementDictionary = new Dictionary<string, string>
            {
                {"{gameName}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName},
                {"{environment}", ProjectSettings.GetPlatformLabel()}
            };

            // Each placeholder in the destination is replaced in turn. For example,
            // "/{gameName}/{environment}/offer" becomes "/Foo/prod/offer" for game "Foo" on
            // platform "prod". Placeholders that don't appear leave the string unchanged.
            var destination = replacementDictionary.Aggregate(htmlActionDestination,
                (current, item) => current.Replace(item.Key, item.Value));

            // The game host is prepended before BuildURL receives the parameters, so the
            // destination must be a path relative to that host.
            return string.Format("{0}{1}", ProjectSettings.GetGameHost(), destination).BuildURL(parameters);
        }
    }
}
