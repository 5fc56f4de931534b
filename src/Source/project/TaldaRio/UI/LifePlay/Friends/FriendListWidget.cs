/*
 * Shows a pooled, scrolling list of friends with a single selected row. Selecting a row opens the
 * friend list's menu at that row, and unselecting it hides the menu. Init hooks drag and
 * tab-change events and then binds the friend list manager's friend list as data. Each element the
 * pool spawns gets the select handler. The handlers are swapped on select and unselect so that
 * touching the selected row again clears it.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using UnityEngine;

namespace TaldaRio.UI.Friends
{
    [RequireComponent(typeof(TabContent))]
    [UIWidget(null, null, false, true)]
    public class FriendListWidget : ScrollListPooled<FriendListProvider, FriendListElementWidget>
    {
        private FriendListElementWidget selectedBar;
        private WidgetFriendList widgetFriendList;
        private TabContent tabContent;

        public void Init(WidgetFriendList friendList)
        {
            widgetFriendList = friendList;
            OnDrag += OnScrolled;

            // Fetches the TabContent, adding one if it is absent, so the tab-change subscription
            // always has a target.
            tabContent = this.GetOrAddComponent<TabContent>();
            tabContent.OnTabChanged += OnTabChanged;
            SetData(widgetFriendList.FriendListManager.FriendList);
        }

        protected override FriendListElementWidget SpawnNewItem(UITypes.IDataProvider data)
        {
            var element = base.SpawnNewItem(data);
            // Recycled or newly spawned, every element starts out wired to selection.
            element.OnSelected = BarSelected;
            return element;
        }

        void BarSelected(FriendListElementWidget barSelected)
        {
            selectedBar.Map(bar =>
            {
                bar.Unselect();
                bar.OnSelected = BarSelected;
            });

            selectedBar = barSelected;
            selectedBar.Select();
            // Once a row is selected, its next touch unselects it rather than reselecting it.
            selectedBar.OnSelected = _ => BarUnselected();
            // The menu is anchored to the selected row's transform and receives that row's data.
            widgetFriendList.ShowMenu(selectedBar.transform, selectedBar.Data);
        }

        public void BarUnselected()
        {
            if (selectedBar == null)
            {
                return;
            }
            selectedBar.Unselect();
            selectedBar.OnSelected = BarSelected;
            selectedBar = null;
            // Runs only when a row was actually selected, so repeated calls from scroll, hide or
            // tab events do not hide the menu twice.
            widgetFriendList.HideMenu(false);
        }

        private void OnScrolled(ScrollRegion region, Vector2 newPosition)
        {
            if (region)
            {
                BarUnselected();
            }
        }

        public void OnHideWidget()
        {
            BarUnselected();
        }

        private void OnTabChanged(bool active)
        {
            BarUnselected();
            if (!active)
            {
                ScrollPositionVertical = 1f;
                Vector3 oldPosition = Content.localPosition;
                float yOffset = oldPosition.y * 0.787f;
                // For example, a content y of 100 becomes 78.7 after the reset.
                Content.localPosition = new Vector3(oldPosition.x, yOffset, oldPosition.z);
            }
        }
    }
}
