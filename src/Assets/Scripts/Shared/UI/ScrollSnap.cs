/*
 * Turns a ScrollRegion into a paged view: each direct child of the region's content is a screen,
 * and the scroll is pulled to a stored position for one of them. Start subscribes to the region's
 * drag, end-drag and position events and takes its content rect. Initialize then builds one scroll
 * position per child and jumps to StartingScreen, so MoveTo and CurrentScreen depend on that
 * setup. A drag records where the content started and HandleUpdate counts frames while it lasts;
 * on release, a fast and long enough move goes one screen forward or back, and otherwise AutoSnap
 * eases to the nearest screen. Every position change reports the nearest screen and a fractional
 * index through OnScreenChanged.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UITypes = TaldaRio.UI.UITypes;

using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI.Behaviours;

namespace TaldaRio.UI.Behaviours
{
    /// <summary>
    /// Snaps the content of a ScrollRegion to its child screens, like a paged scroll view.
    /// </summary>
    [RequireComponent(typeof(ScrollRegion))]
    [AddComponentMenu("Talsavik/UI/Scroll Snap")]
    public class ScrollSnap : MonoBehaviour, UITypes.IUpdateHandler
    {
        /// <summary>
        /// Content rect of the region, taken in Start; its child count is the screen count, and its
        /// local position is the reference for measuring a swipe.
        /// </summary>
        AnchorTransform content;
        
     	[Header("ScrollSnap")]
            public int StartingScreen;

        [Tooltip("Pixels that should be swiped in the first 30 frames to swipe to the next/previous screen")]
            public int SwipeThreshold = 100;
            /// <summary>
            /// Set on the first drag event of a gesture. While it is set, HandleUpdate adds one to
            /// swipeCounter each update, so swipeCounter holds the number of frames since the drag
            /// began.
            /// </summary>
            bool swipeTimer;
            int swipeCounter;
            /// <summary>
            /// Frame limit for a swipe; OnEndDrag halves it to 15 when SwipeThreshold is zero or
            /// negative.
            /// </summary>
            const int SWIPE_FRAME_THRESHOL = 30;

        [Tooltip("When moving and not swiping we will snap the view to the current screen")]
            public bool AutoSnap = true;

        [Tooltip("When dragging should we snap between screens?")]
            public bool SnapOnDrag = true;

            /// <summary>
            /// Content local position captured on the first OnDrag of a gesture and compared with
            /// the position at release.
            /// </summary>
            Vector2 startPosition = new Vector2();

        /// <summary>
        ///     x,y for each screen
        /// </summary>
        List<Vector2> positions;

            ScrollRegion scrolRegion;

            int currentScreen;

        /// <summary>
        /// Receives this component, the nearest screen index and a fractional index clamped to
        /// 0..Screens-1; raised from OnPositionChanged.
        /// </summary>
        public System.Action<ScrollSnap, int, float> OnScreenChanged;

        private int Screens
        {
            get
            {
                // Zero until Start has fetched the content, so an Initialize call before then
                // builds empty lists.
                return content != null ? content.ChildCount : 0;
            }
        }

        public List<Transform> Children
        {
            get; 
            private set;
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
        /// Index of the screen closest to the current scroll position
        /// </summary>
        public int CurrentScreen
        {
            get
            {
                // The nearest stored position wins by straight-line distance. The strict
                // comparison keeps the lower index on ties, and with no positions the result is 0.
                // E.g. positions 0, 0.5 and 1 on x with a scroll of 0.6 give screen 1.
                int screen = 0;
                float shortestDistance = Mathf.Infinity;

                Vector2 scrollPosition = scrolRegion.ScrollPosition;
                for (int i = 0; i < positions.Count; i++)
                {
                    float distance = Vector2.Distance(scrollPosition, positions[i]);

                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        screen = i;
                    }
                }
                return screen;
            }
        }

        public Transform CurrentScreenTransform
        {
            get
            {
                int i = CurrentScreen;
                // Null when the index from CurrentScreen falls outside Children, e.g. when there
                // are no children.
                return Children.InRange(i) ? Children[i] : null; 
            }
        }

        public delegate void OnTabChangedDelegate(GameObject newTab, List<GameObject> tabs);
    	public OnTabChangedDelegate OnTabChanged;
    	public List<GameObject> Tabs;

        void Awake()
        {
            // Registers for the update calls that drive HandleUpdate; OnDestroy undoes this.
            this.RegisterUpdateCallback(false);
        }

        void Start()
        {
            scrolRegion = gameObject.GetComponent<ScrollRegion>();
            scrolRegion.OnDrag += this.OnDrag;
            scrolRegion.OnEndDrag += this.OnEndDrag;
            scrolRegion.OnPositionChanged += this.OnPositionChanged;

            this.content = scrolRegion.ContentRect;
            Initialize();
        }

        public void Reload()
        {
            // Re-runs the Start setup so that positions and Children follow a changed child list.
            Start();
        }

        public void Initialize()
        {
            positions = new List<Vector2>(Screens);
            Children = new List<Transform>(Screens);

            if (Screens > 0)
            {
                // Positions are spread evenly from 0 to 1 in scroll units: each adds 1/(Screens-1)
                // to both axes of the previous one, then the region's ClearAxis is applied. With 3
                // screens the step is 0.5, giving 0, 0.5 and 1; a single screen gets 0.
                float stepy = Screens > 1 ? ((float)1 / (Screens - 1)) : 0;
                for (int i = 0; i < Screens; i++)
                {
                    Children.Add(content.transform.GetChild(i));
                    positions.Add(scrolRegion.ClearAxis(i == 0 ? Vector2.zero : new Vector2(positions[i - 1].x + stepy, positions[i - 1].y + stepy)));
                }
                // Jumps without animation so the view opens on StartingScreen; MoveTo clamps a
                // value outside the screen range.
                MoveTo(StartingScreen, false);

                if (OnTabChanged != null && Tabs != null && Tabs.Count >= Children.Count)
                {
                    OnTabChanged.Invoke(Tabs[StartingScreen], Tabs); 
                }
            }
        }

        void OnDestroy()
        {
            this.UnregisterUpdateCallback();
        }

        public void HandleUpdate()
        {
            if (swipeTimer)
            {
                swipeCounter++;
            }
        }
        public void HandleLateUpdate()
        {

        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return this.isActiveAndEnabled;
        }

        public void NextScreen()
        {
            MoveTo(CurrentScreen + 1, true);
        }

        public void PrevScreen()
        {
            MoveTo(CurrentScreen - 1, true);
        }

        public void UpScreen()
        {
            throw new NotImplementedException("I guess UpScreen needs some love!");
        }

        /// <summary>
        /// Steps despl screens back from the nearest one; MoveTo clamps the result at the first
        /// screen.
        /// </summary>
        public void LeftScreen(int despl = 1, bool anim = true)
        {
            MoveTo(CurrentScreen - despl, anim);
        }

        public void DownScreen()
        {
            throw new NotImplementedException("I guess DownScreen needs some love!");
        }

        public void RightScreen(int despl = 1, bool anim = true)
        {
            MoveTo(CurrentScreen + despl, anim);
        }

        public void MoveTo(int screen, bool anim = true)
        {
            // Tabs are notified before the screen clamp, using the index clamped to the tab list's
            // own range.
            if (Tabs != null && Tabs.Count > 0 && OnTabChanged != null)
            {
                OnTabChanged.Invoke(Tabs[Mathf.Clamp(screen, 0, Tabs.Count - 1)], Tabs);
            }

            // Clamps to 0..Screens-1. With no screens this yields -1, which the check below
            // rejects, so nothing moves.
            if (screen < 0) screen = 0;
            else if (screen >= Screens) screen = Screens - 1;

            if (screen >= 0 && screen < Screens)
            {
                currentScreen = screen;
                // Animated moves go through the region's MoveTo; otherwise the scroll position is
                // set at once.
                if (anim)
                    scrolRegion.MoveTo(positions[currentScreen]);
                else
                    scrolRegion.ScrollPosition = positions[currentScreen];
            }
            
        }


        void UpdatePagination(int currentScreen)
        {
            if (positions.InRange(currentScreen))
            {
                float fraction = 0;
                // Offset from the screen's stored position to the current scroll, along the axes
                // kept by ClearAxis.
                Vector2 posReg = scrolRegion.ClearAxis(positions[currentScreen] - scrolRegion.ScrollPosition);
                switch (scrolRegion.Mode)
                {
                    case UITypes.ScrollDirection.Horizontal:
                        fraction = posReg.x;
                        break;
                    case UITypes.ScrollDirection.Vertical:
                        fraction = posReg.y;
                        break;
                    case UITypes.ScrollDirection.Free:
                        // Free mode averages the two axes; any other mode leaves the fraction at
                        // 0.
                        fraction = ((posReg.x + posReg.y) * 0.5f);
                        break;
                }

                // The offset is subtracted in raw scroll units, then clamped. E.g. with positions
                // 0, 0.5 and 1, a horizontal scroll of 0.6 is nearest screen 1, so the offset is
                // -0.1 and floatIndex is 1.1.
                float floatIndex = Mathf.Clamp(currentScreen - fraction, 0, Screens - 1);

                if (OnScreenChanged != null)
                {
                    OnScreenChanged(this, currentScreen, floatIndex);
                }
            }
        }

        public void OnPositionChanged(ScrollRegion region, Vector2 touchPos)
        {
            UpdatePagination(CurrentScreen);
        }

        /// <summary>
        /// Callback for when the scrollsnap is being dragged (swiped) over its content
        /// </summary>
        /// <param name="region">In case of reusen the same callback for multiple scroll snap this will be the region that recived the event</param>
        /// <param name="touchPos">Not used but its there for compatibility with TaldaRio.UI</param>
        public void OnDrag(ScrollRegion region, Vector2 touchPos)
        {
            // Only the first drag event of a gesture records the start and starts the frame count;
            // later events are ignored until OnEndDrag clears IsDragging.
            if (!IsDragging)
            {
                startPosition = content.LocalPosition;
                swipeCounter = 0;
                swipeTimer = true;
                IsDragging = true;
            }
        }

        /// <summary>
        /// Callback for when the scrollsnap stops being dragged (swiped) over its content, uses startPosition as reference to the current drag and check how much it moves (like: a swipe!)
        /// </summary>
        /// <param name="region">In case of reusen the same callback for multiple scroll snap this will be the region that recived the event</param>
        /// <param name="touchPos">Not used but its there for compatibility with TaldaRio.UI</param>
        public void OnEndDrag(ScrollRegion region, Vector2 touchPos)
        {
            if (IsDragging && SnapOnDrag)
            {
                IsDragging = false;

                // Free scrolling is not snapped on release.
                if (scrolRegion.Mode != UI.UITypes.ScrollDirection.Free)
                {
                    swipeTimer = false;
                    // Start minus current content position, so content dragged toward negative x
                    // gives a positive x.
                    Vector2 movement = scrolRegion.ClearAxis(startPosition - content.LocalPosition);

                    // A swipe needs both speed and distance: at most 30 frames (15 if
                    // SwipeThreshold is not positive) and more than SwipeThreshold pixels. E.g.
                    // with the default of 100, a 150 px drag over 20 frames is a swipe, while the
                    // same drag over 40 frames snaps instead.
                    if (swipeCounter <= (SwipeThreshold > 0 ? SWIPE_FRAME_THRESHOL : SWIPE_FRAME_THRESHOL * 0.5f) && movement.magnitude > SwipeThreshold)
                    {
                        // Content moved toward negative x or positive y advances a screen; any
                        // other direction goes back one.
                        if (movement.x > 0 || movement.y < 0)
                        {
                            NextScreen();
                        }
                        else
                        {
                            PrevScreen();
                        }
                    }
                    else if (AutoSnap)
                    {
                        // A slow or short drag eases to whichever screen is nearest now, which may
                        // differ from the one the drag started on.
                        MoveTo(CurrentScreen);
                    }
                }
            }
        }

    }
}
