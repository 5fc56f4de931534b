/*
 * Lets a scene node take part in input dispatch. It tests whether a point lies within its collider
 * or scaled bounds, then forwards press, move and release events to its own touch hooks and
 * optionally to child handlers. Handling depends on the shared WidgetContainer.breakInputChain
 * flag, which any widget can set to stop later handlers. It also depends on IsTouching, which the
 * base OnTouchBegan sets and OnTouchEnded clears. Bounds, overlap and distance helpers are
 * included.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;

namespace TaldaRio {
    /**
	 * Class: Widget
	 * Base class for all major widgets a widget has the ability to handle input
	 * handle

    */
    public class Widget : Node, IInputHandler {

        [Header ("Widget: Touch")]

        ///<summary>If true widget will handle move events inside the handled bounds
        ///</summary>
        public bool           MoveEventInside = false;
        ///<summary>True to propagate the input event to child handlers.
        ///</summary>
        public bool           PropagateTouch = false;
        [Tooltip("If TRUE we will pass through input even if we can not handle it out selfs")]
        public bool           PropagateTouchPassThrough = false;
        [Tooltip("Always capture input even if the chain is broken by any of our children")]
        public bool           AlwaysCaptureInput = false;

        [Header("Widget: Bounds")]
        public bool           UseMaxBounds = false;
        public bool           UseColliderIfExists = false;
        public bool           InitialIgnoreBounds = false;
        ///<summary>If set, the widget will have input. If not, no input will be registered (see ContainsPoint).
        ///</summary>
        public bool            HasInput = true; 
        
        [Header("Widget: Bounds Advanced")]
        ///<summary>If TRUE the widget contains ceck will be true even if it's not visible. Use with care!</summary>
        [Tooltip("If TRUE the widget contains check will be true even if it's not visible. Use with care!")]
        public bool     ContainsEvenIfNotVisible = false;
        ///<summary>Scales the bounds bounding box, 1.0 is equal to the actual boundary (see ContainsPoint). For best results, use the same value throught the lifecycle of this Widget.
        ///</summary>
        public float     ScaleBounds = 1.0f; 

        public static WidgetInputSorter widgetInputSorter = new WidgetInputSorter();

        /// <summary>Sorter for the input widget list.</summary>
		public class WidgetInputSorter : IComparer<IInputHandler> {
			public int Compare(IInputHandler a, IInputHandler b) {
				// Compares b to a so higher input orders come first; orders 2 and 5 are visited as
				// 5, then 2.
				return b.GetInputOrder().CompareTo(a.GetInputOrder());
			}
		}

        public bool IsTouching {
            get;
            private set;
        }

        protected void BreakInputChain() {
            WidgetContainer.breakInputChain = true;
        }

        public virtual int GetInputOrder() {
            return this.GetLowestSortingOrderInChildren();
        }

        public virtual List<IInputHandler> GetInputWidgetList() {
            var list = GetAllChildrenInputProcessors(gameObject, 1);
            list.Sort(widgetInputSorter);
            return list;
        }

        public virtual bool HandleChildrenInput(InputData inputData) {
            var list = GetInputWidgetList();

            if (list != null && list.Count > 0) {
                for (var i = 0; i < list.Count; i++) {
                    // Stops at the first child that handles a held press, while releases go to
                    // every child.
                    if (list[i].HandleInput(inputData) && inputData.IsHeld) {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual bool CanHandleInput (InputData inputData) {
            return HasInput && !WidgetContainer.breakInputChain && ContainsPoint(inputData.TouchPos);
        }

        public virtual bool HandleInput(InputData inputData) {
            var handled = false;

            // A held press inside the widget may go to the children first when propagation is on.
            // The widget's own hooks still run if no child took it or AlwaysCaptureInput is set:
            // OnTouchBegan on the press frame, and OnTouchMoved only when already touching with
            // MoveEventInside set. Outside the bounds, a touch already in progress keeps getting
            // OnTouchMoved, so drags can leave the widget; otherwise the children may still get
            // the event through pass-through.
            if (inputData.IsHeld) {
                if (CanHandleInput(inputData)) {
                    handled = !ShouldPropagateTouch() ? handled : HandleChildrenInput(inputData);
                    if (!handled || AlwaysCaptureInput) {
                        if (inputData.IsDown) {
                            OnTouchBegan(inputData);
                        } else if (IsTouching && MoveEventInside) {
                            OnTouchMoved(inputData);
                        }
                    }
                } else if (IsTouching) {
                    OnTouchMoved(inputData);
                } else if (ShouldPropagateTouchPassThrough()) {
                    handled = HandleChildrenInput(inputData);
                }
            } else if (inputData.IsUp) {
                // Children always see the release, and OnTouchEnded fires only if this widget had
                // begun a touch, which clears IsTouching.
                HandleChildrenInput(inputData);
                if (IsTouching) {
                    OnTouchEnded(inputData);
                }
            }

            // A broken chain counts as handled, so the caller stops offering this event to further
            // handlers.
            return (handled || WidgetContainer.breakInputChain);
        }

        protected override void OnAwake() {
            base.OnAwake();
            if (InitialIgnoreBounds) {
                IgnoreBounds(InitialIgnoreBounds);
            }
        }

        public void IgnoreBounds(bool ignore) {
            this.SetIgnoreBounds(ignore);
        }

        public virtual Bounds GetBounds() {
            return gameObject.GetBounds();
        }

        public virtual Bounds GetMaxBounds(string[] ignore = null) {
            return gameObject.GetMaxBounds(ignore);
        }

        public bool Intersects(Widget other) {
            return GetBounds().Intersects(other.GetBounds());
        }

        public bool ContainsOther(Widget other) {
            return GetBounds().ContainsOther2D(other.GetBounds());
        }

        [Obsolete("Contains(Vector2 point) is deprecated, please use ContainsPoint(Vector2 point) instead.")]
        public bool Contains(Vector2 point) {
            return GetMaxBounds().Contains2D(point);
        }

        public bool IsNear(Widget other, float threshold) {
            // Compares the squared distance with the squared threshold, which avoids a square
            // root; z is included.
            return (other.transform.position - transform.position).sqrMagnitude < threshold * threshold;
        }

        public float SqrtDistTo(Vector2 point) {
            // Returns the squared distance in the x-y plane, ignoring z.
            return (point - (Vector2)transform.position).sqrMagnitude;
        }

        public float SqrtDistTo(Widget other) {
            return ((Vector2)(other.transform.position - transform.position)).sqrMagnitude;
        }

        /// <summary>
        /// Overrides have to call these base versions to keep IsTouching correct, since HandleInput
        /// relies on it for moves and releases.
        /// </summary>
        public virtual void OnTouchBegan(InputData input) { IsTouching = true; }

        public virtual void OnTouchMoved(InputData input) { }

        public virtual void OnTouchEnded(InputData input) { IsTouching = false; }

        protected virtual bool CheckContainsPoint(Vector2 point) {
            // Hidden widgets never contain a point unless ContainsEvenIfNotVisible is set. A
            // Collider2D is used when UseColliderIfExists is set and one exists; otherwise the
            // bounds, or the max bounds, scaled by ScaleBounds are used.
            if (!ContainsEvenIfNotVisible && !this.IsVisible()) {
                return false;
            }

            if (UseColliderIfExists && GetComponent<Collider2D>() != null) {
                return GetComponent<Collider2D>().OverlapPoint(point);
            } else {
                return UseMaxBounds ?
                    this.GetScaledMaxBounds(ScaleBounds).Contains2D(point) :
                    this.GetScaledBounds(ScaleBounds).Contains2D(point);
            }
        }

        public virtual bool ContainsPoint(Vector2 point) {
            return CheckContainsPoint(point);
        }

        public virtual bool ShouldPropagateTouch() {
            return PropagateTouch && !WidgetContainer.breakInputChain;
        }

        public virtual bool ShouldPropagateTouchPassThrough() {
            return PropagateTouchPassThrough && !WidgetContainer.breakInputChain;
        }

        public virtual bool CheckInputs() {
            // Input is allowed if any enclosing container passes its own CheckInputs, and refused
            // when the widget has no enclosing container.
            var parentContainers = GetComponentsInParent<WidgetContainer>();
            foreach (var container in parentContainers)
            {
                if (container.CheckInputs()) {
                    return true;
                }
            }
            return false;
        }

        public void BlockInputMutex() {
            if (CurrentScene) {
                CurrentScene.BlockInputMutex();
            }
        }

        public void UnblockInputMutex() {
            if (CurrentScene) {
                CurrentScene.UnblockInputMutex();
            }
        }
    }
}
