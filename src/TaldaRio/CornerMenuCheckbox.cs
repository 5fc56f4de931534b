namespace TaldaRio
{
	/// <summary>A check box of the scene's corner menu: it takes touches only while the menu is expanded.</summary>
	public class CornerMenuCheckbox : CheckBox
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
