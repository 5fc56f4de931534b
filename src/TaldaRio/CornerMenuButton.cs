namespace TaldaRio
{
	/// <summary>A button of the scene's corner menu: it takes touches only while the menu is expanded.</summary>
	public class CornerMenuButton : Button
	{
		public virtual void OnCornerMenuExpand(bool expand)
		{
			HasInput = expand;

			if (!expand)
			{
				UnTouch();
			}
		}
	}
}
