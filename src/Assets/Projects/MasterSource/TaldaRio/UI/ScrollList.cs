using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
	/// <summary>
	/// Abstract implementation of a scrolling list
	/// </summary>
	/// <typeparam name="TData">The data provider type</typeparam>
	/// <typeparam name="TComponent">The item type</typeparam>
	public class ScrollList<TData, TComponent> : ScrollRegion
	where TData : IListDataProvider
	where TComponent : Component, IDataBinding, IListElementView
	{
		[Header("ScrollList")]
		[Tooltip("Padding per axis")]
		public Vector2 Padding = Vector2.zero;

		protected GameObject template;
		protected List<TComponent> listViews = new List<TComponent>();
		protected bool pendingRefresh;

		/// <summary>
		/// Returns true if the list template was initialized and the list is ready to be displayed
		/// </summary>
		public bool IsReady
		{
			get { return template != null; }
		}

		/// <summary>
		/// Gets the manager typed data provider
		/// </summary>
		public TData Data { get; private set; }

		/// <summary>
		/// Returns the total element count
		/// </summary>
		public int Count
		{
			get { return Data == null ? 0 : Data.Count(); }
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			InitializeElementTemplate();
		}

		/// <summary>
		/// Initializes the list element template
		/// </summary>
		virtual public void InitializeElementTemplate()
		{
			if (!IsReady)
			{
				GameController.Instance.StartCoroutine(
					UIWidgetManager.Instance.LoadTemplate(typeof(TComponent), OnTemplateInitialized));
			}
		}

		protected virtual void OnTemplateInitialized(GameObject template)
		{
			this.template = template;

			if (IsReady)
			{
				PSLog.D(CommonLogCategories.UI, true)(PSLog.Format(CommonLogCategories.UI, "ScrollList initialized!"));
			}
			else
			{
				PSLog.E(CommonLogCategories.UI, true)(PSLog.Format(CommonLogCategories.UI, "Failed to initialize element template for ScrollList. Check log for details!"));
			}
		}

		protected override void OnLateUpdate()
		{
			base.OnLateUpdate();

			if (pendingRefresh && IsReady)
			{
				pendingRefresh = false;
				RefreshList();
			}
		}

		protected void MarkDirty()
		{
			pendingRefresh = true;
		}

		/// <summary>
		/// Refresh the list to match the data provider
		/// </summary>
		protected virtual void RefreshList()
		{
			int i = 0;
			for (; i < Data.Count(); ++i)
			{
				if (i < listViews.Count)
				{
					listViews[i].SetData(Data.Get(i));
				}
				else
				{
					listViews.Add(SpawnNewItem(Data.Get(i)));
				}
			}

			for (int j = listViews.Count - 1; j >= i; --j)
			{
				var destroy = listViews[j];
				listViews.RemoveAt(j);
				destroy.gameObject.DestroyNow();
			}
		}

		/// <summary>
		/// Spawns a new list element
		/// </summary>
		/// <param name="data">Data to be set when the element is spawned</param>
		/// <returns>The element component</returns>
		protected virtual TComponent SpawnNewItem(IDataProvider data)
		{
			GameObject newItem = Instantiate(template);
			Content.AppendChildExt(newItem, Mode == ScrollDirection.Vertical ? Vector2.up : Vector2.right * -1, Padding);

			newItem.name = string.Format("{0}{1}", typeof(TComponent).Name, newItem.transform.GetSiblingIndex());

			TComponent item = PostSpawn(newItem.GetComponent<TComponent>());
			return item.SetData(data) as TComponent;
		}

		/// <summary>
		/// Post spawn function
		/// </summary>
		/// <param name="item">The spawned element view</param>
		protected virtual TComponent PostSpawn(TComponent item)
		{
			return item;
		}

		protected override void NotifyPositionChanged()
		{
			base.NotifyPositionChanged();
			for (int i = 0; i < listViews.Count; i++)
			{
				listViews[i].OnVisibilityUpdated(CalcVis(listViews[i]));
			}
		}

		protected VisibilityRangeType CalcVis(TComponent item)
		{
			Bounds tgtBounds = item.GetMaxBounds();
			Vector2 dist = ClearAxis(ViewBounds.center - tgtBounds.center);
			float distSqr = dist.sqrMagnitude;
			var visExtentsSqr = ClearAxis(ViewBounds.extents + tgtBounds.extents).sqrMagnitude;
			if (distSqr > visExtentsSqr)
			{
				// Outside view always!
				return distSqr <= ClearAxis(ViewBounds.extents + tgtBounds.size + (Vector3)Padding * 1.5f).sqrMagnitude ?
					VisibilityRangeType.Near :
					VisibilityRangeType.Invisible;
			}

			return VisibilityRangeType.Visible;
		}

		protected override void UpdateProvider(IDataProvider provider)
		{
			base.UpdateProvider(provider);

			Data = (TData)Provider;
			pendingRefresh = true;
		}

		public override void Updated()
		{
			base.Updated();
			pendingRefresh = true;
		}

	}
}
