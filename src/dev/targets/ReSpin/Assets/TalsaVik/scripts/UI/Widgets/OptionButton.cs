/*
 * Keeps an ordered list of option items and shows one selected item at a time. The left and right
 * child buttons step through the items, and a confirm press is reported through OnSubmit. Every
 * list change or selection passes through UpdateOptionButton, which pulls SelectedIndex back into
 * range, writes the item's label and sets the arrow buttons' enabled state. Selection changes go
 * through Select, where OnValidateChanged handlers can veto a change before OnChanged fires.
 */
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    public class OptionButton : Widget
    {
        /// <summary>
        /// Supplies the value and display text of one entry; GetLabel is what appears in
        /// LabelValue.
        /// </summary>
        public interface IOptionItem
        {
            object GetValue();
            string GetLabel();
        }

        public delegate void OnItemChangedDelegate(int index, IOptionItem item);
        public delegate bool OnItemValidateChangedDelegate(int index, IOptionItem item);
        public delegate void OnSubmitDelegate(int index, IOptionItem item);
        /// <summary>
        /// Select calls each handler in the invocation list in turn, and the first one returning
        /// false rejects the change.
        /// </summary>
        public OnItemValidateChangedDelegate OnValidateChanged;
        public OnItemChangedDelegate OnChanged;
        public OnSubmitDelegate OnSubmit;
        /// <summary>
        /// When false, the arrow buttons are disabled at the ends of the list instead of being left
        /// enabled.
        /// </summary>
        public bool Cycle = true;
        public bool EnableOnAwake = true;
        /// <summary>
        /// A negative value starts with no explicit selection.
        /// </summary>
        public int DefaultIndex = -1;

        public bool IsEnabled
        {
            get;
            private set;
        }
        public Button ButtonSubmit
        {
            get;
            private set;
        }
        public Button ButtonLeft
        {
            get;
            private set;
        }
        public Button ButtonRight
        {
            get;
            private set;
        }
        public tk2dTextMesh LabelValue
        {
            get;
            private set;
        }
        public int SelectedIndex
        {
            get;
            private set;
        }
        /// <summary>
        /// Returns null instead of throwing when SelectedIndex is outside the list, for example
        /// while the list is empty or after Clear sets the index to -1.
        /// </summary>
        public IOptionItem SlelectedItem
        {
            get
            {
                return SelectedIndex < 0 || SelectedIndex >= options.Count ? null : options[SelectedIndex];
            }
        }
        private List<IOptionItem> options = new List<IOptionItem>();

        protected override void OnAwake()
        {
            base.OnAwake();

            PropagateTouch = true;
            PropagateTouchPassThrough = true;

            // Each found child button's touch goes to a private handler, which ignores it while
            // IsEnabled is false.
            ButtonLeft = GetChildButton("ButtonLeft").NullChain(b =>
            {
                b.OnTouched = _ =>
                {
                    OnLeftButtonClicked();
                };
                return b;
            });
            ButtonRight = GetChildButton("ButtonRight").NullChain(b =>
            {
                b.OnTouched = _ =>
                {
                    OnRightButtonClicked();
                };
                return b;
            });
            ButtonSubmit = GetChildButton("ButtonSubmit").NullChain(b =>
            {
                b.OnTouched = _ =>
                {
                    OnSumitButtonClicked();
                };
                return b;
            });
            LabelValue = GetChildLabel("LabelValue");
            
            // Runs before the selection update, so UpdateNavigationButtons, called last, decides
            // the final enabled state of the arrow buttons.
            Enable(EnableOnAwake);

            SelectedIndex = DefaultIndex;
            if (DefaultIndex >= 0)
                Select(DefaultIndex);
            else
                UpdateOptionButton();
        }

        /// <summary>
        /// Enables or disabled the option button based on  the passed in variable.
        /// </summary>
        /// <param name="enable">The value to set enable state to.</param>
        public virtual void Enable(bool enable)
        {
            IsEnabled = enable;

            // Child buttons not found in OnAwake stay null and are skipped here and in
            // UpdateNavigationButtons.
            if (ButtonLeft != null)
                ButtonLeft.Enable(IsEnabled);

            if (ButtonRight != null)
                ButtonRight.Enable(IsEnabled);

            if (ButtonSubmit != null)
                ButtonSubmit.Enable(IsEnabled);
        }

        public void Add(IOptionItem value,bool select)
        {
            options.Add(value);
            // With select, the new item becomes current through Select, so validators and
            // OnChanged run; otherwise only the display is refreshed.
            if(select)
              Select(options.Count-1);
            else
              UpdateOptionButton();
        }
        public void AddRange(IEnumerable<IOptionItem> values)
        {
            options.AddRange(values);
            UpdateOptionButton();
        }
        public void Clear()
        {
            // Does not call UpdateOptionButton, so the label keeps its last text until the next
            // change.
            options.Clear();
            SelectedIndex = -1;
        }

        public bool Contains(IOptionItem value)
        {
            return options.Contains(value);
        }

        public int IndexOf(IOptionItem value)
        {
            return options.IndexOf(value);
        }

        public void Insert(int index, IOptionItem  value,bool select)
        {
            options.Insert(index, value);
            if(select)
              Select(index);
            else
              UpdateOptionButton();
        }
        
        /// <summary>
        /// Items after the removed one shift down while SelectedIndex stays the same, so that index
        /// then shows the following item. With 3 items and index 2 selected, removing any item
        /// leaves index 2 out of range, and UpdateOptionButton replaces it through Utils.Mod.
        /// </summary>
        public bool Remove(IOptionItem value)
        {
            var result =  options.Remove(value);

            if(result)
                UpdateOptionButton();

            return result;
        }

        public bool RemoveAt(int index)
        {
            // An out-of-range index returns false instead of letting List.RemoveAt throw.
            if(index >= 0 && index < options.Count)
            {
                options.RemoveAt(index);
                UpdateOptionButton();
                return true;
            }
            return false;
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)options).CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return options.GetEnumerator();
        }

        void OnLeftButtonClicked()
        {
            // Moves by one without checking bounds; an index of -1 or options.Count is passed on
            // and brought back by SanitizeIndex.
            if(IsEnabled)
              Select(SelectedIndex-1);
        }

        void OnRightButtonClicked()
        {
            if(IsEnabled)
              Select(SelectedIndex+1);
        }
        void OnSumitButtonClicked()
        {
            // The current item may be null when nothing valid is selected, and handlers receive it
            // as is.
            if(IsEnabled && ButtonSubmit != null)
            {
                if(OnSubmit != null)
                    OnSubmit.Invoke(SelectedIndex,SlelectedItem);
            }
        }

        public void Select(int index)
        {
            // Asking for the index already selected does nothing, so no validator or OnChanged
            // call happens.
            if(index != SelectedIndex)
            {
                var oldValue = SelectedIndex;
                SelectedIndex = index;

                if(OnValidateChanged != null)
                {
                    // Validators see the sanitized index and its item, not the raw requested
                    // value.
                    SanitizeIndex();
                    foreach (OnItemValidateChangedDelegate handler in OnValidateChanged.GetInvocationList())
                    {
                        if(!handler(SelectedIndex,SlelectedItem))
                        {
                           // A rejected change restores the previous index and returns before the
                           // label, arrows or OnChanged are touched.
                           SelectedIndex = oldValue;
                           SanitizeIndex();
                           return;
                        }
                    }
                }
                
                // This also sanitizes when no validator ran, so OnChanged receives the index as
                // left by SanitizeIndex.
                UpdateOptionButton();

                if(OnChanged != null)
                    OnChanged.Invoke(SelectedIndex,SlelectedItem);
            }
        }

        void SanitizeIndex()
        {
             // Indices from 0 to Count-1 are kept. Any other, such as -1 or Count, is replaced by
             // Utils.Mod of the index and the option count.
             SelectedIndex = SelectedIndex >= 0 && SelectedIndex < options.Count ? SelectedIndex : Utils.Mod(SelectedIndex,options.Count);
        }

        private void UpdateOptionButton()
        {
            SanitizeIndex();
            UpdateOption();
            UpdateNavigationButtons();
        }

        void UpdateOption()
        {
            // With no selected item the label keeps its previous text.
            if (LabelValue != null && SlelectedItem != null)
                LabelValue.text = SlelectedItem.GetLabel();
        }

        void UpdateNavigationButtons()
        {
            if (!Cycle)
            {
                // Without Cycle and with 3 options: at index 0 left is disabled and right enabled;
                // at index 2 left is enabled and right disabled.
                if (ButtonLeft != null)
                    ButtonLeft.Enable(SelectedIndex > 0);
                if (ButtonRight != null)
                    ButtonRight.Enable(SelectedIndex >= 0 && SelectedIndex < options.Count-1);
            }
            else
            {
                if (ButtonLeft != null)
                    ButtonLeft.Enable(true);
                if (ButtonRight != null)
                    ButtonRight.Enable(true);
            }
        }
    }
}
