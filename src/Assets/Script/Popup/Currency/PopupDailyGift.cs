/*
 * Daily gift popup: OnAwake collects every DailyGiftWidget child and the title label. Init sets
 * the title from the reward type and hands the wrapped benefits to the widgets in order. Closing,
 * by the close button or otherwise, sends a reward-action request for the daily gift before the
 * base close.
 */
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio;
using static TaldaRio.Interpolator;

public class PopupDailyGift : Popup
{
    private List<DailyGiftWidget> itemsToShow;
    private tk2dTextMesh titleLabel;
    private List<Benefit> benefits;
    
    protected override void OnAwake ()
    {
        base.OnAwake ();
        itemsToShow = GetAllChildrenWidget<DailyGiftWidget>(gameObject);
        titleLabel = GetChildLabel("LabelTitle");

        GetChildButton("ButtonClose").OnTouched = (_) =>{Close();};
    }

    public void Init(ISFSArray _benefits, DailyGiftWidget.RewardType type)
    {
        // A reward type without a case here leaves the title text unchanged.
        switch(type)
        {
            case DailyGiftWidget.RewardType.FBLogin:
                titleLabel.text = Locales.Instance.Get("PopupDailyGift.FbLogin");
                break;

            case DailyGiftWidget.RewardType.InviteFriends:
                titleLabel.text = Locales.Instance.Get("PopupDailyGift.InviteFriends");
                break;

            case DailyGiftWidget.RewardType.LoginGoogle:
                titleLabel.text = Locales.Instance.Get("PopupDailyGift.LoginGoogle");
                break;

            case DailyGiftWidget.RewardType.Permissions:
                titleLabel.text = Locales.Instance.Get("PopupDailyGift.Permissions");
                break;

            case DailyGiftWidget.RewardType.Share:
                titleLabel.text = Locales.Instance.Get("PopupDailyGift.Share");
                break;

            case DailyGiftWidget.RewardType.Video:
                titleLabel.text = Locales.Instance.Get("PopupDailyGift.Video");
                break;
        }

        benefits = SFSObjectWrapper<Benefit>.CreateFromArray(_benefits);
        // Benefits and widgets pair by index; extra widgets keep their previous state and extra
        // benefits are not shown, e.g. 3 benefits and 5 widgets fill only the first 3.
        for (int i = 0; i < itemsToShow.Count; ++i)
        {
            if (benefits.Count > i)
            {
                itemsToShow[i].Init(benefits[i], type);
            }
        }
    }

    public override void Close()
    {
        // The request is skipped when no GameClient instance exists.
        if (PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance)
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestHaveRewardAction("social.dailyGift", 0);
        }

        base.Close();
    }
}
