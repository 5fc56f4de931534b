using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class LabelAnimatedNumber : Label
{
    ///<summary>
    /// Decimals to be display on the number
    ///</summary>
    public int Decimals;

    /// <summary>
    /// The duration of the number animation
    /// </summary>
    public float Duration = 1.0f;
    
    ///<summary>
    ///Wheter the number animation should bump or not
    ///</summary>
    public bool BumpAnimation;
    /// <summary>
    /// The original scale to be restored to after the bump
    /// </summary>
    public float BumpOriginalScale = 1.0f;
    /// <summary>
    /// The scale to be set during the animation
    /// </summary>
    public float BumpScale = 0.2f;

    //Update time
    float currentUpdate;
    
    //double precision to avoid rounding problems
    double value;
    double nextValue;

    ///<summary>
    /// Invoked when the animation for this value is finished
    ///</summary>
    public Action OnNextValueFinished;

    ///<summary>
    /// Invoked everytime the value is updated
    ///</summary>
    public Action OnValueUpdated;

    protected override void OnStart()
    {
        base.OnStart();
        GameController.RegisterUpdateCallback(this, false);
        text = value.ToStringLocale(0);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (Duration > 0.0f)
        {
            float lerpDelta = Mathf.Clamp01(currentUpdate / Duration);
            var lerpValue = Utils.Lerpd(value, nextValue, lerpDelta);
            var newText = lerpValue.ToStringLocale(Decimals);
            if (OnValueUpdated != null && text.Equals(newText, StringComparison.OrdinalIgnoreCase) == false)
            {
                OnValueUpdated();
            }
            text = newText;
            enabled = lerpDelta < 1.0f;
            if (enabled)
            {
                currentUpdate += Time.deltaTime;
            }else if (OnNextValueFinished != null)
            {
                OnNextValueFinished();
            }

        }
        else
        {
            enabled = false;
            text = nextValue.ToStringLocale(Decimals);
            if (OnNextValueFinished != null)
            {
                OnNextValueFinished();
            }
        }
    }

    public void SetNextValue(int newValue)
    {
        SetNextValue((long)newValue);
    }

    public void SetNextValue(long newValue)
    {
        if (nextValue != newValue)
        {
            value = nextValue;
            nextValue = newValue;
            currentUpdate = 0;
            enabled = true;
        }
    }

    public void ForceValue(long newValue)
    {
        value = newValue;
        nextValue = newValue;
        text = newValue.ToStringLocale();
        enabled = false;
    }
}
