/*
 * Sets up one day cell of the daily bonus popup from a day state code, a reward amount, a reward
 * type and the day number. A negative code keeps the reward check and hides the icon and amount;
 * zero marks today and shows the arrow; one shows tomorrow; any code other than zero switches the
 * box to the unselected look.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class DailyBonusDayWidget : Node
{
    public ShaderPreset UnselectedPreset;
    public ShaderPreset CollectedDayPreset;
   

    public void updateInfo(int typeDay, int value, string priceType, int num)
    {
        tk2dTextMesh labelTitle = GetChildLabel("LabelDayTitle");
        labelTitle.text = string.Format("{0} {1}", Locales.Instance.Get("PopupDailyBonus.day"), num);

        // Codes of zero and below get CollectedDayPreset on the title.
        if (typeDay <= 0)
        {
            CustomShader labelDayCustom = labelTitle.GetOrAddComponent<CustomShader>();
            labelDayCustom.SetPreset(CollectedDayPreset);
        }

        tk2dSprite reward = GetChildSprite("Reward");
      
        
        // Coin rewards use a per-day sprite, so day 3 shows coinsDay3; any unrecognised type falls
        // back to chestIcon.
        if ("lobby.coins".Equals(priceType))
        {
            reward.SetSprite("coinsDay" + num);
        }
        else if ("lobby.credits".Equals(priceType))
        {
            reward.SetSprite("myCreditsIcon");
        }
        else
        {
            reward.SetSprite("chestIcon");
        }

        tk2dTextMesh label = GetChildLabel("LabelAmount");
        // A zero amount hides the label and leaves its text unchanged.
        if (value == 0)
        {
            label.gameObject.SetActive(false);
        }

        if (value != 0)
        {
            label.text = value.ToStringLocale();
        }
        
        if (typeDay >= 0)
        {
            GetChildSprite("RewardCheck").gameObject.SetActive(false);
        }
        else
        {
            // Negative codes hide both the icon and the amount, whatever the value.
            reward.gameObject.SetActive(false);
            label.gameObject.SetActive(false);
        }
        // The arrow is hidden here and enabled again only for code zero.
        tk2dSprite arrow = GetChildSprite("Arrow");
        arrow.gameObject.SetActive(false);

        if (typeDay == 0)
        {
            tk2dTextMesh labelToday = GetChildLabel("LabelToday");
            labelToday.text = Locales.Instance.Get("PopupDailyBonus.today");
            arrow.gameObject.SetActive(true);


        }
        else if (typeDay == 1)
        {
            tk2dTextMesh labelTomorrow = GetChildLabel("LabelToday");
            labelTomorrow.text = Locales.Instance.Get("PopupDailyBonus.tomorrow");
            UnselectDay();
        }
        else
        {
            // Reached by negative codes and codes above one, which hide the day label.
            UnselectDay();
            GetChildLabel("LabelToday").gameObject.SetActive(false);
        }
    }

    private void UnselectDay()
    {
        tk2dSprite sprite = GetComponent<tk2dSprite>();


        tk2dTextMesh label = GetChildLabel("LabelAmount");
        sprite.SetSprite("boxDayUnselected");
        // Expects LabelAmount to already carry a CustomShader; none is added here.
        label.GetComponent<CustomShader>().SetPreset(UnselectedPreset);

    }
  
}
