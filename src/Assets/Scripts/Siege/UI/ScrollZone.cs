using System;

using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using TaldaRio.UI.Behaviours;

using UITypes = TaldaRio.UI.UITypes;

/// <summary>
/// Simulates a unity ScrollRect but uses the widget input system to capture input and take precedence over an underlying scrollable.
/// </summary>
public class ScrollZone : Widget
{
    public Action<ScrollZone> OnScrolled;
    public Func<Vector2, bool> OnContainsPoint;
    public Func<Vector2, Vector2> OnHandleMovemenet;
    public Func<Vector2, Vector2> OnHandleDrag;
    public Func<Vector2, bool> OnCanStartMovemenet;

    [Header("ScrollZone: Limits")]
    /// <summary>
    /// Stop scrolling if the limit distance have been traveled and make sure its contained in limits with a spring effect. You always can set the drag speed is you want it to keep going!
    /// </summary>
    public bool ShouldLimitScroll;
    /// <summary>
    /// Widht limits (0 = min , 1 = max)
    /// </summary>
    public Vector2 ScrollLimitsX;
    /// <summary>
    /// Height limits (0 = min, 1 = max)
    /// </summary>
    public Vector2 ScrollLimitsY;
    /// <summary>
    /// Maximum distance we will displace in a single direction, beyond that distance you will an invisible force pushing you back
    /// </summary>
    public Vector2 ScrollLimitsSpringDistance;
    /// <summary>
    /// The spring force from above
    /// </summary>
    public float ScrollLimitsSpringForce;

    public float ScrollMovementMinimum;

    [Tooltip("Stop scrolling if the finger gets out of bounds")]
    public bool StopIfOutOfBounds;
    
    /// <summary>
    /// Current pixel displacement
    /// </summary>
    private Vector2 displacement = new Vector2();
    public Vector2 Displacement { get { return displacement; } }

    /// <summary>
    /// Get or set the current scroll position
    /// </summary>
    private Vector2 scrollPosition;
    public Vector2 ScrollPosition { get { return scrollPosition; } set { scrollPosition = value; } }

    /// <summary>
    /// Get the drag speed (px/second) defaults to zero and will be modified by paning the control or by simulating a drag
    /// </summary>
    private Vector2 dragSpeed;
    public Vector2 DragSpeed { get { return dragSpeed; } }

    const float SCROLL_PX_PER_SECOND_THRESHOLD = 30;
    const float SCROLL_PX_PER_SECOND_THRESHOLD_SQRT = 900;

    /// <summary>
    /// The speed should reduce by this amount on every update, defaults to 1/2 of the current speed
    /// </summary>
    [Header("ScrollZone: Movement")]
    public float DragSlowdown = 0.5f;
    public float MovementMultiplier = 1f;

    /// <summary>
    /// Are we still moving?
    /// </summary>
    public bool IsMoving { get { return displacement.sqrMagnitude > ScrollMovementMinimum; } }

	protected override void OnAwake()
	{
		base.OnAwake();
        GameController.RegisterUpdateCallback(this);
	}
	
    protected override void OnStart()
    {
        base.OnStart();

        ScrollMovementMinimum = 0;
        AlwaysCaptureInput = true;
    }

    /// <summary>
    /// Moves the control for next displacement
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!IsDragging)
        {
            /* Limits */
            if (ShouldLimitScroll)
            {
                Vector2 limitDisp =  Vector2.zero;
                if (scrollPosition.x < ScrollLimitsX.x) limitDisp.x = (ScrollLimitsX.x - scrollPosition.x);
                if (scrollPosition.x > ScrollLimitsX.y) limitDisp.x = (ScrollLimitsX.y - scrollPosition.x);
                if (scrollPosition.y < ScrollLimitsY.x) limitDisp.y = (ScrollLimitsY.x - scrollPosition.y);
                if (scrollPosition.y > ScrollLimitsY.y) limitDisp.y = (ScrollLimitsY.y - scrollPosition.y);


                if (limitDisp.sqrMagnitude > 0.5f)
                {
                    this.dragSpeed = this.ScrollLimitsSpringForce * limitDisp;
                }
            }

            /* Movement */
            if (dragSpeed.sqrMagnitude > 0.5f)
            {
                dragSpeed = HandleDrag(dragSpeed);

                this.displacement = dragSpeed * Time.deltaTime;
                UpdateScroll();
            }
            else
            {
                if (ShouldLimitScroll)
                {
                    if (scrollPosition.x < ScrollLimitsX.x) this.displacement.x = (ScrollLimitsX.x - scrollPosition.x);
                    if (scrollPosition.x > ScrollLimitsX.y) this.displacement.x = (ScrollLimitsX.y - scrollPosition.x);
                    if (scrollPosition.y < ScrollLimitsY.x) this.displacement.y = (ScrollLimitsY.x - scrollPosition.y);
                    if (scrollPosition.y > ScrollLimitsY.y) this.displacement.y = (ScrollLimitsY.y - scrollPosition.y);
                }

                if (displacement.sqrMagnitude > 0)
                {
                    UpdateScroll();
                }

                
                dragSpeed       = Vector2.zero;
                displacement    = Vector2.zero;
            }
        }
    }
    public override bool ContainsPoint(Vector2 point)
    {
        return OnContainsPoint == null || OnContainsPoint(point);
    }

    protected virtual Vector2 HandleMovement(Vector2 movement)
    {
        return OnHandleMovemenet == null ? (movement * MovementMultiplier) : OnHandleMovemenet(movement);
    }

    protected virtual Vector2 HandleDrag(Vector2 drag)
    {
        return OnHandleDrag == null ? ((1 - Mathf.Clamp(DragSlowdown, 0, 0.99f)) * Vector2.ClampMagnitude(drag, SCROLL_PX_PER_SECOND_THRESHOLD_SQRT * 2)) : OnHandleDrag(drag);
    }

    protected virtual bool CanStartMovement(Vector2 movement)
    {
        return OnCanStartMovemenet == null ? movement.magnitude > (SCROLL_PX_PER_SECOND_THRESHOLD * Time.deltaTime)  : OnCanStartMovemenet(movement);
    }

    /// <summary>
    /// Is the user dragging trying to move the content?
    /// </summary>
    public bool IsDragging
    {
        get;
        private set;
    }

    /// <summary>
    /// When a input has begin on us, we will track and capture all movement and accomulate it to displace the content
    /// </summary>
    public override void OnTouchBegan(UITypes.InputData input)
    {
        base.OnTouchBegan(input);

        MoveEventInside = true;
        lastTouchPosition = input;
    }

    /// <summary>
    /// Update our content with the swipe movement
    /// </summary>
    public override void OnTouchMoved(UITypes.InputData input)
    {
        base.OnTouchMoved(input);

        if (StopIfOutOfBounds && !ContainsPoint(input.TouchPos))
        {
            OnTouchEnded(lastTouchPosition);
            return;
        }

        Vector2 dragDiff = input.TouchPos - lastTouchPosition.TouchPos;
        if (IsDragging || CanStartMovement(dragDiff))
        {
            IsDragging      = true;
            displacement    = HandleMovement(dragDiff);

            if (IsMoving)
            {
                UpdateScroll();
            
                lastTouchPosition = input;
            }
            else
            {
                displacement = Vector2.zero;
            }
        }
    }

    private void UpdateScroll()
    {
        scrollPosition += displacement;

        if(ShouldLimitScroll)
        {
            float diff = ScrollLimitsX.x - ScrollLimitsSpringDistance.x;
            if (scrollPosition.x < diff)
            {
                displacement.x += ( diff - scrollPosition.x);
                scrollPosition.x = diff;
            }

            diff = ScrollLimitsX.y + ScrollLimitsSpringDistance.x;
            if(scrollPosition.x > diff)
            {
                displacement.x += (diff - scrollPosition.x);
                scrollPosition.x = diff;
            }

            diff = ScrollLimitsY.x - ScrollLimitsSpringDistance.y;
            if(scrollPosition.y < diff)
            {
                displacement.y += (diff - scrollPosition.y);
                scrollPosition.y = diff;
            }

            diff = ScrollLimitsY.y + ScrollLimitsSpringDistance.y;
            if (scrollPosition.y > diff )
            {
                displacement.y += (diff - scrollPosition.y);
                scrollPosition.y = diff;
            }
        }
        dragSpeed = displacement / Time.deltaTime;

        if (OnScrolled != null && displacement.sqrMagnitude > 0)
        {
            foreach(var b in GetComponentsInChildren<Button>())
            {
                b.UnTouch();
            }
            OnScrolled(this);
        }
    }

    public void ForceDisplacemet(Vector2 forcedDisp)
    {
        displacement = forcedDisp;
        UpdateScroll();
        displacement = Vector2.zero;
        dragSpeed = Vector2.zero;
    }

    private UITypes.InputData lastTouchPosition;

    public override void OnTouchEnded(UITypes.InputData input)
    {
        base.OnTouchEnded(input);
        MoveEventInside = false;
        IsDragging = false;

        if (!CanStartMovement(displacement))
        {
            dragSpeed = Vector2.zero;
        }
    }
}
