/*
 * Scroll list of past matches, fed from FriendListManager.MatchList, that keeps at most one row
 * selected. Selecting a row tints it and rewires its OnSelected so that a second tap unselects it.
 * It also asks WidgetFriendList to show the match menu beside the row. Scrolling, hiding the panel
 * or changing tab unselects the row and hides the menu. Init must run before any selection,
 * because those paths use widgetFriendList.
 */
using TaldaRio.Extensions;
using TaldaRio.Model.Match;
using TaldaRio.UI;
using UnityEngine;
using Locales = TaldaRio.Locales;

namespace TaldaRio.UI.Friends
{
	[RequireComponent(typeof(TabContent))]
	[UIWidget(null, null, false, true)]
	public class MatchListWidget : ScrollListPooled<GameListProvider, MatchListElementWidget> {

		private MatchListElementWidget selectedBar;

		private WidgetFriendList widgetFriendList;
		private TabContent tabContent;

		/// <summary>
		/// Ensures the match list is requested only the first time the tab becomes active.
		/// </summary>
		private bool firstActive = true;

		public void Init(WidgetFriendList friendList) {

			widgetFriendList = friendList;

			this.OnDrag += OnScrolled;
			tabContent = this.GetOrAddComponent<TabContent>();
			tabContent.OnTabChanged += OnTabChanged;

			SetData(widgetFriendList.FriendListManager.MatchList);
		}

		protected override MatchListElementWidget SpawnNewItem(UITypes.IDataProvider data) {
			MatchListElementWidget widget = base.SpawnNewItem(data);
			// Every new pooled row starts wired to select.
			widget.OnSelected = BarSelected;
			return widget;
		}

		private void BarSelected(MatchListElementWidget barSelected) {
			// Restores any previously selected row to its unselected colours and to the select
			// handler before the new row takes over.
			selectedBar.Map(bar => {
				bar.Unselect();
				bar.OnSelected = BarSelected;
			});

			selectedBar = barSelected;
			selectedBar.Select();
			// While this row stays selected, tapping it again unselects it instead of reselecting
			// it.
			selectedBar.OnSelected = _ => BarUnselected();
			
			widgetFriendList.ShowMenu(selectedBar.transform, selectedBar.Data);
		}

		private void BarUnselected() {
			if (selectedBar == null)
				return;

			selectedBar.Unselect();
			selectedBar.OnSelected = BarSelected;

			selectedBar = null;

			widgetFriendList.HideMenu();
		}

		private void OnScrolled(ScrollRegion region, Vector2 newPosition) {
			if (region)
				BarUnselected();
		}

		public void OnHideWidget() {
			BarUnselected();
		}

		public void OnTabChanged(bool active) {
			BarUnselected();
			if (!active) {
				// On deactivation, scrolls back to position 1 and scales the content's y by 0.787;
				// for example, y of 100 becomes 78.7.
				this.ScrollPositionVertical = 1;
				Vector3 position = Content.localPosition;
				float offset = position.y * 0.787f;
				Content.localPosition = new Vector3(position.x, offset, position.z);
			}
			else {
				if (firstActive) {
					firstActive = false;
					// Requests the match list once, passing 0 and 20.
					PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestMatchList(0, 20);
				}
			}
		}
	}
}
