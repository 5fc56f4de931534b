/*
 * Implements a toast widget. OnAwake records the sorting order of every renderer in its hierarchy
 * so the toast can later be restacked relative to those values. InitData stores the toast data,
 * picks a layout and, for some data types, a child button from the data's exact type, and
 * subscribes the data's dismiss callback. Touches that begin on the toast call BreakInputChain. On
 * touch end, only a clickable, Last toast forwards the touch to its button when hit and then fires
 * OnManualDismiss.
 */
using System.Collections.Generic;
using TaldaRio;
using static TaldaRio.UI.UITypes;
using UnityEngine;

public class WidgetToast : Widget
{
    public delegate void OnManualDismissDelegate(WidgetToast toast);
    /// <summary>
    /// Fired when the user dismisses the toast; the data's own callback is added to it in InitData.
    /// </summary>
    public OnManualDismissDelegate OnManualDismiss;

    public WidgetToastData Data;
    /// <summary>
    /// Only the toast marked Last reacts to a touch end.
    /// </summary>
    public bool Last = false;

    private WidgetToastLayout layout;
    private int originalOrderInLayer;

    /// <summary>
    /// Filled once in OnAwake; renderers added to the hierarchy afterwards are not tracked.
    /// </summary>
    private readonly Dictionary<Renderer, int> RendersWithOriginalSortingOrder = new Dictionary<Renderer, int>();
    private Button button;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        layout = new WidgetToastLayout(this);
        GetSortingOrderRecursively(gameObject);
    }

    private void GetSortingOrderRecursively(GameObject go)
    {
        var renderer = go.GetComponent<Renderer>();
        if (renderer != null)
        {
            RendersWithOriginalSortingOrder.Add(renderer, renderer.sortingOrder);
        }

        foreach (Transform objTransform in go.transform)
        {
            GetSortingOrderRecursively(objTransform.gameObject);
        }
    }

    /// <summary>
    /// Offsets are always applied to the recorded originals, so repeated calls do not add up. For
    /// example, an original order of 2 with startingFrom 100 becomes 102.
    /// </summary>
    public void UpdateSortingOrder(int startingFrom)
    {
        foreach (var renderer in RendersWithOriginalSortingOrder.Keys)
        {
            renderer.sortingOrder = RendersWithOriginalSortingOrder[renderer] + startingFrom;
        }
    }

    public void InitData<T1>(ToastManager manager, T1 data) where T1 : WidgetToastData
    {
        Data = data;

        // Layouts are chosen by exact type equality, so a subclass of these data types matches no
        // branch and gets no layout or button.
        if (Data.GetType() == typeof (AchievementToastData))
        {
            button = GetChildButton("ButtonShare");
            layout.InitAchievementLayout();
        }
        else if (Data.GetType() == typeof (MessageToastData))
        {
            layout.InitMessageLayout();
        }
        else if (Data.GetType() == typeof (FriendToastData))
        {
            button = GetChildButton("ButtonProfile");
            layout.InitFriendLayout();
        }
        
        if (Data.OnManualDismiss != null)
        {
            // The data's callback is removed again right after a dismissal fires, so it runs at
            // most once per subscription.
            OnManualDismiss += Data.OnManualDismiss;
        }
    }

    private void ManualClose(Vector2 touchPos)
    {
        if (!Last)
            return;

        if (button != null && button.ContainsPoint(touchPos))
        {
            button.OnTouched(button);
        }

        OnManualDismiss(this);
        if (Data.OnManualDismiss != null)
        {
            OnManualDismiss -= Data.OnManualDismiss;
        }
    }

    /// <summary>
    /// Returns false when there is no scene, when a GameScene has manual absence active or is
    /// waiting for users, when a loading popup is open, or while traveling.
    /// </summary>
    private bool IsClickable()
    {
        if (CurrentScene == null)
            return false;

        var gameScene = CurrentScene as GameScene;

        if (gameScene != null)
        {
            if (gameScene.ManualAbsentActive || gameScene.IsWaitingForUsers)
            {
                return false;
            }
        }

        if (CurrentScene != null && CurrentScene.IsLoadingPopupOpen)
        {
            return false;
        }

        if (Traveler.IsTraveling)
        {
            return false;
        }

        return true;
    }

    public override List<IInputHandler> GetInputWidgetList()
    {
        return null;
    }

    public override void OnTouchBegan(InputData input)
    {
        base.OnTouchBegan(input);

        BreakInputChain();
    }

    public override void OnTouchEnded(InputData input)
    {
        base.OnTouchEnded(input);

        if (IsClickable())
        {
            if (!Last)
                return;

            // A touch inside the share or profile button triggers that button before the toast
            // dismisses itself, so one tap does both.
            if (button != null && button.ContainsPoint(input.TouchPos))
            {
                button.OnTouched(button);
            }

            OnManualDismiss(this);
            if (Data.OnManualDismiss != null)
            {
                OnManualDismiss -= Data.OnManualDismiss;
            }
        }
    }
}
