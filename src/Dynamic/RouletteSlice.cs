/*
 * One roulette slice that shows its id and colors its sprite by state, with selected taking
 * priority over current and current over normal. Init finds the label, the sprite and the knob
 * child named after the slice id, then draws the slice. Every state change goes through
 * UpdateSlice. Subclasses can override the label text, the color choice, the reset and the
 * OnSelected hook.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class RouletteSlice : Node
    {
		protected Roulette roulette;
		protected RouletteKnob knob;
		protected tk2dTextMesh labelSlice;
		protected tk2dSprite spriteSlice;
		private tk2dTextMesh labelSlicePosition;

		public Color NormalColor = new Color32(144, 195, 212, 255);
		public Color CurrentColor = new Color32(195, 144, 212, 255);
		public Color SelectedColor = new Color32(161, 212, 144, 255);

		public int SliceId { get; private set; }
		public bool IsCurrent { get; private set; }
		public bool IsSelected { get; private set; }

		public virtual void Init(Roulette roulette, int id)
		{
			this.roulette = roulette;
			this.SliceId = id;
			this.labelSlice = GetChildLabel("LabelSlice");
			this.spriteSlice = GetComponent<tk2dSprite>();
			// The knob child is looked up by name, e.g. slice id 3 looks for "Knob3", and its
			// collisions start disabled.
			this.knob = GetChildWidget<RouletteKnob>(string.Format("Knob{0}", SliceId.ToString()));
			SetKnobCollision(false);
            // The position label is optional; when present it shows the id but stays hidden until
            // ShowPosition(true).
            this.labelSlicePosition = GetChildLabel("LabelSlicePosition");
            if(this.labelSlicePosition)
            {
                this.labelSlicePosition.text = SliceId.ToString();
                this.labelSlicePosition.SetActive(false);
            }
			UpdateSlice();
		}

        public void ShowPosition(bool show)
        {
            if (this.labelSlicePosition)
            {
                this.labelSlicePosition.SetActive(show);
            }
        }

		public virtual void ResetSlice()
		{
			this.IsCurrent = false;
			this.IsSelected = false;
			UpdateSlice();
		}

		public void SetCurrent(bool isCurrent)
		{
			this.IsCurrent = isCurrent;
			UpdateSlice();
		}

		/// <summary>
		/// Selection is one-way here; only ResetSlice clears it, along with the current flag.
		/// </summary>
		public void SetSelected()
		{
			this.IsSelected = true;
			UpdateSlice();
			OnSelected();
		}

		protected virtual void UpdateSlice()
		{
			// Label and sprite are each optional; a missing one is skipped.
			if (this.labelSlice != null)
			{
				this.labelSlice.text = GetLabelText();
			}
			if (this.spriteSlice != null)
			{
				this.spriteSlice.color = GetSliceColor();
			}
		}

		protected virtual Color GetSliceColor()
		{
			return IsSelected ? SelectedColor : (IsCurrent ? CurrentColor : NormalColor);
		}

		protected virtual string GetLabelText()
		{
			return SliceId.ToString();
		}

		public virtual void OnSelected()
		{

		}

		public void SetKnobCollision(bool enable)
		{
			this.knob.Map((k) => { k.SetCollisions(enable); });
		}
	}
}
