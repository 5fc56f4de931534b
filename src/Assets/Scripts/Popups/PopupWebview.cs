/*
 * Shows a web page inside a popup and hides or shows the embedded webview as other popups open and
 * close over it. Init applies the popup settings (dim, close button, input capture, close
 * callback), then sets up the child webview widget, sets the first visibility and loads the URL.
 * Visibility then comes from three places: the load-complete event, which shows the page only when
 * loading succeeded; global popup visibility events, counted in the covering list; and application
 * pause and resume. Scene travel and the close button both go through CleanUpAndClose, which
 * destroys the webview before closing. OutroTween runs the pre-destroy handlers and destroys the
 * game object itself.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.WebViewSDK;
using TaldaRio.Extensions;
using TaldaRio;

namespace TaldaRio
{
public class PopupWebview : TaldaRio.Popup
{
    #region Constants

    private const CommonLogCategories LOG_CATEGORY = CommonLogCategories.WebView;
    private const CommonLogCategories LOG_CATEGORY_VERBOSE = CommonLogCategories.WebViewVerbose;

    #endregion

    #region Private Variables

    /// <summary>
    /// Popups that currently cover this one; the webview is shown again only when the list becomes
    /// empty. ConfigurePopupSettings adds this popup itself, and IntroTween clears the list.
    /// </summary>
    private readonly List<TaldaRio.Popup> covering = new List<TaldaRio.Popup>();
    /// <summary>
    /// Webview visibility saved on pause and restored on resume.
    /// </summary>
    private bool visibleBeforePause;

    #endregion

    #region Properties

    public string CurrentUrl { get { return widgetWebview.CurrentUrl; } set { widgetWebview.LoadUrl(value); } }
    public WidgetWebview widgetWebview { get; protected set; }

    #endregion

    #region Overrides

    protected override void OnAwake()
    {
        base.OnAwake();

        // The handler is removed before it is added, so calling OnAwake again does not subscribe
        // twice to these static events.
        Node.OnPopupVisibilityChanged -= this.OnPopupNewVisibilityChanged;
        Node.OnPopupVisibilityChanged += this.OnPopupNewVisibilityChanged;

        GameController.OnTravelStart -= OnTravelStart;
        GameController.OnTravelStart += OnTravelStart;

        // Unsubscribes from the static events before destruction, so they stop calling into a
        // destroyed popup.
        OnPreDestroy += (_) =>
        {
            GameController.OnTravelStart -= OnTravelStart;
            Node.OnPopupVisibilityChanged -= this.OnPopupNewVisibilityChanged;
        };
    }

    public void Init(string url, Transform box = null, bool transparent = false, bool showDim = true, bool showCloseButton = true,
        OnPopupDelegate onClosed = null, bool initialVisibility = true)
    {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, ":PopupWebview Init:"));
        PSLog.L(LOG_CATEGORY_VERBOSE, true)(PSLog.Format(LOG_CATEGORY_VERBOSE, "Init params: [{0},{1},{2},{3}]", url, box != null ? box.name : "null",
                    showDim, showCloseButton));

        // The popup captures input only when both the dim and the close button are shown.
        ConfigurePopupSettings(showDim, showCloseButton, showDim && showCloseButton, onClosed);
        ConfigureWidgetWebview(box, transparent);
        widgetWebview.ShowSpinnerWhenLoading = true;
        // Sets the starting visibility before the load begins; the load-complete handler sets it
        // again once the page finishes.
        ChangeVisibility(initialVisibility);
        widgetWebview.LoadUrl(url);
    }

    #endregion

    #region Protected Methods

    protected virtual void ConfigurePopupSettings(bool showDim, bool showCloseButton, bool eatInput, OnPopupDelegate onClosed)
    {
        applyDim = showDim;
        OnClosed += onClosed;
        EatInput = eatInput;

        // If popup opens and the is webview visible already, do not show the popup
        this.covering.Add(this);

        GetChildButton("ButtonClose").Map(b =>
        {
            b.SetActive(showCloseButton);
            b.OnTouched = _ => this.CleanUpAndClose();
        });
    }

    protected virtual void ConfigureWidgetWebview(Transform box, bool transparent)
    {
        widgetWebview = this.GetChildWidget<WidgetWebview>("WidgetWebview");
        widgetWebview.Init(forceFullScreen: false, box: box, openLinksInExternalBrowser: false);
        widgetWebview.Transparent = transparent;
        widgetWebview.BackButtonEnable = false;
        widgetWebview.ImmersiveMode = true;
        widgetWebview.UseWideViewport = true;
        widgetWebview.BouncesEnable = false;
        widgetWebview.BackButtonEnable = false;
        // Visibility is left to the load-complete handler below, so a failed load keeps the page
        // hidden.
        widgetWebview.AutoShowWhenLoadComplete = false;

        // If webview loading fails, do not display
        widgetWebview.OnWebViewLoadComplete += (_, success, __) => this.ChangeVisibility(success);

        if (widgetWebview.BackButtonEnable)
        {
            widgetWebview.OnWebViewShouldClose += (_) =>
            {
                this.CleanUpAndClose();
                return true;
            };
        }
    }

    public override void IntroTween()
    {
        // Replaces the base intro without calling it, and removes the entry this popup added for
        // itself in ConfigurePopupSettings.
        this.covering.Clear();
    }

    /// <summary>
    /// The pre-destroy handlers include the unsubscription registered in OnAwake, so it runs before
    /// the object is destroyed.
    /// </summary>
    public override void OutroTween()
    {
        // Call close delegates
        OnPreDestroy.Map(del => del(this));

        // Destroying here bypasses Popup.DestroyMe(), but avoids editing three different animation types
        Utils.Destroy(gameObject, 0);
    }

    protected virtual void OnTravelStart(string scene, string newScene)
    {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, ":PopupWebview OnTravelStart:"));
        this.CleanUpAndClose();
    }

    public override bool ShouldAddToPopupCount()
    {
        return true;
    }

    protected virtual void OnPopupNewVisibilityChanged(TaldaRio.Popup popup, bool visible)
    {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, ":PopupWebview OnPopupNewVisibilityChanged: popup: {0}, visible: {1}", popup, visible));

        // Ignores this popup and the listed types. PopupCurrencyAdded is matched with "is", so its
        // subclasses are ignored too, while PopupWelcome and PopupLobbyTutorial are matched by
        // exact type only.
        if (popup == this || popup is PopupCurrencyAdded || popup.GetType() == typeof(PopupWelcome) || popup.GetType() == typeof(PopupLobbyTutorial))
        {
            return;
        }

        if (visible && widgetWebview != null)
        {
            this.covering.Add(popup);

            // Hides only on the change from zero covering popups to one. Example: A and B open
            // (count 2); A closes (count 1, still hidden); B closes (empty, shown).
            if (this.covering.Count == 1)
            {
                ChangeVisibility(false);
            }
        }
        else
        {
            // Remove returns false for a popup that was never counted, so closing an untracked
            // popup cannot make the webview visible.
            if (this.covering.Remove(popup) && this.covering.IsEmpty())
            {
                ChangeVisibility(true);
            }
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Destroys the webview so that the memory gets freed, and close the popup.
    /// </summary>
    public virtual void CleanUpAndClose()
    {
        this.widgetWebview.Destroy();
        Close();
    }

    /// <summary>
    /// Changes the visibility of the popup elements and the webview.
    /// </summary>
    /// <param name="newVisibility">if set to <c>true</c> [new visibility].</param>
    public void ChangeVisibility(bool newVisibility)
    {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, ":PopupWebview: {0} ChangeVisibility changed: {1}", name, newVisibility));

        // ShouldAddToPopupCount returns true here, so newVisibility is used as given; the
        // popusVisibleCount check applies only if a subclass returns false.
        bool visibility = ShouldAddToPopupCount()
            ? newVisibility
            : newVisibility && popusVisibleCount < 1;

        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, ":PopupWebview: ChangeVisibility decided visibility: {0}", visibility));

        // Showing waits OutroAnimationDuration, while hiding runs with no delay. Dim, input
        // capture, the popup and the webview all change together inside the invoke step.
        var sequence = new NodeActionSequence(new NodeActionDelay(visibility ? OutroAnimationDuration : 0f), new NodeActionInvoke(() =>
        {
            if (Dim != null && applyDim)
            {
                Dim.transform.SetVisible(visibility);
            }
            EatInput = ShouldAddToPopupCount() && visibility ? true : false;
            this.SetVisible(visibility);
            this.widgetWebview.Visible = visibility;
        }));
        // Cancels any pending sequence, so the most recent ChangeVisibility call decides the final
        // state.
        StopAllActions();
        RunAction(sequence);
    }

    /// <summary>
    /// Hides the webview when the application is unfocused. This is needed because the webview doesn't do this natively.
    /// </summary>
    /// <param name="pauseStatus">if set to <c>true</c> [pause status].</param>
    public void OnApplicationPause(bool pauseStatus)
    {
        PSLog.L(LOG_CATEGORY, true)(PSLog.Format(LOG_CATEGORY, ":PopupWebview OnApplicationPause: {0}", pauseStatus));

        // Unity calls OnApplicationPause. On pause the current webview state is saved before it is
        // hidden, so resume restores what was visible, not always true.
        if (pauseStatus)
        {
            this.visibleBeforePause = this.widgetWebview.Visible;
            this.widgetWebview.Visible = false;
        }
        else
        {
            this.widgetWebview.Visible = this.visibleBeforePause;
        }
    }

    #endregion
}
}
