using TaldaRio.Extensions;
using UnityEngine;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
	/// <summary>
	/// Abstract implementation of a ScrollList element
	/// </summary>
	/// <typeparam name="TData">The expected data provider's data type</typeparam>
	public class ScrollListElement<TData> : UIWidget, IListElementView, GameObjectPool.IPooledGameObject
	where TData : IDataProvider
	{
		private bool needsUpdate;
		private int _currentVisibilityState = -1;

		/// <summary>
		/// Gets the specialized data provider
		/// </summary>
		public TData Data { get; private set; }
		
		/// <summary>
		/// Last received visibility state. If -1 it was never updated
		/// </summary>
		protected int currentVisibilityState
		{
			get { return _currentVisibilityState; }
			private set { _currentVisibilityState = value; }
		}

		protected override void UpdateProvider(IDataProvider provider)
		{
			base.UpdateProvider(provider);

			Data = (TData)Provider;
			needsUpdate = true;
		}

		protected override bool CanUpdateElements()
		{
			return currentVisibilityState != -1 && currentVisibilityState != (int)VisibilityRangeType.Invisible && base.CanUpdateElements();
		}

		protected override void UpdateElements()
		{
			needsUpdate = false;
			base.UpdateElements();
		}

		/// <inheritdoc />
		public virtual void OnVisibilityUpdated(VisibilityRangeType visibility)
		{
			this.SetActive(visibility != VisibilityRangeType.Invisible);

			// Start updating is only required if we are getting into the visibility range (Near or Visible) and we have some data to show
			if ((currentVisibilityState == -1 && visibility != VisibilityRangeType.Invisible) || // From hide to visible/near for the first time
				(currentVisibilityState == (int)VisibilityRangeType.Invisible && visibility != VisibilityRangeType.Invisible)) // From hide to visible/near
			{
				// Do we need an update?
				if (needsUpdate || CheckProviderChanged(Provider))
				{
					UpdateElements();
				}
			}

			currentVisibilityState = (int)visibility;
		}

		/// <inheritdoc />
		public virtual void OnRequested() { }

		/// <inheritdoc />
		public virtual void OnReturned() { }

	}
}
