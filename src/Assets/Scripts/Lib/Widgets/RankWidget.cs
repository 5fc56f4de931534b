/*
 * Holds a float position between MinValue and MaxValue, which the left and right child buttons
 * move by Step, wrapping to the other end when the position is already at that bound. Every change
 * goes through UpdateValue. It maps the old and new positions to long values, lets
 * OnPreValueChanged veto the change, raises OnValueChanged, and then stores the position,
 * refreshes the label and enables or disables each button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class RankWidget : Widget 
	{
		#region Delegates
		public delegate void OnValueChangedDelegate(long oldValue, long newValue);
		public event OnValueChangedDelegate OnValueChanged;
		
		public delegate bool OnPreValueChangedDelegate(long oldValue, long newValue);
		public event OnPreValueChangedDelegate OnPreValueChanged;
		#endregion
		
		#region Properties
		
		public bool CycleRight = false;
		public bool CycleLeft = false;
		
		public float MaxValue = 1.0f;
		public float MinValue = 0.0f;
		public float Step = 1.0f;
		
		public bool EnableOnAwake = true;
		
		public Button ButtonLeft { get; private set;}
		public Button ButtonRight { get; private set;}
		public tk2dTextMesh LabelValue { get; private set;}
		private float value = 0;
		
		public List<int> ValuesArray;

		#endregion
		
		#region Widget Lifecycle
		protected override void OnAwake() {
			base.OnAwake ();
			
			// NullChain wires OnTouched only when the child button is found; a missing button
			// leaves the property null.
			ButtonLeft = GetChildButton("ButtonLeft").NullChain(b => { b.OnTouched = _ => OnLeftButtonClicked(); return b; });
			ButtonRight = GetChildButton("ButtonRight").NullChain(b => { b.OnTouched = _ => OnRightButtonClicked(); return b; });
			LabelValue = GetChildLabel("LabelValue");

			// GetRealValue reads ValuesArray.Count, so the list must exist before any update.
			if (ValuesArray == null) ValuesArray = new List<int> ();
		}
		#endregion
		
		#region CallbackHandlers
		void OnLeftButtonClicked() {
			// At or below MinValue the click wraps to MaxValue instead of stepping.
			if (value > MinValue) {
				UpdateValue(Math.Max(value - Step, MinValue));
			}else{
				UpdateValue(MaxValue);
			}
		}
		
		void OnRightButtonClicked() {
			if (value < MaxValue) {
				UpdateValue(Math.Min(value + Step, MaxValue));
			}else{
				UpdateValue(MinValue);
			}
		}
		#endregion
		
		#region Proprietary Methods

		public void UpdateValue(float newValue) {
			// An unchanged position does nothing, so no events fire.
			if (newValue != value) {
				//get the values
				var oldval = GetRealValue(value);
				var newval = GetRealValue(newValue);
			// A false from the pre-change handler cancels the update. The position is stored only
			// after OnValueChanged, so handlers calling GetValue still see the old value.
			if (OnPreValueChanged != null && !OnPreValueChanged(oldval, newval) )return;
			if (OnValueChanged != null)OnValueChanged(oldval, newval);
			value = newValue;
			LabelValue.text = GetRealValue(value).ToStringLocale();
			UpdateNavigationButtons();
			}
		}
		
		void UpdateNavigationButtons() {
			if (!CycleLeft) {
				ButtonLeft.Enable(value > MinValue);
			}else{
				ButtonLeft.Enable(true);
			}
			
			if (!CycleRight) {
				ButtonRight.Enable(value < MaxValue);
			}else{
				ButtonRight.Enable(true);
			}
		}
		
		/// <summary>
		/// With ValuesArray [10, 25, 50], position 1 gives 25, while position 3 gives 3 because the
		/// list has no index 3.
		/// </summary>
		public long GetRealValue(float value){

			//if the value is on the array return that..
			//if we have several items in the array this means we jump from one item to another
			//otherwise this is just one incrementing/decrementing value
			if ((float)ValuesArray.Count > value) {
				return ValuesArray[(int)value] ;
			}

			//otherwise cast it to int and move along :)
			return (long) value;
		}

		/* returns the actual value, using the current floaty value */
		public long GetValue() {
			return GetRealValue (this.value);
		}
		
		public void EnableButtons() {
			UpdateNavigationButtons();
		}
		
		public void DisableButtons() {
			ButtonLeft.Disable();
			ButtonRight.Disable();
		}
		#endregion
	}
}
