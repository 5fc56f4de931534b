/*
 * Builds one friend entry from a nested string-keyed dictionary, taking id, name and
 * picture.data.url, with empty strings for a missing id or name. Selection starts false and is
 * flipped by ToggleSelected or set by Select.
 */
using System.Collections.Generic;
using TaldaRio;

public class FacebookFriend
{
    public FacebookFriend( Dictionary<string, object> data )
    {
        this.id = data.ContainsKey("id") ? (string)( data["id"] ) : string.Empty;
        this.name = data.ContainsKey("name") ? (string)( data["name"] ) : string.Empty;
        // urlImage stays null, not empty, when the picture or data key is absent.
        if(data.ContainsKey("picture"))
        {
            var picDict = data["picture"] as Dictionary<string, object>;
            if(picDict.ContainsKey("data"))
            {
                var picUrlDict = picDict["data"] as Dictionary<string, object>;
                this.urlImage = picUrlDict.ContainsKey("url") ? (string)picUrlDict["url"] : string.Empty;
            }
        }
        this.selected = false;
    }

    public string id { get; private set; }
    public string name { get; private set; }
    public string urlImage { get; private set; }
    public bool selected { get; private set; }

    public void ToggleSelected()
    {
        this.selected = !this.selected;
    }

    public void Select( bool select )
    {
        this.selected = select;
    }
}
