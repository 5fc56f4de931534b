namespace TaldaRio.UI
{
	public static partial class UITypes
	{
		/// <summary>Marks the UI widgets built from templates (UIWidget).</summary>
		public interface IUIWidget
		{
		}
	}
}
