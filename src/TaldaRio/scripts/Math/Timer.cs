/*
 * Adds an animated turn countdown label to the player panel. StartCountdown resets the label to
 * the current remaining seconds and its original colour, then shows it. While the timer runs, each
 * UpdateTime call plays a shrink, text swap and grow sequence. StopCountdown stops the base timer
 * and hides the label unless asked to keep it.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class WidgetTimerPlayerBox : WidgetPlayerBox
{
    protected Label labelTimer;
    protected Color originalLabelTimerColor;

    public override void Init(TaldaRio.GameScene currentGameScene)
    {
        base.Init(currentGameScene);

        InitComponents();
    }

    private void InitComponents()
    {
        Transform labelTimerTransform = GetChildTransform("LabelTimer");
        labelTimer = labelTimerTransform.GetComponent<Label>();
        // The starting colour is remembered so StartCountdown can restore it; cyan is used when no
        // Label component is found.
        originalLabelTimerColor = labelTimer != null ? labelTimer.color : Color.cyan;
    }

    protected override void UpdateTime()
    {
        base.UpdateTime();

        if (labelTimer == null)
        {
            return;
        }

        int remainingTurnTime = GetRemainingTurnTime();
        // A negative remaining time, such as -1 when no scene is set, is shown as 0.
        int timeLeft = remainingTurnTime >= 0 ? remainingTurnTime : 0;

        NodeActionScaleTo shrinkLabelTimer = new NodeActionScaleTo(0.25f, 0, false);
        shrinkLabelTimer.Interpolator = new TaldaRio.Interpolator.ElasticIn(1);
        NodeActionInvoke updateLabelTimer = new NodeActionInvoke(() =>
        {
            labelTimer.text = timeLeft.ToStringLocale();
        });
        NodeActionScaleTo expandLabelTimer = new NodeActionScaleTo(0.45f, 1.1f, false);
        expandLabelTimer.Interpolator = new TaldaRio.Interpolator.ElasticOut(0.5f);
        // The text is swapped between the scale to 0 and the scale to 1.1, so the new number
        // appears while the label is collapsed.
        NodeActionSequence labelTimerSequence = new NodeActionSequence(shrinkLabelTimer, updateLabelTimer, expandLabelTimer);

        labelTimer.RunAction(labelTimerSequence);
    }

    public override void StartCountdown(bool showLabel = true)
    {
        if (labelTimer == null)
        {
            // The label may still be missing if Init has not run or found none, so the lookup is
            // tried again here.
            InitComponents();
        }

        base.StartCountdown(showLabel);

        if (labelTimer == null)
        {
            return;
        }

        int remainingTurnTime = GetRemainingTurnTime();
        labelTimer.StopAllActions();
        labelTimer.text = remainingTurnTime.ToStringLocale();
        labelTimer.color = originalLabelTimerColor;

        ShowTimer(showLabel);
    }

    public override void StopCountdown(bool init = false)
    {
        base.StopCountdown(false); // Have to always deactivate the timer, ignoring 'init'

        if (labelTimer == null)
        {
            InitComponents();
        }

        if (labelTimer == null)
        {
            return;
        }

        // With init true, the label keeps its current visibility and only the ticking stops.
        if (!init)
        {
            ShowTimer(false);
        }
    }

    protected virtual void ShowTimer(bool show)
    {
        labelTimer.gameObject.SetActive(show);
    }
}
