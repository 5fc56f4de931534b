/*
 * Shows a server-sent campaign popup that displays either a generic image widget or up to two
 * purchasable pack widgets, and opens it only once its content is ready. Init stores the campaign
 * object and its "a" sub-object, wires the close and buy buttons, hides the popup unless forced,
 * then calls ShowCampaign. ShowCampaign picks the generic or pack layout from the "gr" flag and
 * disables the other layout. On success it starts WaitForPopupLoad; on failure it closes without
 * acceptance. WaitForPopupLoad waits for the generic widget, pending downloads and certain other
 * popups before OpenCampaign calls the base Open, because the public Open override does nothing.
 */
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupCampaign : Popup {

    /// <summary>
    /// Set only when the generic layout has a non-empty "g" value; WaitForPopupLoad checks it to
    /// decide whether to wait for the widget before opening.
    /// </summary>
    CampaignGenericWidget genericCampaingWidget;

    public ISFSObject Campaign {
        get; protected set;
    }
    public long RemainingTime {
        get; protected set;
    }

    public bool IsGeneric {
        get; private set;
    }
    public int Id {
        get; private set;
    }
    public ISFSObject A {
        get; private set;
    }

    public tk2dTextMesh LabelPrice { get; protected set; }
    public tk2dTextMesh LabelOldPrice { get; protected set; }
    public tk2dTextMesh LabelRemainingTime { get; protected set; }
    public tk2dTextMesh LabelRemainingTimeTitle { get; protected set; }

    public void Init(ISFSObject campaign, long serverTime, bool forceOpen = false) {
        Campaign = campaign;

        // A missing "a" entry yields an empty object, so Id falls back to -1 and every flag read
        // from A takes its default.
        A = Campaign.GetObject("a", new SFSObject());
        Id = A.GetInt("id", -1);

        var buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched = (x) => {
            Close(false);
        };

        var buttonBuy = GetChildButton("ButtonBuy");
        if (buttonBuy) {
            buttonBuy.OnTouched = (x) => {
                gameClient.RequestCurrencyPacks(CurrencyType.Coins, null, null, null);
                Close();
            };
        }

        // A forced popup keeps its GameObject active and is made non-stackable, while any other is
        // deactivated before ShowCampaign runs, which is why the waiting coroutine is started on
        // GameController rather than on this object.
        Closable = false;
        if (forceOpen)
            this.isStackable = false;
        else
            gameObject.SetActive(false);

        ShowCampaign();
    }

    /// <summary>
    /// Left empty so outside calls to Open have no effect; the base Open runs only from
    /// OpenCampaign after WaitForPopupLoad has finished waiting.
    /// </summary>
    override public void Open() {
    }

    override public bool DelayedPreInit() {
        return true;
    }

    void OpenCampaign() {
        base.Open();
        // With the "onlyShow" flag set, the server is told the campaign was shown as soon as it
        // opens.
        if(Campaign.GetBool("onlyShow", false)) {
            gameClient.RequestCampaignShowed(Id);
        }
    }
    

    protected override void OnUpdate() {
        base.OnUpdate();
    }

    virtual protected void ShowCampaign() {
        var result = false;

        this.IsGeneric = A.GetBool("gr", false);
        if (this.IsGeneric) {
            var title = A.GetString("tit", string.Empty);
            // A literal "null" string in any letter case is treated like a missing title; the
            // message below gets the same handling.
            if(title == null || title.Equals("null", StringComparison.OrdinalIgnoreCase)) {
                title = string.Empty;
            }

            var message = A.GetString("m", string.Empty);
            if (message == null || message.Equals("null", StringComparison.OrdinalIgnoreCase)) {
                message = string.Empty;
            }

            // A missing "g" key gives an empty URL, which sends the generic branch to its warning
            // and leaves result false.
            var genericUrl = A.ContainsKey("g") ? A.GetUtfString("g") : string.Empty;
            if(!string.IsNullOrEmpty(genericUrl)) {
                this.genericCampaingWidget = this.GetChildWidget<CampaignGenericWidget>("WidgetCampaignGeneric");
                if (this.genericCampaingWidget) {
                    this.genericCampaingWidget.Init(this.Campaign, title, message, genericUrl);
                }

                // Disable PackWidget...
                var packWidgets = this.GetAllChildrenWidget<CampaignPackWidget>(gameObject);
                foreach (var packWidget in packWidgets) { packWidget.SetActive(false); }

                result = true;
            }
            else {
                PSLog.W(CommonLogCategories.Campaigns, true)(
                    PSLog.Format(CommonLogCategories.Campaigns, "Generic campaign [{0}] has no valid campaign image.", this.Id));
            }
        }
        else {
            var packs = Campaign.GetSFSArray("pk");

            if (packs != null) {
                // At most two packs are used, mapped to WidgetCampaignPack1 and
                // WidgetCampaignPack2; five packs give numPacks 2, one pack gives 1, and a pack
                // without paymentUid leaves its widget untouched.
                var numPacks = packs.Size() <= 2 ? packs.Size() : 2;
                for (int i = 0; i < numPacks; ++i) {
                    var pack = packs.GetSFSObject(i);

                    var uid = pack.GetUtfString("paymentUid");
                    if (uid != null) {
                        var widgetPack = GetChildWidget<CampaignPackWidget>("WidgetCampaignPack" + (i + 1));
                        widgetPack.Init(pack);

                        result = true;
                    }
                }
                // result is true when at least one of the used packs had a paymentUid.
                if (!result) {
                    PSLog.W(CommonLogCategories.Campaigns, true)(
                        PSLog.Format(CommonLogCategories.Campaigns, "Starter Pack [{0}] has no valid paymentUid in it's pack (pk) list.", this.Id));
                }

                // Disable generic widget...
                this.GetChildWidget<CampaignGenericWidget>("WidgetCampaignGeneric")
                    .NullChain(genW => {
                        genW.SetActive(false);
                        return genW; });
            }
            else {
                PSLog.W(CommonLogCategories.Campaigns, true)(
                    PSLog.Format(CommonLogCategories.Campaigns, "Starter Pack [{0}] does not have any pack (pk is empty)", this.Id));
            }
        }

        if (result) {
            // Started on the GameController because this popup's GameObject may be inactive, and
            // Unity cannot start a coroutine on an inactive object.
            GameController.GetInstance().StartCoroutine(this.WaitForPopupLoad());
        }
        else {
            PSLog.W(CommonLogCategories.Campaigns, true)(
                PSLog.Format(CommonLogCategories.Campaigns, "(AutoClosingPopup) Couldn't show campaign [{0}] with A:{1}",
                    () => new object[] { this.Id, this.A.GetDump() }));
            this.Close(false);
        }
    }

    // Used so we can wait for the generic campaign widget and other popups...
    IEnumerator WaitForPopupLoad() {
        if (this.genericCampaingWidget) {
            this.genericCampaingWidget.PostInit();
            // Polls once per frame until the widget reports ready; a widget that then refuses to
            // show closes the popup without acceptance and ends the coroutine.
            while (!this.genericCampaingWidget.IsReady) { yield return null; }

            if (!this.genericCampaingWidget.CanShow) {
                PSLog.W(CommonLogCategories.Campaigns, true)(
                    PSLog.Format(CommonLogCategories.Campaigns, "(AutoClosingPopup) Couldn't show campaign [{0}], rejected by widget with A:{1}", 
                        () => new object[] { this.Id, this.A.GetDump() }));
                this.Close(false);
                yield break;
            }
            this.genericCampaingWidget.OnReady();
        }

        // Opening is deferred, rechecked every frame, while downloads are pending or a system,
        // loading or daily bonus popup is open.
        while(Node.PendingDownloads() > 0
            || this.IsPopupOpen<PopupSystem>()
            || this.IsPopupOpen<PopupLoading>()
            || this.IsPopupOpen<PopupDailyBonus>()) {

            yield return null;
        }


        this.OpenCampaign();
    }

    public void Close(bool accepted) {
        // Only a close with accepted set reports acceptance to the server for this campaign Id.
        if (accepted) { gameClient.RequestCampaignAccepted(this.Id); }
        base.Close();
    }
}
