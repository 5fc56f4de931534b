/*
 * Scrolls a Content transform inside a View in response to touch drags, programmatic moves and
 * per-frame inertia. A touch that moves past the drag threshold starts a drag, and DoDrag then
 * places the content at its start position plus the total finger travel. CalculateOffset clamps or
 * softens positions that would leave the view. OnLateUpdate runs every frame: it refreshes bounds,
 * advances auto-moves started by MoveTo, springs elastic overshoot back or slides with decaying
 * drag speed, and calls NotifyPositionChanged whenever content or bounds changed. A static
 * currentScrollingRegion shared by every ScrollRegion lets UniqueScroll stop two regions from
 * dragging at once, and bounds are cached once per frame unless a move forces a refresh.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;
using static TaldaRio.UI.UITypes;
using Object = UnityEngine.Object;

namespace TaldaRio.UI
{
	/// <summary>
	/// Class responsible for defining a scrollable region
	/// </summary>
	[DisallowMultipleComponent]
	public abstract class ScrollRegion : UIWidget
	{
		public Action<ScrollRegion, Vector2> OnPositionChanged;
		/// <summary>
		/// Raised at the start of every DoDrag with the raw touch position, even when the drag is
		/// then cancelled by an auto-move.
		/// </summary>
		public Action<ScrollRegion, Vector2> OnDrag;
		/// <summary>
		/// Raised from every OnTouchEnded, including the calls made internally when the finger
		/// leaves bounds or a drag interrupts an auto-move.
		/// </summary>
		public Action<ScrollRegion, Vector2> OnEndDrag;
		
		[SerializeField]
		[Tooltip("Defines how the scroll region limits its movement")]
		public ScrollLimitType Limit = ScrollLimitType.Clamped;
		
		[Header("ScrollRegion")]
		[Tooltip("Scrolling mode applied to the scroll zone")]
		public ScrollDirection Mode;

		/// <summary>
		/// Per-second decay factor for dragSpeed (speed *= DragSlowdown^dTime), so 0.1 leaves a
		/// tenth of the speed after one second; zero or less turns off both inertia and drag-speed
		/// tracking.
		/// </summary>
		[Tooltip("Deceleration applied when releasing the region")]
		public float DragSlowdown = 0.1f;
		
		[Tooltip("Stop scrolling if the finger gets out of bounds")]
		public bool StopIfOutOfBounds = false;
		
		/// <summary>
		/// Smooth time in seconds passed to Mathf.SmoothDamp when elastic content springs back.
		/// </summary>
		[Tooltip("Defines how elastic the scroll content is")]
		public float Elasticity = 0.1f;
		[Tooltip("Defines how elastic the drag is")]
		public float ElasticCoeficient = 0.55f;

		[Tooltip("Defines the start and end boundaries")]
		public Transform View;
		[Tooltip("Defines the scroll boundaries")]
		public Transform ScrollView;
		/// <summary>
		/// Recomputed from ViewRect, not ScrollViewRect, by UpdateBounds.
		/// </summary>
		[HideInInspector]
		public Bounds ViewBounds;

		[Tooltip("Defines the root transform of the content that will get scrolled")]
		public Transform Content;
		/// <summary>
		/// After UpdateBounds this is never smaller than ViewBounds on either axis, so content that
		/// fits reports exactly the view size.
		/// </summary>
		[HideInInspector]
		public Bounds ContentBounds;

		/// <summary>
		/// Alpha also grows with 1/distance, so a move takes distance * AutoMoveDuration seconds: a
		/// move of 0.5 in normalized position takes half this value.
		/// </summary>
		[Tooltip("Defines the time the region will scroll when auto-moving to a given position")]
		public float AutoMoveDuration = 1f;

		[Tooltip("The easing function we use when auto-moving")]
		public Tweener.EasingFunction AutoMoveFunction = Tweener.EasingFunction.Circ;

		[Tooltip("Decides if use or not the project settings ease configuration")]
		public bool UseProjectSettingsConfig = false;

		[Tooltip("Can only scroll if the region is the unique region that is scrolling")]
		public bool UniqueScroll = true;
		[Tooltip("If true the scroll region has its drag behaviour enabled")]
		public bool DragEnabled = true;

		/// <summary>
		/// Serves both as the change-detection snapshot and as the previous position for drag-speed
		/// estimation.
		/// </summary>
		private Vector2 lastContentPosition;

		/// <summary>
		/// Static, so one claim is shared by every ScrollRegion; set on the first drag frame when
		/// free and cleared when the owning region's touch ends.
		/// </summary>
		private static ScrollRegion currentScrollingRegion;
		private InputData lastTouchPosition;

		/// <summary>
		/// DoDrag positions content from total travel since this point instead of summing per-move
		/// deltas.
		/// </summary>
		private Vector2 touchStartLocalCursor = Vector2.zero;
		private Vector2 contentStartPosition = Vector2.zero;
		private Vector2 dragSpeed;
		private Vector2 displacement;
		/// <summary>
		/// Per-axis auto-move progress indexed by (int)Axis2D: -1 means idle, values in [0,1) mean
		/// moving.
		/// </summary>
		private float[] moveToAlpha = new float[2];
		private Vector2 moveToTarget = Vector2.zero;
		private Vector2 moveToStart = Vector2.zero;

		private Bounds lastContentBounds;
		private Bounds lastViewBounds;

		/// <summary>
		/// Reset at the start of each OnLateUpdate and set only when content has a non-zero size.
		/// </summary>
		private bool boundsUpdatedThisFrame;

		public AnchorTransform ViewRect { get; private set; }

		public AnchorTransform ScrollViewRect { get; private set; }

		public AnchorTransform ContentRect { get; private set; }
		
		private Vector2 DragSpeed { get { return dragSpeed; } }
		public bool IsMoving { get { return dragSpeed != Vector2.zero; } }
		public bool IsDragging { get; private set; }

		public Vector2 ScrollPosition
		{
			get { return new Vector2(ScrollPositionHorizontal, ScrollPositionVertical); }
			set
			{
				ScrollPositionHorizontal = value.x;
				ScrollPositionVertical = value.y;
			}
		}

		public float ScrollPositionHorizontal
		{
			get
			{
				UpdateBounds();
				// When content fits the view the result snaps to 0 or 1; otherwise e.g. content
				// -500..500 and view 0..200 give (0 + 500) / (1000 - 200) = 0.625.
				return ContentBounds.size.x <= ViewBounds.size.x
					? (ViewBounds.min.x > ContentBounds.min.x ? 1 : 0)
					: (ViewBounds.min.x - ContentBounds.min.x) / (ContentBounds.size.x - ViewBounds.size.x);
			}
			set { SetScrollPosition(value, Axis2D.X); }
		}

		public float ScrollPositionVertical
		{
			get
			{
				UpdateBounds();
				return ContentBounds.size.y <= ViewBounds.size.y
					? (ViewBounds.min.y > ContentBounds.min.y ? 1 : 0)
					: (ViewBounds.min.y - ContentBounds.min.y) / (ContentBounds.size.y - ViewBounds.size.y);
			}
			set { SetScrollPosition(value, Axis2D.Y); }
		}

		protected override void OnAwake()
		{
			base.OnAwake();

			AlwaysCaptureInput = true;

			InitializeScrollRegion();
			UpdateBounds();
			GameController.RegisterUpdateCallback(this, true);
		}

		protected override void OnReset()
		{
			base.OnReset();

			PropagateTouch = true;
			AlwaysCaptureInput = true;
		}

		protected virtual void InitializeScrollRegion()
		{
			// Each rect is taken from the assigned Transform first, then from a child
			// AnchorTransform with the matching name.
			if (View != null)
				ViewRect = View.GetOrAddComponent<AnchorTransform>();
			if (ViewRect == null)
				ViewRect = GetChildAnchorTransform("View");
			DebugUtils.Assert(ViewRect != null, "ScrollRegion requires a 'View' AnchorTransform to define it's viewable region");

			// ScrollView defaults to View, and its rect finally falls back to ViewRect, so hit
			// tests normally have a rect to use.
			if (ScrollView == null)
				ScrollView = View;
			if (ScrollView != null)
				ScrollViewRect = ScrollView.GetOrAddComponent<AnchorTransform>();
			if (ScrollViewRect == null)
				ScrollViewRect = GetChildAnchorTransform("ScrollView");
			if (ScrollViewRect == null)
				ScrollViewRect = ViewRect;
			DebugUtils.Assert(ScrollViewRect != null, "ScrollRegion requires a 'ScrollView' AnchorTransform to define it's scrollable region");

			if (Content != null)
				ContentRect = Content.GetOrAddComponent<AnchorTransform>();
			if (ContentRect == null)
				ContentRect = GetChildAnchorTransform("Content");
			DebugUtils.Assert(ContentRect != null, "ScrollRegion requires a 'Content' AnchorTransform to define the content");

			// Project-wide values replace the inspector ones only at initialization.
			if (UseProjectSettingsConfig)
			{
				AutoMoveDuration = BaseSettings<ProjectSettings>.GetInstance().GameStyleSettings.AutoMoveDuration;
				AutoMoveFunction = BaseSettings<ProjectSettings>.GetInstance().GameStyleSettings.AutoMoveFunction;
			}
		}

		protected virtual void NotifyPositionChanged()
		{
			if(OnPositionChanged != null)
				OnPositionChanged(this, ScrollPosition);
		}
		
		public override bool ContainsPoint(Vector2 point)
		{
			return ScrollViewRect != null ?
				ScrollViewRect.GetMaxBounds().Contains2D(point) :
				ViewRect.GetMaxBounds().Contains2D(point);
		}

		/// <summary>
		/// Checks for uniqueness
		/// </summary>
		/// <returns></returns>
		private bool CheckUnique()
		{
			// Passes when uniqueness is off, no region has claimed scrolling, or this region holds
			// the claim.
			return !UniqueScroll || currentScrollingRegion == null || currentScrollingRegion == this;
		}

		public override void OnTouchBegan(InputData input)
		{
			base.OnTouchBegan(input);

			if (IsEnabled && CheckUnique())
			{
				// A new touch halts inertia so a tap can stop a sliding list.
				if (dragSpeed != Vector2.zero)
					dragSpeed = Vector2.zero;

				MoveEventInside = true;
				lastTouchPosition = input;
				touchStartLocalCursor = input.TouchPos;
			}
		}

		/// <summary>
		/// Checks the conditions for processing a drag event for this on scroll region
		/// </summary>
		/// <param name="movement"></param>
		/// <returns></returns>
		protected virtual bool CanDrag(Vector2 movement)
		{
			return DragEnabled && CheckUnique() && movement.magnitude > ScreenUtils.GetDragThreshold(5);
		}

		public override void OnTouchMoved(InputData input)
		{
			base.OnTouchMoved(input);

			if (ContentRect == null ||
			    ((ScrollViewRect == null) && (ViewRect == null)))
				return;

			// Leaving the region ends the touch with the last sample taken inside it.
			if (StopIfOutOfBounds && !ContainsPoint(input.TouchPos))
			{
				OnTouchEnded(lastTouchPosition);
				return;
			}

			// Measured from the previous sample and cleared on the non-scrolling axis, so
			// cross-axis movement cannot start a drag.
			displacement = ClearAxis(input.TouchPos - lastTouchPosition.TouchPos);

			// After a drag starts the threshold is no longer checked, so small moves keep
			// dragging.
			if (IsDragging || CanDrag(displacement))
			{
				if (!IsDragging)
				{
					// First drag frame: remember where content started and cancel any auto-move so
					// it does not fight the finger.
					contentStartPosition = ContentRect.AnchoredPosition;
					IsDragging = true;
					StopMoveTo(Axis2D.X);
					StopMoveTo(Axis2D.Y);

					if (currentScrollingRegion == null)
						currentScrollingRegion = this;
				}

				DoDrag(input.TouchPos);
			}

			lastTouchPosition = input;
		}

		public override void OnTouchEnded(InputData input)
		{
			base.OnTouchEnded(input);

			MoveEventInside = false;
			IsDragging = false;

			// Uses the displacement of the final move sample; a claim held by another region also
			// zeroes the speed.
			if (DragEnabled && !CanDrag(displacement))
			{
				// If dragging an on scroll we don't want to leave a speed behind or do a last auto move
				dragSpeed = Vector2.zero;
			}

			if (currentScrollingRegion == this)
				currentScrollingRegion = null;

			if (OnEndDrag != null)
				OnEndDrag(this, input.TouchPos);
		}

		public float GetScrollPosition(Axis2D axis)
		{
			return axis == Axis2D.X ? ScrollPositionHorizontal : ScrollPositionVertical;
		}

		public void SetScrollPosition(float value, Axis2D axis)
		{
			UpdateBounds();

			// Skipped while content has no size, since the range cannot be computed.
			if (ContentBounds.size.sqrMagnitude > 0f)
			{
				int i = (int)axis;
				// Example: content 1000, view 200, value 0.5: max 800, target content min =
				// ViewBounds.min - 400, and newPosition shifts LocalPosition by the gap between
				// that and the current min.
				float max = ContentBounds.size[i] - ViewBounds.size[i];
				float delta = (ViewBounds.min[i] - (value * max));
				float newPosition = (this.ContentRect.LocalPosition[i] + delta) - ContentBounds.min[i];
				Vector3 localPosition = (Vector3)this.ContentRect.LocalPosition;
				// Sub-0.01 changes are ignored; a real change cancels inertia on that axis and
				// forces fresh bounds.
				if (Mathf.Abs((float)(localPosition[i] - newPosition)) > 0.01f)
				{
					localPosition[i] = newPosition;
					this.ContentRect.LocalPosition = (Vector2)localPosition;
					dragSpeed[i] = 0;
					UpdateBounds(true);
				}
			}
		}

		public Vector2 NormalizeLocalPosition(Vector2 position)
		{
			return new Vector2(
				NormalizeLocalPosition(position.x, Axis2D.X),
				NormalizeLocalPosition(position.y, Axis2D.Y)
				);
		}

		public float NormalizeLocalPosition(float position, Axis2D axis)
		{
			int i = (int)axis;
			float scroll = ContentBounds.size[i] - ViewBounds.size[i];

			// Returns 0 whenever content is not larger than the view on that axis.
			return scroll > 0f && ContentBounds.size[i] > 0f ?
				position / scroll + ContentRect.Pivot[i] :
				0;
		}

		/// <summary>
		/// Only axes scrolled by Mode are reported.
		/// </summary>
		public bool IsAutoMoving()
		{
			switch (Mode)
			{
				case ScrollDirection.Horizontal:
					return moveToAlpha[0] >= 0 && moveToAlpha[0] < 1;
				case ScrollDirection.Vertical:
					return moveToAlpha[1] >= 0 && moveToAlpha[1] < 1;
				case ScrollDirection.Free:
					return (moveToAlpha[0] >= 0 && moveToAlpha[0] < 1) ||
						(moveToAlpha[1] >= 0 && moveToAlpha[1] < 1);
				default:
					return false;
			}
		}

		public void MoveTo(Vector2 position)
		{
			switch (Mode)
			{
				case ScrollDirection.Horizontal:
					MoveTo(position.x, Axis2D.X);
					break;
				case ScrollDirection.Vertical:
					MoveTo(position.y, Axis2D.Y);
					break;
				case ScrollDirection.Free:
					MoveTo(position.x, Axis2D.X);
					MoveTo(position.y, Axis2D.Y);
					break;
			}
		}

		public void MoveTo(float value, Axis2D axis)
		{
			int index = (int)axis;

			// Start and target are normalized scroll positions; OnLateUpdate interpolates between
			// them.
			moveToStart[index] = GetScrollPosition(axis);
			moveToTarget[index] = value;
			moveToAlpha[index] = 0;

			HACK_UNTOUCH();
		}

		public void StopMoveTo(Axis2D axis)
		{
			StopMoveTo((int)axis);
		}

		private void StopMoveTo(int axis)
		{
			moveToAlpha[axis] = -1;
		}

		/// <summary>
		/// The update function for the scroll region
		/// </summary>
		protected override void OnLateUpdate()
		{
			// Cleared first so the UpdateBounds below recomputes for this frame.
			boundsUpdatedThisFrame = false;
			base.OnLateUpdate();

			// Unscaled time keeps scrolling responsive when Time.timeScale is 0.
			var dTime = Time.unscaledDeltaTime;

			// Update BOUNDS
			UpdateBounds();

			if (ContentBounds.size.sqrMagnitude > 0f)
			{
				// Offset with zero delta tells how far the content currently sits outside its
				// allowed range.
				var currentOffset = CalculateOffset(Vector2.zero);

				// Update MOVEMENT
				if (!IsDragging && (currentOffset != Vector2.zero || dragSpeed != Vector2.zero ||
					moveToAlpha[0] != -1 || moveToAlpha[1] != -1))
				{
					Vector2 pos = ContentRect.AnchoredPosition;

					foreach (var axis in Utils.GetValues<Axis2D>())
					{
						int i = (int)axis;
						// if moveTo axis is set we do autoMove!
						if (moveToAlpha[i] >= 0 && moveToAlpha[i] < 1)
						{
							float dist = Mathf.Abs(moveToStart[i] - moveToTarget[i]);
							if (dist > 0f)
							{
								// Update auto-movement
								moveToAlpha[i] +=
									(1 / dist) * (dTime / AutoMoveDuration);
								// SetScrollPosition moves the content directly and zeroes drag
								// speed on that axis.
								SetScrollPosition(Tweener.Lerp(moveToStart[i], moveToTarget[i],
										Tweener.EaseOut(AutoMoveFunction, Mathf.Clamp01(moveToAlpha[i]))),
									(Axis2D)i);
							}
							else
							{
								StopMoveTo(i);
							}
						}
						else if (Limit == ScrollLimitType.Elastic && currentOffset[i] != 0f)
						{
							// Elastically drag back
							float velocity = dragSpeed[i];
							// SmoothDamp writes its velocity back into dragSpeed so the spring
							// continues next frame.
							pos[i] = Mathf.SmoothDamp(ContentRect.AnchoredPosition[i],
								ContentRect.AnchoredPosition[i] + currentOffset[i], ref velocity,
								Elasticity, Mathf.Infinity, dTime);
							dragSpeed[i] = velocity;
							StopMoveTo(i);
						}
						else if (DragSlowdown > 0f)
						{
							// Exponential decay; under 1 unit per second the slide snaps to zero.
							dragSpeed[i] *= Mathf.Pow(DragSlowdown, dTime);
							if (Mathf.Abs(dragSpeed[i]) < 1f)
								dragSpeed[i] = 0; // stop sliding
							pos[i] += dragSpeed[i] * dTime;
							StopMoveTo(i);
						}
						else
						{
							// no boundary hit and no DragSlowdown - stop scrolling
							dragSpeed[i] = 0;
							StopMoveTo(i);
						}
					}

					// If DragSlowdown upon release or dragging the mouse, it will push the content
					if (dragSpeed != Vector2.zero)
					{
						// Clamped mode pulls the proposed position back inside the view before it
						// is applied.
						if (Limit == ScrollLimitType.Clamped)
						{
							currentOffset = CalculateOffset(pos - ContentRect.AnchoredPosition);
							pos += currentOffset;
						}

						SetContentPosition(pos);
					}
				}

				// Update DRAG SPEED
				if (IsDragging)
				{
					if (DragSlowdown > 0f)
					{
						// Velocity is content movement since the last recorded position, blended
						// with a factor of dTime * 10 (about 0.17 at 60 fps).
						var vel = (Vector3)(ContentRect.AnchoredPosition - lastContentPosition);
						vel = vel / dTime;
						dragSpeed = Vector3.Lerp(dragSpeed, vel, (dTime * 10));
					}
				}

				// Check if the region has moved. And update it alongside its bounds checks
				if (lastContentBounds != ContentBounds || lastViewBounds != ViewBounds ||
					ContentRect.AnchoredPosition != lastContentPosition)
				{
					lastContentPosition = ContentRect.AnchoredPosition;
					lastViewBounds = ViewBounds;
					lastContentBounds = ContentBounds;

					NotifyPositionChanged();
				}
			}
		}

		private void DoDrag(Vector2 touchPos)
		{
			if(OnDrag != null)
				OnDrag(this, touchPos);

			// Dragging during an auto-move ends the touch instead of moving.
			if (IsAutoMoving())
			{
				OnTouchEnded(lastTouchPosition);
				return;
			}

			UpdateBounds();

			if (ContentBounds.size.sqrMagnitude > 0f)
			{
				var currentCursor = touchPos - touchStartLocalCursor;
				// Apply displacement
				Vector2 contentPos = contentStartPosition + currentCursor;

				// Elasticity
				Vector2 offset = CalculateOffset(contentPos - ContentRect.AnchoredPosition);
				contentPos += offset;
				if (Limit == ScrollLimitType.Elastic)
				{
					// With Elastic, content is pushed back past the edge by the softened overshoot
					// from CalculateElasticCoeficient.
					if (offset.x != 0f) contentPos.x = contentPos.x - CalculateElasticCoeficient(offset.x, ViewBounds.size.x);
					if (offset.y != 0f) contentPos.y = contentPos.y - CalculateElasticCoeficient(offset.y, ViewBounds.size.y);
				}

				SetContentPosition(contentPos);
			}

			HACK_UNTOUCH();
		}

		/// <summary>
		/// This function unselects any childeren buttons for this on scroll, in effect preventing elements of this
		/// one to catch click events and being overriden by this one.
		/// 
		/// We need to claim priority since we expect the scroll region to always be above everything else (hence selected = true).
		/// </summary>
		private void HACK_UNTOUCH()
		{
			// Every Button under the content is untouched, so a drag does not also complete a
			// click.
			var childButtons = ContentRect.GetComponentsInChildren<Button>();
			foreach (var button in childButtons)
			{
				button.UnTouch();
			}
		}

		/// <summary>
		/// Calculates the offset of the scroll region
		/// </summary>
		/// <param name="delta">The delta we need to check the offset for</param>
		/// <returns>The offset</returns>
		private Vector2 CalculateOffset(Vector2 delta)
		{
			if (Limit == ScrollLimitType.Unrestricted)
				return Vector2.zero;

			Vector2 offset = Vector2.zero;
			Vector2 min = ContentBounds.min;
			Vector2 max = ContentBounds.max;

			// Only axes scrolled by Mode are checked; e.g. view min 0 and shifted content min 30
			// give offset.x = -30.
			if (Mode == ScrollDirection.Horizontal || Mode == ScrollDirection.Free)
			{
				min.x += delta.x;
				max.x += delta.x;

				if (min.x > ViewBounds.min.x)
				{
					offset.x = (ViewBounds.min.x - min.x);
				}
				else if (max.x < ViewBounds.max.x)
				{
					offset.x = (ViewBounds.max.x - max.x);
				}
			}

			if (Mode == ScrollDirection.Vertical || Mode == ScrollDirection.Free)
			{
				min.y += delta.y;
				max.y += delta.y;

				if (max.y < ViewBounds.max.y)
				{
					offset.y = (ViewBounds.max.y - max.y);
				}
				else if (min.y > ViewBounds.min.y)
				{
					offset.y = (ViewBounds.min.y - min.y);
				}
			}

			return offset;
		}

		/// <summary>
		/// Calculates the elasticity coeficient for elastic scrolling
		/// </summary>
		private float CalculateElasticCoeficient(float delta, float size)
		{
			// Overshoot 100, view 200, coefficient 0.55: 1 - 1/1.275 = 0.216, times 200 shows
			// about 43 units, approaching the view size as overshoot grows.
			return (1f - 1f / (UnityEngine.Mathf.Abs(delta) * ElasticCoeficient / size + 1f)) * size * UnityEngine.Mathf.Sign(delta);
		}

		/// <summary>
		/// Clears one of the axis of the vector according to the given scrolling mode
		/// </summary>
		/// <param name="position"></param>
		public Vector2 ClearAxis(Vector2 position)
		{
			switch (Mode)
			{
				case ScrollDirection.Vertical:
					position.x = 0f;
					break;
				case ScrollDirection.Horizontal:
					position.y = 0f;
					break;
				case ScrollDirection.Free:
					break;
				default:
					DebugUtils.Assert(false, string.Format("Mode {0} is not supported by ScrollRegion!", Mode));
					break;
			}

			return position;
		}

		/// <summary>
		/// Sets the content position, according to the taget mode. Specific implementations of on scroll might override
		/// this behaviour, specifically 1-Dimensional ScrollLists where only 1-Axis position is required
		/// </summary>
		/// <param name="position"></param>
		protected virtual void SetContentPosition(Vector2 position)
		{
			switch (Mode)
			{
				case ScrollDirection.Vertical:
					// The non-scrolling axis keeps its current value so only the scrolling axis
					// moves.
					position.x = ContentRect.AnchoredPosition.x;
					break;
				case ScrollDirection.Horizontal:
					position.y = ContentRect.AnchoredPosition.y;
					break;
				case ScrollDirection.Free:
					break;
				default:
					DebugUtils.Assert(false, string.Format("Mode {0} is not supported by ScrollRegion!", Mode));
					break;
			}

			// Bounds are forced only when the position actually changes.
			if (position != ContentRect.AnchoredPosition)
			{
				ContentRect.AnchoredPosition = position;
				UpdateBounds(true);
			}
		}

		/// <summary>
		/// Updates the bounds of the ScrollRegion
		/// </summary>
		///  <param name="force">Forces an update this frame</param>
		private void UpdateBounds(bool force = false)
		{
			// Bounds are computed once per frame unless a caller forces a refresh after moving
			// content.
			if (boundsUpdatedThisFrame && !force)
				return;

			ViewBounds = ViewRect.AnchoredBounds;
			ContentBounds = ContentRect.AnchoredBounds;
			// With zero-size content the flag stays false, so the next call retries.
			if (ContentBounds.size.sqrMagnitude > 0f)
			{
				boundsUpdatedThisFrame = true;

				// Make sure content bounds are as larger as the view or else scrolling will be blocked

				Vector3 contentSize = ContentBounds.size;
				Vector3 contentPos = ContentBounds.center;
				Vector3 excess = ViewBounds.size - contentSize;

				if (excess.x > 0)
				{
					// Content smaller than the view is padded to view size, keeping the pivot side
					// fixed: view 300, content 100, pivot 0 moves the center by +100 so min stays
					// put.
					contentPos.x -= excess.x * (ContentRect.Pivot.x - 0.5f);
					contentSize.x = ViewBounds.size.x;
				}

				if (excess.y > 0)
				{
					contentPos.y -= excess.y * (ContentRect.Pivot.y - 0.5f);
					contentSize.y = ViewBounds.size.y;
				}

				ContentBounds.size = contentSize;
				ContentBounds.center = contentPos;
			}
		}
	}

}
