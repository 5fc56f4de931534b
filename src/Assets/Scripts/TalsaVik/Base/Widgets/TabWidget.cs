/*
 * Coordinates a group of TabButton children so one tab is active at a time. OnStart initialises
 * every child button with whether it is DefaultTab; afterwards a checked button reports through
 * OnTabButtonSelected, which unchecks the others, hides the current tab's content, shows the new
 * one and finally records the change in OnTabChangeCompleted. InTransition blocks further switches
 * and tab clicks from the start of a switch until that completion.
 */
using System;
using System.Linq;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{    
    public class TabWidget : Node
    {
        public OnTabChangedDelegate OnTabChanged;
        public OnTabPreChangedDelegate OnTabPreChanged;

        public TabButton DefaultTab;

        public GameObject Diamond;
        public bool InTransition = false;
        public TabButton CurrentTab { get; private set; }

        public TabAnimationType AnimationType = TabAnimationType.MoveHorizontal;
        public float AnimationTime = 0.125f;
        
        protected override void OnAwake()
        {
            base.OnAwake();

            AnimationTime = Mathf.Max(0,AnimationTime);
        }

        protected override void OnStart()
        {
            base.OnStart();
			var tabs = GetComponentsInChildren<TabButton>();
            for (int i = 0; i < tabs.Length; i++)
                tabs[i].Init( this,tabs[i].Equals(DefaultTab));
            // Assigned only after every button is initialised, so CurrentTab is still null during
            // their Init calls.
            CurrentTab = DefaultTab;
        }

        protected override void OnDie()
        {
            base.OnDie();
        }
        #region tab button change animations

        public enum TabAnimationType
        {
            None = 0,
            Fade = 1,
            MoveHorizontal = 2,
            MoveVertical = 3
        }

        public enum TabAnimationDirection
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }


        public delegate void OnTabChangedDelegate(TabButton oldTabButton, TabButton newTabButton);
        public delegate void OnTabPreChangedDelegate(TabButton oldTabButton, TabButton newTabButton);
        
        /// <summary>
        /// OnTabChanged fires before CurrentTab is updated, so listeners get the outgoing tab
        /// first; the outgoing tab falls back to DefaultTab when none was current, and each Content
        /// is then told whether it is now active.
        /// </summary>
        private void OnTabChangeCompleted(TabButton newTabButton)
        {
            if (OnTabChanged != null)
            {
                OnTabChanged(CurrentTab, newTabButton);
            }
            
            var oldTabButton = CurrentTab ?? DefaultTab;
            CurrentTab = newTabButton;
            InTransition = false;
			if (oldTabButton != null && oldTabButton.Content != null)
				oldTabButton.Content.OnTabChangedCompleted(false);
            if (CurrentTab.Content != null)
                CurrentTab.Content.OnTabChangedCompleted(true);
        }

        private void TryMoveDiamond(TabButton newTabButton)
        {
            if (Diamond == null || newTabButton == null || newTabButton.VirtualDiamondPosition == null) return;

            // Adds a Node to the diamond if it has none so it can run actions; the move takes a
            // fixed 0.125 seconds, not AnimationTime.
            Node node = Diamond.GetOrAddComponent<Node>();
            var moveAnimation = new NodeActionMoveTo(0.125f, newTabButton.VirtualDiamondPosition.position, true, new Interpolator.Fade());
            node.RunAction(moveAnimation);
        }

        public void OnTabButtonSelected(TabButton tabButton)
        {
            // Ignores requests during a switch, for null, and for the tab already current.
            if (InTransition || tabButton == null || tabButton.Equals(CurrentTab))
                return;

            InTransition = true;

            TabButton[] tabButtons = GetComponentsInChildren<TabButton>();
            foreach (TabButton button in tabButtons)
            {
                if (!button.Equals(tabButton))
                {
					button.SetChecked(false, true);
                }
            }

            // With no current tab there is nothing to hide, so only the new content is shown.
            if (CurrentTab == null)
            {
                var direction = GetDirection(null, tabButton);
                tabButton.ShowTabContent(() =>
                {
                    OnTabChangeCompleted(tabButton);
                }, direction);
            }
            else
            {
                var dir = GetDirection(CurrentTab, tabButton);
                // Show starts only from the hide callback, so the panels animate one after the
                // other in the same direction.
                CurrentTab.HideTabContent(() =>
                    {
                        tabButton.ShowTabContent(() =>
                        {
                            OnTabChangeCompleted(tabButton);
                        }, dir);
                    }, dir);
            }

            // The diamond starts moving right away, in parallel with the content animation.
            TryMoveDiamond(tabButton);
        }

        // Code to determine the direction of 2 tabs with respect to each other, used ONLY to determine in which DIRECTION to animate stuff
        private TabAnimationDirection GetDirection(TabButton a, TabButton b)
        {
            // Fade ignores direction, so any value works.
            if (AnimationType == TabAnimationType.Fade)
                return TabAnimationDirection.Left;
            if (a == null)	// Default
            {
                if (AnimationType == TabAnimationType.MoveHorizontal)
                    return TabAnimationDirection.Left;
                else
                    return TabAnimationDirection.Top;
            }
            else
            {
                var bounds1 = a.GetMaxBounds();
                var bounds2 = b.GetMaxBounds();
                if (AnimationType == TabAnimationType.MoveHorizontal)
                {
                    // A new tab right of the old one gives Left, e.g. old center x 0 and new x
                    // 100, so content travels leftward; otherwise Right.
                    return bounds1.center.x < bounds2.center.x ? TabAnimationDirection.Left : TabAnimationDirection.Right;
                }
                else
                {
                    // A new tab below the old one gives Top. None also lands here, and its
                    // direction is unused.
                    return bounds1.center.y > bounds2.center.y ? TabAnimationDirection.Top : TabAnimationDirection.Bottom;
                }
            }
        }
        #endregion
    }
}
