/*
 * Builds a grid of menu option widgets from the "elements" array in the global
 * "metro_properties_v2" properties. On start, the column spacing is measured from two placeholder
 * children before InitButtons runs. Elements are kept only for platform "all" or "mobile", for
 * scene "all" or the matching lobby or game scene, and, when marked admin, only for admin players.
 * GetNumSpaces applies the same filter to count grid cells, and InitButtons places one widget per
 * kept element, moving right and wrapping to a new row. Closing saves user settings before the
 * base close.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System.Collections;
using UnityEngine;

public class PopupMenuOptions : Popup
{
	public GameObject MenuOptionWidget;

	private const string METRO_PROPERTIES = "metro_properties_v2";

	private Vector3 posFirst;

	private float offsetX;

	public PopupMenuOptions ()
	{
	}

	protected override void OnStart ()
	{
		base.OnStart ();

		posFirst = GetChildGameObject ("PosFirst").transform.localPosition;
		var posSecond = GetChildGameObject ("PosSecond").transform.localPosition;
		// offsetX is the distance between two adjacent columns. Every placement step is a multiple
		// of it.
		offsetX = posSecond.x - posFirst.x;

		InitButtons ();

		UpdateSortingOrder ();
	}

	/// <summary>
	/// Each kept element adds column_size times row_size cells, each defaulting to 1. For example,
	/// one 2x1 element and two 1x1 elements give 4. A null array gives 0. The filter must stay
	/// identical to the one in InitButtons, or the row width will not match the placed widgets.
	/// </summary>
	private int GetNumSpaces (ArrayList metroContent)
	{
		int result = 0;
		if (metroContent == null) {
			return result;
		}
		var max = metroContent.Count;
		for (var i = 0; i < max; i++) {
			var element = metroContent [i] as Hashtable;
			var platform = element.GetString ("platform", "all");
			var scene = element.GetString ("scene", "all");
			var onlyAdmin = element.GetBool ("admin", false);

			if (platform != "all" && platform != "mobile") {
				continue;
			}

			var isAllowedInScene =
                scene == "all" || (Node.CurrentScene.IsLobby && scene == "lobby") || (Node.CurrentScene.IsGame && scene == "game");

			if (!isAllowedInScene) {
				continue;
			}

			if (onlyAdmin && !gameClient.IsPlayerAdmin ()) {
				continue;
			}

			var columns = element.GetInt ("column_size", 1);
			var rows = element.GetInt ("row_size", 1);
			result += columns * rows;
		}

		return result;
	}

	private void InitButtons ()
	{
		var propVersion = GameController.GetGlobalInt ("version", 1, METRO_PROPERTIES);
		var propNumRows = GameController.GetGlobalInt ("height", 3, METRO_PROPERTIES);
		var arrayData = GameController.GetGlobalArray ("elements", null, METRO_PROPERTIES);
		var totalSpaces = GetNumSpaces (arrayData);
		// This is the number of columns that fill a row before wrapping. For example, 7 cells over
		// a height of 3 gives ceil(2.33) = 3.
		var maxPerColumn = Mathf.CeilToInt (totalSpaces / (float)propNumRows);

        if (arrayData == null || arrayData.Count == 0)
        {
            Debug.LogError("No se han encontrado las propiedades en el admin para: " + METRO_PROPERTIES);
            return;
        }

		var buttonAdmin = GetChildButton ("ButtonAdminMenu");

		if (buttonAdmin != null) {
			var visible = AdminMenu.CanShowMenuButton ();
			buttonAdmin.SetActive (visible);

			if (visible) {
				buttonAdmin.OnTouched = (x) => {
					AdminMenu.Open ();
					Close ();
				};
			}
		}

		// Rows are spaced evenly from posFirst.y down to -posFirst.y. For example, posFirst.y =
		// 150 with 3 rows gives offsetY = 150, so rows sit at 150, 0 and -150.
		var offsetY = Mathf.Abs (posFirst.y * 2) / (propNumRows - 1);
		var tmpPos = posFirst;
		var grid = GetChildGameObject ("ItemsVirtualPosition/Content");
		var currentItemIndex = 0;

		for (var i = 0; i < arrayData.Count; i++) {			
			var element = arrayData [i] as Hashtable;
			var platform = element.GetString ("platform", "all");
			var scene = element.GetString ("scene", "all");
			var onlyAdmin = element.GetBool ("admin", false);

			if (platform != "all" && platform != "mobile") {
				continue;
			}

			var isAllowedInScene =
                scene == "all" || (Node.CurrentScene.IsLobby && scene == "lobby") || (Node.CurrentScene.IsGame && scene == "game");

			if (!isAllowedInScene) {
				continue;
			}

			if (onlyAdmin && !gameClient.IsPlayerAdmin ()) {
				continue;
			}

			var instance = InstantiateObject (MenuOptionWidget, grid.transform);
			instance.GetComponent<MenuOptionWidget> ().Init (this, element, propVersion, offsetX);

			var numCols = element.GetInt ("column_size", 1);
			var numRows = element.GetInt ("row_size", 1);
			// A wide widget is centred over its cells: x shifts by half its extra columns before
			// placing, then advances past the other half plus one column. With offsetX 100 and
			// numCols 2, that is +50 and then +150, which is two cells.
			tmpPos.x += offsetX * .5f * (numCols - 1);
			instance.transform.localPosition = new Vector3 (tmpPos.x, tmpPos.y);
			tmpPos.x += offsetX + offsetX * .5f * (numCols - 1);
			currentItemIndex += numCols;

			// Only the column count decides wrapping. A row_size above 1 does not push later rows
			// down.
			if (currentItemIndex >= maxPerColumn) {
				currentItemIndex = 0;
				tmpPos.x = posFirst.x;
				tmpPos.y -= offsetY;
			}
		}
	}

	public override void Close ()
	{
		// Settings are saved before the base close tears the popup down.
		GameClient.SaveUserSettings ();
		base.Close ();
	}
}
