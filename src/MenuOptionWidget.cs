using System.Collections;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

// One tile of the options "metro" menu, from an element of the global property "metro_properties_v2":
// {name (locale key), image (graphics resource), column_size, row_size, command, content {}, data {}}.
// Touching it runs the campaign command and closes the menu.
public class MenuOptionWidget : Button
{
	public void Init(PopupMenuOptions popup, Hashtable element, int version, float offsetX)
	{
		int columns = element.GetInt("column_size", 1);
		int rows = element.GetInt("row_size", 1);
		tk2dSlicedSprite background = GetComponent<tk2dSlicedSprite>();
		if (background != null)
		{
			Vector2 size = background.dimensions;
			background.dimensions = new Vector2(size.x + offsetX * (columns - 1) / background.scale.x, size.y * rows);
		}

		string title = element.GetString("name", string.Empty);
		SetLabel(Locales.Instance.GetDefault(title, title));

		string image = element.GetString("image", string.Empty);
		GameObject imageHolder = GetChildGameObject("Image");
		if (!string.IsNullOrEmpty(image) && imageHolder != null)
		{
			DownloadGraphicsResources(image, imageHolder, DownloadController.CacheType.Version, version);
		}

		string command = element.GetString("command", string.Empty);
		Hashtable content = element.GetHash("content", new Hashtable());
		Hashtable data = element.GetHash("data", new Hashtable());
		OnTouched = _ =>
		{
			CampaignCommandProcessor.ProcessCommand(command, content, data);
			popup.Close();
		};
	}
}
