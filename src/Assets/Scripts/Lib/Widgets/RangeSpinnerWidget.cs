/*
 * A left/right stepper over the Values array. Each button press asks GetNextPosibleStep for a
 * target index. TryUpdateValue then checks bounds and the optional NewValueValidator, stores the
 * index, refreshes both buttons' enabled state, writes the value to the label and raises
 * OnValueChanged. Wrapping past either end is opt-in per direction, and values the validator
 * rejects are skipped by jumping to an accepted index searched from the bottom or the top. Init
 * wires the child buttons and label by name and runs only once.
 */
using TaldaRio.Extensions;


namespace TaldaRio
{
	public class RangeSpinnerWidget : Widget 
	{
		#region Delegates
		public delegate void OnValueChangedDelegate(long newValue);
		public event OnValueChangedDelegate OnValueChanged;
		
		
		public delegate bool NewValueValidatorDelegate(long newValue);
		/// <summary>
		/// When set, any value it returns false for is never selected and is passed over by the
		/// step searches.
		/// </summary>
		public event NewValueValidatorDelegate NewValueValidator;
		#endregion
		
		#region Properties
		public bool CycleRight = false;
		public bool CycleLeft = false;
		
		public int[] Values = new int[0];
		
		public Button ButtonLeft { get; private set;}
		public Button ButtonRight { get; private set;}
		public tk2dTextMesh LabelValue { get; private set;}

		/// <summary>
		/// These read the last and first entries of Values, so they equal the maximum and minimum
		/// only if Values is sorted in ascending order.
		/// </summary>
		public int MaxValue { get { return Values[Values.Length-1]; } }
		public int MinValue { get { return Values[0]; } }
		
		/// <summary>
		/// Returns 0 for an empty Values array instead of indexing into it.
		/// </summary>
		public int CurrentValue { get { return Values.Length > 0 ? Values[CurrentValueIndex] : 0; } }
		public int CurrentValueIndex { get; private set; }
		
		private bool inited;
		
		#endregion
		
		#region Widget Lifecycle
		protected override void OnAwake()
		{
			base.OnAwake();
			Init();
		}
		
		private void Init()
		{
			if (inited)
				return;
			
			ButtonLeft = GetChildButton("ButtonLeft").Map<Button>(b => b.OnTouched = _ => {
				TryUpdateValue(false);
			});
			
			ButtonRight = GetChildButton("ButtonRight").Map<Button>(b => b.OnTouched = _ => {
				TryUpdateValue(true);
			});

			LabelValue = GetChildLabel("LabelValue");

			inited = true;
			CurrentValueIndex = 0;
			
			PropagateTouch = true;
			PropagateTouchPassThrough = true;
		}
		#endregion

		/* update to the next possible step */
		public bool TryUpdateValue(bool right)
		{
			int nextStep = GetNextPosibleStep(right);
			return TryUpdateValue(nextStep);
		}

		public bool TryUpdateValue(int newIndex)
		{
			/* bounds check */
			if (newIndex < 0 || newIndex >= Values.Length)
				return false;
			
			/* check for validators */
			var newValue = Values[newIndex]; 
			// The validator is consulted before any state changes, so a rejection leaves the
			// index, the buttons and the label untouched.
			if (NewValueValidator != null && !NewValueValidator(newValue))
				return false;

			/* update the backend */
			CurrentValueIndex = newIndex;
			
			/* fetch positions */
			FetchNavigationButtonState(false);
			// Both buttons are refreshed after the index changes, because their enabled state
			// depends on CurrentValueIndex.
			FetchNavigationButtonState(true);

			/* update ui */
			LabelValue.text = newValue.ToStringLocale();
			
			OnValueChanged.Map( deleg => deleg(newValue) );
			
			return true;
		}

		/* iterate until we cant no more! */
		public void TryUpdateMaxPossibleValue()
		{
			// The loop bound only caps the number of attempts. Each TryUpdateValue(true) steps
			// from the current index, and the loop ends at the first refused step; with CycleRight
			// on, a step at the end can wrap back to the bottom.
			for (int i = CurrentValueIndex;i<Values.Length;i++)
			{
				/* stop when no further update is possible */
				if (!TryUpdateValue(true))
					break;
			}
		}

		public void TryEnableButtons()
		{
			FetchNavigationButtonState(false);
			FetchNavigationButtonState(true);
		}
		
		public void DisableButtons()
		{
			ButtonLeft.Disable();
			ButtonRight.Disable();
		}

		private void FetchNavigationButtonState(bool right)
		{
			int nextStep = GetNextPosibleStep(right);
			var deleg = right ? ButtonRight : ButtonLeft;
			
			// A button is enabled only when a step would actually move: the same index means it is
			// blocked at an end without cycling, and -1 means no accepted value was found.
			var enabled = (nextStep != CurrentValueIndex) && (nextStep != -1);
			deleg.Enable(enabled);
		}
		
		private int FindFirstPossibleFromBottom()
		{
			
			for(int i=0;i<Values.Length;i++)
			{
				var newValue = Values[i];

				if (NewValueValidator != null && !NewValueValidator(newValue))
					continue;
				
				return i;
			}
			
			return -1;
		}
		
		private int FindFirstPossibleFromTop()
		{
			// The search stops before index 0, so this returns an index of 1 or above, or -1.
			for(int i=Values.Length-1;i>0 ;i--)
			{
				var newValue = Values[i];
				if (NewValueValidator != null && !NewValueValidator(newValue))
					continue;
				
				return i;
			}
			
			return -1;
		}
		
		private int GetNextPosibleStep(bool right)
		{
			var dir = !right ? -1 : 1;
			var nextIndex = CurrentValueIndex + dir;

			int next;
			
			//check cap
			if (right && nextIndex >= Values.Length) {
				
				if (!CycleRight)
					//nope
					return CurrentValueIndex;
				
				next = FindFirstPossibleFromBottom();
				return next == -1 ? Values.Length-1: next;
			} else if (!right && nextIndex < 0) {
				
				if (!CycleLeft)
					return CurrentValueIndex;
				
				next = FindFirstPossibleFromTop();
				return next == -1 ? 0 : next;	
			}
			
			var newValue = Values[nextIndex]; 
			if (NewValueValidator != null && !NewValueValidator(newValue))
				return !right ? FindFirstPossibleFromBottom() : FindFirstPossibleFromTop();
			
			return nextIndex;
		}
	}
}
