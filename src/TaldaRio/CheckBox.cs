using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// A Button that toggles its checked state on each touch (before OnTouched fires) and shows
	/// its check mark (child "CheckMark" unless set) while checked.
	/// </summary>
	public class CheckBox : Button
	{
		[Header("CheckBox")]
		public bool Checked;
		public GameObject CheckMark;

		protected override void OnAwake()
		{
			base.OnAwake();

			if (CheckMark == null)
			{
				CheckMark = GetChildGameObject("CheckMark");
			}

			UpdateCheckMark();
		}

		public bool IsChecked()
		{
			return Checked;
		}

		public void SetChecked(bool value, bool animate = true)
		{
			if (value)
			{
				Check(animate);
			}
			else
			{
				Uncheck(animate);
			}
		}

		public virtual void Check(bool animate = true)
		{
			Checked = true;
			UpdateCheckMark();
		}

		public virtual void Uncheck(bool animate = true)
		{
			Checked = false;
			UpdateCheckMark();
		}

		public virtual void ToggleChecked()
		{
			SetChecked(!Checked);
		}

		protected override void NotifyTouched()
		{
			ToggleChecked();
			base.NotifyTouched();
		}

		private void UpdateCheckMark()
		{
			if (CheckMark != null)
			{
				CheckMark.SetActive(Checked);
			}
		}
	}
}
