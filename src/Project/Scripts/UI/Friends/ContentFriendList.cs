/*
 * Shows friends as a chain of bar widgets inside a scroll region, reusing bar objects between
 * updates and hiding the extras. It tracks one selected bar whose touch handler switches between
 * selecting and unselecting, and it asks the owning WidgetFriendList to show or hide a menu. Init
 * must run before UpdateFriends, because it creates the bar list and finds the scroll region.
 * Scrolling, hiding and tab changes all clear the selection.
 */
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
    public class ContentFriendList : TabContent
    {
        [Header("ContentFriendList:")]
        public GameObject PrefabFriendBarWidget;

        private List<GameObject> friendBars;
        private GameObject selectedBar;

        private ScrollRegion scrollRegion;
        private WidgetFriendList widgetFriendList;

        public void Init(WidgetFriendList friendList)
        {
            this.friendBars = new List<GameObject>(5);
            this.widgetFriendList = friendList;

            this.scrollRegion = this.GetChildWidget<ScrollRegion>("ScrollFriends");
            this.scrollRegion.OnDrag += this.OnScrolled;
        }

        /// <summary>
        /// Reuses existing bars for the first entries and creates new ones past the end. With 3
        /// bars and 5 friends, bars 0 to 2 are re-initialised and bars 3 and 4 are created. With 2
        /// friends, bar 2 is hidden and unselected first if it was selected.
        /// </summary>
        public void UpdateFriends(List<FriendExtract> friendList)
        {
            for (var i = 0; i < friendList.Count; i++)
            {
                var friend = friendList[i];

                if (i > this.friendBars.Count - 1)
                {
                    // NOTE: Try to ensure order in widget.
                    var parentTransform = (i == 0) ? this.scrollRegion.Content : this.friendBars.Last().GetComponent<WidgetFriendBar>().GetChildTransform("NextPosition");

                    // Index 12 gives "WidgetFriendBar012", because "0" is always placed before the
                    // index.
                    var name = string.Format("WidgetFriendBar0{0}", i);
                    var friendBar = this.InstantiateFriendBar(parentTransform, friend, name);
                    friendBar.GetComponent<WidgetFriendBar>().OnTouched = this.BarSelected;
                    this.friendBars.Add(friendBar);

                }
                else
                {
                    var friendBar = this.friendBars[i];
                    friendBar.SetActive(true);
                    friendBar.GetComponent<WidgetFriendBar>().Init(friend);
                }
            }

            for (var i = friendList.Count; i < this.friendBars.Count; i++)
            {
                if (this.friendBars[i] == this.selectedBar)
                {
                    this.BarUnselected();
                }

                this.friendBars[i].SetActive(false);
            }
        }

        /// <summary>
        /// Gives the previously selected bar its select handler back, then rebinds the new bar so a
        /// second touch unselects it and hides the menu.
        /// </summary>
        private void BarSelected(Button barSelected)
        {
            var lastSelectedFriendBar =
                (this.selectedBar != null)
                    ? this.selectedBar.GetComponent<WidgetFriendBar>()
                    : null;

            lastSelectedFriendBar.Map(bar =>
            {
                bar.Unselect();
                bar.OnTouched = this.BarSelected;
            });

            this.selectedBar = barSelected.gameObject;

            var widgetBar = this.selectedBar.GetComponent<WidgetFriendBar>();
            widgetBar.Select();
            widgetBar.OnTouched = _ => { this.BarUnselected(); };

            this.widgetFriendList.ShowMenu(this.selectedBar.transform, widgetBar.friendInfo);
        }

        /// <summary>
        /// Does nothing when no bar is selected, so it is safe to call from every clearing path.
        /// </summary>
        public void BarUnselected()
        {
            if (this.selectedBar == null)
            {
                return;
            }

            var widgetBar = this.selectedBar.GetComponent<WidgetFriendBar>();
            widgetBar.Unselect();
            widgetBar.OnTouched = this.BarSelected;

            this.selectedBar = null;

            this.widgetFriendList.HideMenu();
        }

        private GameObject InstantiateFriendBar(Transform parent, FriendExtract friend, string barName)
        {
            var friendBar = InstantiateObject(this.PrefabFriendBarWidget.gameObject, parent, Vector3.zero);

            var bar = friendBar.GetComponent<WidgetFriendBar>();
            bar.Init(friend);

            // Reparents the new bar to the scroll content and resets its scale to one.
            friendBar.transform.parent = this.scrollRegion.Content;
            friendBar.transform.localScale = Vector3.one;
            friendBar.name = barName;

            // The no-friends label is turned off through SetActiveFriendsLabel once a bar is
            // created, but only while it is active.
            this.widgetFriendList.NoFriendsLabel.Map(obj =>
            {
                if (this.widgetFriendList.NoFriendsLabel.IsActive())
                {
                    this.widgetFriendList.SetActiveFriendsLabel(false);
                }
            });

            return friendBar;
        }

        private void OnScrolled(ScrollRegion region, Vector2 newPosition)
        {
            // Any drag reported with a region closes the selection and its menu.
            if (region)
            {
                this.BarUnselected();
            }
        }

        public void OnHideWidget()
        {
            this.BarUnselected();
        }

        public override void OnTabChangedCompleted(bool active)
        {
            base.OnTabChangedCompleted(active);

            this.BarUnselected();

            // When the tab becomes inactive, the vertical scroll is reset to 1 and the content's
            // local y is scaled by 0.787, so y 100 becomes 78.7.
            if (!active)
            {
                this.scrollRegion.ScrollPositionVertical = 1;
                var localPos = this.scrollRegion.Content.localPosition;
                var newY = localPos.y * 0.787f;
                this.scrollRegion.Content.localPosition = new Vector3(localPos.x, newY, localPos.z);
            }
        }

        // End ContentFriendList
    }
}
