using static TaldaRio.UI.UITypes;

namespace TaldaRio.UI
{
	/// <summary>
	/// Abstract implementation of a ScrollList element
	/// </summary>
	/// <typeparam name="TData">The expected data provider's data type</typeparam>
	public class ScrollListPooledElement<TData> : ScrollListElement<TData>
	where TData : IDataProvider
	{
		/// <inheritdoc />
		public override void OnVisibilityUpdated(VisibilityRangeType visibility)
		{
			base.OnVisibilityUpdated(visibility);
		}
	}
}
