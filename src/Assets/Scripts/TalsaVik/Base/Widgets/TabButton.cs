/*
 * Acts as one tab of a tab group: a check box whose checked state drives both its own raised
 * position and the showing or hiding of its Content panel. Init links it to the owning TabWidget,
 * which calls HideTabContent and ShowTabContent and waits for the passed callback before moving
 * on. Checking a tab reports back through OnTabButtonSelected, and ToggleChecked ignores input
 * while the widget is in transition. Slide animations park content off screen by its own size plus
 * half the camera's screen extents, measured from Content.InitialPosition.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{   
    public class TabButton : CheckBox
    {
        [Header("TabButton:")]
        public TabContent Content;
        public Transform VirtualDiamondPosition;
        public bool changeOrderInLayer;

        public bool moveAnimation = true;
        public int OrderIncrementation = 1;
        public Vector3 SelectedOffset = new Vector3(0, 10, 0);
        /// <summary>
        /// Set when an animated check or uncheck starts and cleared when its move action finishes;
        /// separate from TabWidget.InTransition, which covers the content swap.
        /// </summary>
        public bool InTransition { get; private set; }
        private TabWidget tabWidget;
        /// <summary>
        /// Unselected resting place captured at wake; SelectedOffset is added to it when checked.
        /// </summary>
        private Vector3 initialPosition;
        private Rect screenExtens;

        protected override void OnAwake()
        {
            base.OnAwake();
            
            initialPosition = gameObject.transform.localPosition;
            // Requires an object named GameCamera carrying a tk2dCamera when this tab wakes.
            screenExtens = GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenExtents;

            if (Content != null)
            {
                // Content starts inactive and is activated by ShowTabContent.
                Content.gameObject.SetActive(false);
            }
        }

        public void Init(TabWidget parentTab, bool isSelected)
        {
            // Must run before ToggleChecked, which reads tabWidget without a null check.
            tabWidget = parentTab;
            SetChecked(isSelected, false);
        }
        #region show from / hide to animation
        /// <summary>
        /// Activates Content, places it at its animation start and runs the show, invoking
        /// onAnimationFinished at the end; with no widget or no Content the callback runs at once
        /// so the caller's chain still completes. Left and Right are handled only under
        /// MoveHorizontal, Top and Bottom only under MoveVertical.
        /// </summary>
        public void ShowTabContent(Action onAnimationFinished, TabWidget.TabAnimationDirection direction)
        {
            if (tabWidget != null && Content != null)
            {
                Content.gameObject.SetActive(true);
                var MaxBounds = Content.GetMaxBounds();

                switch (tabWidget.AnimationType)
                {
                    case TabWidget.TabAnimationType.None:
                        OnShowFinished(onAnimationFinished);
                        break;
                    case TabWidget.TabAnimationType.Fade:
                        // Resets any slide offset left by an earlier move so the fade happens at
                        // the home position.
                        Content.SetOpacity(0f);
                        Content.gameObject.transform.localPosition = Content.InitialPosition;
                        Content.RunAction(new NodeActionFadeIn(tabWidget.AnimationTime)
                            .OnFinish(a => OnShowFinished(onAnimationFinished))
                            );
                        break;
                    case TabWidget.TabAnimationType.MoveHorizontal:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Left:
                                // Starts to the right by content width plus half the screen width
                                // and slides left to home; e.g. width 200 and screen width 1024
                                // start it 712 units right of InitialPosition.
                                Content.gameObject.transform.localPosition = Content.InitialPosition + new Vector2(MaxBounds.size.x + screenExtens.width * 0.5f, 0);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition)
                                    .OnFinish(a => OnShowFinished(onAnimationFinished))
                                    );
                                break;
                            case TabWidget.TabAnimationDirection.Right:
                                // Mirrors Left: starts on the left and slides rightward.
                                Content.gameObject.transform.localPosition = Content.InitialPosition - new Vector2(MaxBounds.size.x + screenExtens.width * 0.5f, 0);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition)
                                    .OnFinish(a => OnShowFinished(onAnimationFinished))
                                    );
                                break;
                        }
                        break;
                    case TabWidget.TabAnimationType.MoveVertical:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Top:
                                // Starts above home by content height plus half the screen height
                                // and moves down; Bottom starts below and moves up.
                                Content.gameObject.transform.localPosition = Content.InitialPosition + new Vector2(0, MaxBounds.size.y + screenExtens.height * 0.5f);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition)
                                    .OnFinish(a => OnShowFinished(onAnimationFinished))
                                    );
                                break;
                            case TabWidget.TabAnimationDirection.Bottom:
                                Content.gameObject.transform.localPosition = Content.InitialPosition - new Vector2(0, MaxBounds.size.y + screenExtens.height * 0.5f);
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition)
                                    .OnFinish(a => OnShowFinished(onAnimationFinished))
                                    );
                                break;
                        }
                        break;
                }
            }
            else
            {
                onAnimationFinished();
            }
        }

        private void OnShowFinished(Action onAnimationFinished)
        {
            onAnimationFinished();
        }

        /// <summary>
        /// Animates Content away from wherever it currently is, then OnHideFinished deactivates it
        /// before calling back; a missing widget or Content calls back at once.
        /// </summary>
        public void HideTabContent(Action onAnimationFinished, TabWidget.TabAnimationDirection direction)
        {
            if (tabWidget != null && Content != null)
            {
                var MaxBounds = Content.GetMaxBounds();

                switch (tabWidget.AnimationType)
                {
                    case TabWidget.TabAnimationType.None:
                        OnHideFinished(onAnimationFinished);
                        break;
                    case TabWidget.TabAnimationType.Fade:
                        // Fade starts at full opacity at the home position, so a hide after a
                        // slide still fades in place.
                        Content.SetOpacity(1f);
                        Content.gameObject.transform.localPosition = Content.InitialPosition;
                        Content.RunAction(new NodeActionFadeOut(tabWidget.AnimationTime)
                            .OnFinish(a => OnHideFinished(onAnimationFinished))
                            );
                        break;
                    case TabWidget.TabAnimationType.MoveHorizontal:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Left:
                                // Left exits leftward by the same offset a Left show enters from
                                // on the right, so both panels travel the same way; Right is the
                                // mirror.
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition - new Vector2(MaxBounds.size.x + screenExtens.width * 0.5f, 0))
                                    .OnFinish(a => OnHideFinished(onAnimationFinished))
                                    );
                                break;
                            case TabWidget.TabAnimationDirection.Right:
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition + new Vector2(MaxBounds.size.x + screenExtens.width * 0.5f, 0))
                                    .OnFinish(a => OnHideFinished(onAnimationFinished))
                                    );
                                break;
                        }
                        break;
                    case TabWidget.TabAnimationType.MoveVertical:
                        switch (direction)
                        {
                            case TabWidget.TabAnimationDirection.Top:
                                // Top exits upward and Bottom exits downward.
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition + new Vector2(0, MaxBounds.size.y + screenExtens.height * 0.5f))
                                    .OnFinish(a => OnHideFinished(onAnimationFinished))
                                    );
                                break;
                            case TabWidget.TabAnimationDirection.Bottom:
                                Content.RunAction(new NodeActionMoveTo(tabWidget.AnimationTime, Content.InitialPosition - new Vector2(0, MaxBounds.size.y + screenExtens.height * 0.5f))
                                    .OnFinish(a => OnHideFinished(onAnimationFinished))
                                    );
                                break;
                        }
                        break;
                }
            }
            else
            {
                onAnimationFinished();
            }
        }

        /// <summary>
        /// Deactivating here keeps hidden content inactive between switches.
        /// </summary>
        private void OnHideFinished(Action onAnimationFinished)
        {
            Content.gameObject.SetActive(false);
            onAnimationFinished();
        }
        #endregion

        /// <summary>
        /// Animates to the raised position or, without animation, snaps there when moveAnimation is
        /// set, then notifies the widget so it swaps content.
        /// </summary>
        public override void Check(bool bAnimate = true)
        {
            base.Check(bAnimate);
            
            if (bAnimate)
            {
                StartAnimation();
            }
            else if (moveAnimation)
            {
                gameObject.transform.localPosition = initialPosition + SelectedOffset;
            }

            if (tabWidget != null)
            {
                tabWidget.OnTabButtonSelected(this);
            }
        }

        /// <summary>
        /// Unlike Check, a non-animated uncheck leaves the position alone and does not notify the
        /// widget.
        /// </summary>
        public override void Uncheck(bool bAnimate = true)
        {
            base.Uncheck(bAnimate);
            
            if (bAnimate)
            {
                StartAnimation();
            }
        }
    
        /// <summary>
        /// Only an unchecked tab can toggle, so clicking the active tab never unchecks it, and
        /// clicks are ignored during a widget transition.
        /// </summary>
        public override void ToggleChecked()
        {
            if (!Checked && !tabWidget.InTransition )
            {
                base.ToggleChecked();
            }
        }

        /// <summary>
        /// The move runs for twice the widget's AnimationTime, targeting initialPosition plus
        /// SelectedOffset when checked and initialPosition otherwise.
        /// </summary>
        private void StartAnimation()
        {
            InTransition = true;
            
            if (tabWidget != null)
            {
                if (moveAnimation)
                {
                    RunAction(new NodeActionMoveTo(tabWidget.AnimationTime*2f, (initialPosition + (!Checked ? Vector3.zero : SelectedOffset)))
                        .OnFinish(a => InTransition = false)
                        );
                }

                if (changeOrderInLayer)
                {
                    // Raises sorting order by OrderIncrementation when checked and lowers it by
                    // the same amount when unchecked, e.g. 5 to 6 and back to 5 with the default
                    // of 1; only animated state changes reach this.
                    this.IncSortingOrderRecursively(!Checked ? -OrderIncrementation : OrderIncrementation);
                }
            }
        }
    }
}
