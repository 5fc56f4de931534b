/*
 * Builds a scrolling log of match bars, one per game, and keeps at most one bar selected at a
 * time. Init must run first: it creates the bar list, finds the scroll region and subscribes to
 * its drag event. UpdateMatches chains each new bar under the previous bar's "NextPosition" anchor
 * and then moves it into the scroll content. Touching a bar swaps its touch handler between
 * selecting and unselecting it. Dragging, hiding the widget or a tab change clears the selection
 * and asks the friend list to hide its menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Model.Match;

namespace TaldaRio.UI.Friends
{
    public class ContentMatchLog : TabContent
    {
        [Header("ContentMatchLog:")]
        public GameObject PrefabMatchLogBarWidget;

        private List<GameObject> matchBars;
        private GameObject selectedBar;
        private ScrollRegion scrollRegion;
        private WidgetFriendList widgetFriendList;

        public void Init(WidgetFriendList friendList)
        {
            // Five is only the starting capacity; the list grows as bars are added.
            matchBars = new List<GameObject>(5);
            widgetFriendList = friendList;
            scrollRegion = GetChildWidget<ScrollRegion>("ScrollMatchLog");
            scrollRegion.OnDrag += OnScrolled;
        }

        public void UpdateMatches(List<Game> gameList)
        {
            for (int i = 0; i < gameList.Count; ++i)
            {
                Game game = gameList[i];

                // The first bar is spawned at the scroll content, and each later one at the
                // previous bar's anchor, so bar positions stack one after another.
                Transform contentTransform = i == 0 ? scrollRegion.Content : matchBars.Last().GetComponent<WidgetMatchLogBar>().GetChildTransform("NextPosition");
                // For example, i = 3 gives "WidgetMatchLogBar03".
                string barName = string.Format("{0}{1}", "WidgetMatchLogBar", "0" + i);
                GameObject newMatchBar = InstantiateMatchBar(contentTransform, game, barName);
                newMatchBar.GetComponent<WidgetMatchLogBar>().OnTouched = BarSelected;
                matchBars.Add(newMatchBar);
            }
        }

        void BarSelected(Button barSelected)
        {
            // Puts the previously selected bar back in its unselected state and points its touch
            // handler back at selection.
            WidgetMatchLogBar lastSelected = selectedBar.IsNull() ? null : selectedBar.GetComponent<WidgetMatchLogBar>();
            lastSelected.Map(bar =>
            {
                bar.Unselect();
                bar.OnTouched = BarSelected;
            });

            selectedBar = barSelected.gameObject;
            WidgetMatchLogBar selectedBarWidget = selectedBar.GetComponent<WidgetMatchLogBar>();
            Debug.LogError(selectedBarWidget.GameInfo.ToString());
            selectedBarWidget.Select();
            // While a bar is selected, touching it again unselects it instead of selecting it
            // again.
            selectedBarWidget.OnTouched = _ => BarUnselected();
        }

        void BarUnselected()
        {
            // Returning early when nothing is selected lets scroll, hide and tab events call this
            // unconditionally without triggering HideMenu.
            if (selectedBar == null)
            {
                return;
            }
            WidgetMatchLogBar selectedBarWidget = selectedBar.GetComponent<WidgetMatchLogBar>();
            selectedBarWidget.Unselect();
            selectedBarWidget.OnTouched = BarSelected;
            selectedBar = null;
            widgetFriendList.HideMenu(false);
        }

        GameObject InstantiateMatchBar(Transform parent, Game game, string barName)
        {
            // The bar is placed at local zero under the anchor. Assigning transform.parent keeps
            // its world position, so it stays at the anchor but becomes a child of the content.
            // Scale is reset afterwards because reparenting keeps world scale rather than local
            // scale.
            GameObject newMatchBar = InstantiateObject(PrefabMatchLogBarWidget.gameObject, parent, Vector3.zero);
            newMatchBar.GetComponent<WidgetMatchLogBar>().Init(game);
            newMatchBar.transform.parent = scrollRegion.Content;
            newMatchBar.transform.localScale = Vector3.one;
            newMatchBar.name = barName;
            return newMatchBar;
        }

        public void OnHideWidget()
        {
            BarUnselected();
        }

        private void OnScrolled(ScrollRegion region, Vector2 newPosition)
        {
            // Unity's object-to-bool conversion is false for a null or destroyed region.
            if (region)
            {
                BarUnselected();
            }
        }

        public override void OnTabChangedCompleted(bool active)
        {
            base.OnTabChangedCompleted(active);
            BarUnselected();
            if (!active)
            {
                // The content is reset to the top, and its local y is scaled by 0.787; for
                // example, y = 200 becomes 157.4.
                scrollRegion.ScrollPositionVertical = 1f;
                Vector3 oldPosition = scrollRegion.Content.localPosition;
                float yOffset = oldPosition.y * 0.787f;
                scrollRegion.Content.localPosition = new Vector3(oldPosition.x, yOffset, oldPosition.z);
            }
        }
    }
}
