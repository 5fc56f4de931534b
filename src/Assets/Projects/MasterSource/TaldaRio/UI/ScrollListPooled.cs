/*
 * Restricts the scroll list to element types marked with UIWidgetPooledAttribute, skipping
 * template loading and logging a debug message when that attribute is absent.
 */
using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
	/// <see cref="ScrollList{TData,TComponent}"/>
	public class ScrollListPooled<TData, TComponent> : ScrollList<TData, TComponent>
	where TData : IListDataProvider
	where TComponent : Component, IDataBinding, IListElementView
	{
		/// <summary>
		/// Initializes the list element template
		/// </summary>
		override public void InitializeElementTemplate()
		{
			var attr = UIWidgetPooledAttribute.GetAttribute(typeof(TComponent));
			// Without it no template is loaded, so IsReady stays false and OnLateUpdate never runs
			// RefreshList.
			if (attr != null)
			{
				base.InitializeElementTemplate();
			}
			else
			{
				PSLog.D(CommonLogCategories.UI, true)(PSLog.Format(CommonLogCategories.UI, "Failed to initialize element template for ScrollListPooled. Pooled list item require an UIWidgetPooledAttribute!"));
			}
		}
	}
}
