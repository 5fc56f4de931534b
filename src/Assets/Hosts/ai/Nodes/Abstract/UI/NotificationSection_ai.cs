/*
 * Lists notification views in a Content grid under a Header grid, with one TComponent for each
 * item of the bound list provider. Awake starts loading the element template asynchronously, and
 * IsReady stays false until it arrives. New data or an Updated call only marks a refresh as
 * pending. The late update does the rebuild once template and data are both present, and then lays
 * out the content and raises OnLayoutFinished.
 */
using System;
using System.Collections.Generic;

using TaldaRio.Extensions;
using UnityEngine;


namespace TaldaRio.UI {
  public class NotificationSection<TData, TComponent> : UIWidget, UITypes.IDataBinding where TData : UITypes.IListDataProvider where TComponent : Component, UITypes.IDataBinding {
    protected GameObject template;
    protected List<TComponent> notificationViews = new List<TComponent>();
    /// <summary>
    /// UpdateProvider and Updated set this, and OnLateUpdate clears it, so any number of changes
    /// within one frame cause a single rebuild.
    /// </summary>
    bool pendingRefresh;
    /// <summary>
    /// Counts the frames left before the header grid is laid out. OnAwake sets it to 2, so the
    /// layout runs on the second late update after Awake.
    /// </summary>
    int headerLayoutCounter;

    public TData Data { get; private set; }
    public Action<NotificationSection<TData, TComponent>> OnLayoutFinished;

    public Transform Header { get; private set; }
    public GridLayout HeaderGridLayout { get; private set; }
    public Transform Content { get; private set; }
    public GridLayout ContentGridLayout { get; private set; }

    public bool IsReady {
      get { return template != null; }
    }

    #region Life Cycle
    protected override void OnAwake() {
      base.OnAwake();

      InitializeElementTemplate();

      CacheUiElements();

      UpdateHeader();

      //Reset Layouts
      headerLayoutCounter = 2;

      GameController.RegisterUpdateCallback(this, true);
    }

    public virtual void InitializeElementTemplate() {
      if (!IsReady) {
        GameController.Instance.StartCoroutine(UIWidgetManager.Instance.LoadTemplate(typeof(TComponent), OnTemplateInitialized));
      }
    }

    protected virtual void OnTemplateInitialized(GameObject template) {
      this.template = template;

      // A null template leaves IsReady false and logs an error, and pending refreshes stay
      // deferred.
      if (IsReady) {
        PSLog.D(CommonLogCategories.UI, true).Invoke(PSLog.Format(CommonLogCategories.UI, "NotificationSection initialized!"));
      } else {
        PSLog.E(CommonLogCategories.UI, true).Invoke(PSLog.Format(CommonLogCategories.UI, "Failed to initialize element template for NotificationSection. Check log for details!"));
      }
    }


    protected override void CacheUiElements() {
      base.CacheUiElements();

      // Expects children named Header and Content, each with a GridLayout.
      Header = GetChildTransform("Header");
      HeaderGridLayout = Header.GetComponent<GridLayout>();
      HeaderGridLayout.RowOrientation = GridLayout.Orientation.Vertical;

      Content = GetChildTransform("Content");
      ContentGridLayout = Content.GetComponent<GridLayout>();
      ContentGridLayout.RowOrientation = GridLayout.Orientation.Horizontal;
    }

    /// <summary>
    /// Existing views are rebound first and the list is then grown or shrunk to the data count. For
    /// example, 3 views and 5 items rebind views 0-2 and spawn 2 more, while 5 views and 3 items
    /// rebind views 0-2 and then destroy views 4 and 3.
    /// </summary>
    protected virtual void RefreshList() {
      if (Data != null) {
        // Update elements in list
        for (int i = 0; i < notificationViews.Count && i < Data.Count(); i++) {
          TComponent element = notificationViews[i];
          element.SetData(Data.Get(i));
        }

        // Create new elements for new data
        for (int i = notificationViews.Count; i < Data.Count(); i++) {
          notificationViews.Add(SpawnNewItem(Data.Get(i)));
        }

        //Remove old elements using new data length
        for (int i = notificationViews.Count - 1; i >= Data.Count(); i--) {
          TComponent element = notificationViews[i];
          notificationViews.RemoveAt(i);
          Utils.DestroyNow(element.gameObject);
        }
      }
    }

    protected virtual void UpdateHeader() { }

    protected override void OnLateUpdate() {
      base.OnLateUpdate();

      if (headerLayoutCounter > 0) {
        if (--headerLayoutCounter == 0) {
          HeaderGridLayout.Layout();
        }
      }

      // Views are rebuilt and the header is updated before the content grid is laid out. Listeners
      // get OnLayoutFinished only after that layout.
      if (pendingRefresh && IsReady && Data != null) {
        pendingRefresh = false;

        RefreshList();
        UpdateHeader();

        ContentGridLayout.Layout();

        // Notify the elements generation is done
        if (OnLayoutFinished != null) {
          OnLayoutFinished(this);
        }
      }
    }

    #endregion

    protected virtual TComponent SpawnNewItem(UITypes.IDataProvider data) {
      // Each new view is a copy of the loaded template appended under Content, and PostSpawn lets
      // subclasses adjust it before data is bound.
      GameObject go = GameObject.Instantiate(template);
      Content.AppendChild(go);

      TComponent view = PostSpawn(go.GetComponent<TComponent>());
      return view.SetData(data) as TComponent;
    }

    protected virtual TComponent PostSpawn(TComponent item) {
      return item;
    }


    protected override void UpdateProvider(UITypes.IDataProvider provider) {
      base.UpdateProvider(provider);
      Data = (TData)Provider;
      pendingRefresh = true;
    }

    public override void Updated() {
      base.Updated();

      pendingRefresh = true;
    }

  }
}
