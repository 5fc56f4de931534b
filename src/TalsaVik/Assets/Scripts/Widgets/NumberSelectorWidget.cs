/*
 * Offers a number as a row of digit pickers, one per decimal digit of the larger absolute bound of
 * an interval, each listing 0 to 9. Value combines the picked digits, with the first button as
 * most significant, and caches the result until a picker change marks it dirty. A change is
 * accepted only while the new Value lies inside the interval. CreateWidget instantiates the widget
 * and calls Init, which stores the interval and builds the pickers.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;
using UITypes = TaldaRio.UI.UITypes;

namespace TaldaRio.UI.Widgets
{
  using System;
  using UnityEngine;
  using GridLayout = TaldaRio.GridLayout;


	[UIWidget("UICoreLib", "Common")]	
	public class NumberSelectorWidget : UIWidget
	{
		#region fields
		//==================================================================================================================
		[Header("Setup")]
		public OptionButton Template;
		public Transform Content;

		/// <summary>
		/// Set by Init and by every picker change; the next Value read then recomputes.
		/// </summary>
		private bool isValueDirty;
		private int value;
		private Interval<int> interval;
		private List<OptionButton> optionButtons = new List<OptionButton>();
		#endregion


		//==================================================================================================================
		#region properties
		//==================================================================================================================
		public int Value
		{
			get
			{
				if (isValueDirty)
				{
					value = 0;
					for (int i = 0; i < optionButtons.Count; i++)
					{
					// Button i weighs 10 to the power count-1-i, so digits 3, 0, 7 give 300 + 0 +
					// 7 = 307.
					int potenþa = optionButtons.Count-1-i;
					value += (int)Mathf.Pow(10f, potenþa)*(int)optionButtons[i].SlelectedItem.GetValue();
					}
					isValueDirty = false;
				}	

				return value;
			}
		}
		public bool IsValid
		{
			get
			{
				// Needs the interval stored by Init.
				return interval.Contains(Value);
			}
		}
		#endregion


		//==================================================================================================================
		#region methods
		//==================================================================================================================
		#region class methods
		public static void CreateWidget(Interval<int> interval,Action<NumberSelectorWidget> onCreated, Transform parent = null, string customName = null, bool async = true)
		{
			UIWidget.InstantiateWidget<NumberSelectorWidget>(widget =>
			{
				if (widget != null)
				{
					widget.Init(interval);
				}
				// Called even when instantiation yields null, so callers must check the widget.
				onCreated(widget);
			}, parent, customName, async);
		}
		#endregion

		public void Init(Interval<int> interval)
		{
			this.interval = interval;
			SetupTemplate();
			isValueDirty = true;
		}

		private void SetupTemplate()
		{
			// Without Template or Content no pickers are built and Value stays 0.
			if (Template == null)
			{
				PSLog.E(CommonLogCategories.UI, true)(PSLog.Format(CommonLogCategories.UI, "NumberSelector missing it's Template!"));
				return;
			}
			if (Content == null)
			{
				PSLog.E(CommonLogCategories.UI, true)(PSLog.Format(CommonLogCategories.UI, "NumberSelector missing it's Content!"));
				return;
			}

			// Pickers cover the larger absolute bound, and the sign plays no part.
			int digits = MathUtils.Digits(Mathf.Max(Mathf.Abs(interval.Min), Mathf.Abs(interval.Max)));

			if (digits  > 0)
			{
				for (int i = 0; i < digits; i++)
				{
					OptionButton item = Instantiate(Template.gameObject).GetComponent<OptionButton>();
					item.name = string.Format("number_{0}", i);
					item.SetActive(true);
					optionButtons.Add(item);
					// Appended in index order, so the first child is the most significant digit.
					Content.AppendChild(item.gameObject);

					InitOptionButton(i,item);
				}

				GridLayout gridLayout = Content.GetOrAddComponent<GridLayout>();
				// apply preset
				gridLayout.Mode = UITypes.ScrollDirection.Horizontal;

				// customization
				gridLayout.RowOrientation = GridLayout.Orientation.Vertical;
				// layout
				gridLayout.LayoutLater();
			}
		}

		private void InitOptionButton(int index,OptionButton item)
		{
			for (int x = 0; x< 10; x++)
			{
				// The flag is true only for the number equal to index+1, so picker 0 flags 1 and
				// picker 1 flags 2.
				item.Add(new NumberOptionItem() { Number = x}, x == index+1);
			}

			item.OnValidateChanged += (i, optionItem) =>
			{
					// Marked dirty before IsValid so that Value is recomputed from the current
					// picks.
					isValueDirty = true;
					if (IsValid)
					{
						return true;
					}
					else
					{
						// Reading Value inside IsValid cleared the flag; setting it again forces a
						// recompute on the next read after a rejected change.
						isValueDirty = true;
						return false;
					}
			};
		}
		#endregion

		#region Nested Types

		class NumberOptionItem : OptionButton.IOptionItem
		{
			public int Number;
			
			public string GetLabel()
			{
				return Number.ToString();
			}
			public object GetValue()
			{
				return Number;
			}
		}
		#endregion
	}
}
