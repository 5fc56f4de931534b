/*
 * Shows campaign action decisions inside a transparent webview carousel and relays the page's
 * replies to campaign logic. Init configures the webview, loads the carousel page and hides it;
 * the page then posts a "loadFinished" message, which pushes all decisions into the carousel. Each
 * script runs through RunJavascript, wrapped in mobileEval with a unique zone id whose callback
 * waits in JavascriptEvalCallbacks until the page answers with an "eval" message.
 * ShowActionDecision makes the popup visible and waits for the carousel generation to succeed
 * before asking the page to show one decision. "action" messages carry player decisions, forwarded
 * to CampaignManager, or pack price requests, answered with the store price label.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TalsaVik.Actors;
using TalsaVik.Actors.Campaign;


using TaldaRio;
using TaldaRio.Model.Campaign;
using TaldaRio.Extensions;
using TaldaRio.WebViewSDK;

using XUPorterJSON;

namespace TaldaRio {
/// <summary>
/// Popup campaign webview.
/// </summary>
public class PopupCampaignWebview : PopupWebview {
    #region Constants
    private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.Campaigns;

    private const string CarouselDefaultUrl = "html5/campaigns/mobile.html";
    /// <summary>
    /// Global config key for the carousel page path; CarouselDefaultUrl is used when it is not set.
    /// </summary>
    private const string CarouselUrlProperty = "game.conf.campaigns_v2_url";
    #endregion

    #region Members
    /// <summary>
    /// Pending completion callbacks keyed by the zone id built in RunJavascript; ProcessEvalMessage
    /// invokes and removes each one when the page reports that script's result.
    /// </summary>
    private readonly Dictionary<string, Action<bool>> JavascriptEvalCallbacks =
        new Dictionary<string, Action<bool>>();

    private List<ActionDecision> actionDecisions;

    /// <summary>
    /// Last decision passed to ShowActionDecision; only its Id is read, when building the show
    /// script.
    /// </summary>
    private ActionDecision visibleActionDecision;

    // If javascript carousel was initialized
    private bool jsCarouselIsInitialized = false;
    #endregion

    #region Unity Overridings
    protected override void OnAwake() {
        // The popup adds no dim background and stays above other popups.
        this.applyDim = false;
        this.AlwaysOnTop = true;
    }

    public override bool ShouldAddToPopupCount() { return true; }
    #endregion Unity Overridings

    #region Public Methods
    public void Init(List<ActionDecision> actionDecisions) {
        this.actionDecisions = actionDecisions;
        this.ConfigureWidgetWebview();
        // The page is loaded hidden; only ShowActionDecision switches visibility on.
        this.widgetWebview.LoadUrl(this.BuildURL());
        this.ChangeVisibility(false);
    }

    private string BuildURL() {
        var carouselUrl = GameController.
            GetGlobalString(CarouselUrlProperty, CarouselDefaultUrl);

        var timestamp = TimeUtils.CurrentTimeMillis();
        // The millisecond timestamp makes every load request a distinct URL, so the default path
        // at timestamp 12345 becomes "<cdn>/html5/campaigns/mobile.html?_=z12345".
        return "{0}/{1}?_=z{2}".Fmt(UriUtils.GetCDNUrl(), 
            carouselUrl, timestamp);
    }

    private void ConfigureWidgetWebview() {
        this.widgetWebview =
            this.GetChildWidget<WidgetWebview>("WidgetWebview");

        this.widgetWebview.Init(true);
        this.widgetWebview.Transparent = true;
        this.widgetWebview.BackButtonEnable = false;
        this.widgetWebview.ImmersiveMode = true;
        this.widgetWebview.ShowSpinnerWhenLoading = true;

        this.widgetWebview.UseWideViewport = true;
        this.widgetWebview.BouncesEnable = false;

        // Page messages drive the whole flow, from load completion through eval results to player
        // actions.
        this.widgetWebview.OnMessageReceived += this.HandleMessageReceived;
        this.widgetWebview.OnEvalJavaScriptComplete +=
            this.OnEvalJavaScriptComplete;
    }

    public void ShowActionDecision(
        ActionDecision actionDecision, Action<bool> onCompleted) {
        // The popup becomes visible at once, while the show script may still be waiting for the
        // carousel to be generated.
        this.StartCoroutine(
            this.JsShowActionDecision(actionDecision, onCompleted));
        this.ChangeVisibility(true);        
    }
    #endregion

    #region WebView Communication Methods
    private void GenerateCarouselCampaigns(List<ActionDecision> actionDecisions) {
        var jS = new StringBuilder();
        jS.AppendFormat(" var campaigns = {0};",
            ActionDecision.AsStringJsonArray(actionDecisions));
        jS.Append(" carousel.clean();");
        jS.Append(" carousel.generate(campaigns);");

        // The completion status sets jsCarouselIsInitialized, so only a generation the page
        // reports as OK lets pending show requests continue; while it stays false no decision is
        // shown.
        this.RunJavascript(jS.ToString(), "GenerateCarouselCampaigns",
            result => jsCarouselIsInitialized = result);
    }

    private IEnumerator JsShowActionDecision(
        ActionDecision actionDecision, Action<bool> onCompleted) {
        this.visibleActionDecision = actionDecision;

        var jS = new StringBuilder();
        jS.AppendFormat(" carousel.show({0});", 
            this.visibleActionDecision.Id);
        
        // Rechecked at the end of each frame.
        while (!jsCarouselIsInitialized)
            yield return new WaitForEndOfFrame();

        this.RunJavascript(jS.ToString(), "ShowActionDecision", onCompleted);
    }

    private void OnCarouselLoadComplete() {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, "Carousel load complete."));

        GenerateCarouselCampaigns(this.actionDecisions);
    }

    private void OnEvalJavaScriptComplete(IWebView webview, string result) {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY,
            "EvalJavaScript complete, result: {0}", result));
    }

    private void HandleMessageReceived(
        string message, Dictionary<string, string> parameters) {

        // Ignore it because it is called only at page creation.
        // Only one per application execution...
        if (message == "carouselLoaded") { return; }

        // Any exception from parsing or dispatch, such as a non-numeric idActionDecision or a
        // missing "type" key, is logged by the catch, and the finally block still asks the page
        // for its next message.
        try {
            var sb = new StringBuilder();
            foreach (var parameter in parameters) {
                sb.AppendFormat("[{0}: {1}]",
                    parameter.Key, parameter.Value);
            }

            PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY,
                "Handling message from webview: {0}, params: {1}", message, sb));

            // A message without idActionDecision uses -1.
            var actionDecisionId = !parameters.ContainsKey("idActionDecision")
                        ? -1
                        : int.Parse(parameters["idActionDecision"]);
            switch (parameters["type"]) {
            case "loadFinished":
                this.OnCarouselLoadComplete();
                break;
            case "action":
                this.ProcessActionMessage(
                    actionDecisionId, parameters["response"].FromJSONString());
                break;
            case "eval":
                this.ProcessEvalMessage(parameters["status"] == "OK",
                    parameters["message"], parameters["zoneId"]);
                break;
            default:
                break;
            }
        }
        catch (Exception ex) {
            PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY,
                "ExceptionOcurred while processing message from webview: {0}", ex));
        }
        finally {
            // Explanation: Since I send the message over a date appended because of a native bug
            // I can only allow javascript to say we are ready to handle messages again
            // in this order...
            widgetWebview.EvaluatingJavascript("askForNextMessage();");
        }
    }

    private void ProcessActionMessage(int idActionDecision,
        Hashtable responseHash) {

        var type = responseHash.GetInt("type", -1);
        var data = responseHash.GetHash("data", new Hashtable());

        // Type codes not defined in FrameMessageType map to UNDEFINED and fall through to the
        // empty default case.
        switch (Enum.IsDefined(typeof(FrameMessageType), type) ?
            (FrameMessageType)type : FrameMessageType.UNDEFINED) {
            case FrameMessageType.DECISION: {
                    this.ProcessActionMessageDecision(idActionDecision, data);
                }
                break;
            case FrameMessageType.PACK_UPDATE_REQUEST: {
                    this.ProcessActionMessagePackUpdateRequest(idActionDecision, data);
                }
                break;
            default:  {
                } break;
        }
    }

    private void ProcessActionMessageDecision(
        int idActionDecision, Hashtable decisionData) {

        var decision = decisionData.GetInt("decision", -1);
        // Undefined or missing decision codes are still forwarded as UNDEFINED, together with the
        // raw decision data.
        var decisionType = Enum.IsDefined(typeof(ActionDecisionType), decision)
            ? (ActionDecisionType)decision
            : ActionDecisionType.UNDEFINED;

        CampaignManager.Instance.DecisionWasMade(
            idActionDecision, decisionType, decisionData);
    }

    private void ProcessActionMessagePackUpdateRequest(
        int idActionDecision, Hashtable data) {

        // Missing "pack_data" or "pack" entries fall back to empty tables, leaving paymentUid
        // empty.
        var packData = data.GetHash("pack_data", new Hashtable());
        var pack = packData.GetHash("pack", new Hashtable());

        var paymentUid = pack.GetString("paymentUid", string.Empty);
        var packProduct = new PlatformPayments.GenericProduct(paymentUid);
        var priceLabel =
            PlatformPayments.Instance.GetProductPriceLabel(packProduct);

        // The store price label is written into the pack as "formatPrice" before the data is
        // serialized back to the page.
        pack["formatPrice"] = priceLabel;

        var jS = new StringBuilder();
        jS.AppendFormat(" var data = {0}; carousel.message({1}, {2}, data);",
            data.toJson(), idActionDecision, 1);

        // An empty callback is still registered so that the page's eval reply finds and removes
        // its entry.
        this.RunJavascript(jS.ToString(), "MessagePackUpdateRequest", result => {});
    }

    private void RunJavascript(
        string codeToBeRun, string zone, Action<bool> onCompleted) {
        // The zone name plus the current milliseconds forms the callback key, so
        // "ShowActionDecision" at 12345 gives "ShowActionDecision12345".
        var uniqueZoneId = string.Format("{0}{1}", zone,
            TimeUtils.CurrentTimeMillis());

        var sbFinalCode = new StringBuilder();

        sbFinalCode.Append("mobileEval(function () { ");
        sbFinalCode.Append(codeToBeRun);
        // The doubled brace emits a single closing brace, so code "x();" in that zone becomes
        // mobileEval(function () { x(); }, "ShowActionDecision12345").
        sbFinalCode.AppendFormat(" }}, \"{0}\")", uniqueZoneId);

        this.JavascriptEvalCallbacks.Add(uniqueZoneId, onCompleted);

        widgetWebview.EvaluatingJavascript(sbFinalCode.ToString());
    }

    private void ProcessEvalMessage(bool status,
        string message, string zoneId) {

        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(
            LOG_CATEGORY, "ProcessEvalMessage status: {0}", status));

        // Replies for unknown zones are logged and dropped.
        if (!this.JavascriptEvalCallbacks.ContainsKey(zoneId)) {
            PSLog.L(LOG_CATEGORY, true)(PSLog.Format(
                LOG_CATEGORY, "ProcessEvalMessage no callback on zone.", status));
            return;
        }

        // If the callback throws, the entry is not removed and the exception reaches the catch in
        // HandleMessageReceived.
        this.JavascriptEvalCallbacks[zoneId].Invoke(status);
        this.JavascriptEvalCallbacks.Remove(zoneId);
    }
    #endregion
}
}
