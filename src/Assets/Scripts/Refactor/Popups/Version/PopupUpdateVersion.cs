/*
 * Builds a popup that cannot be dismissed and offers only to quit or open the app page.
 */
using TaldaRio;

public class PopupUpdateVersion : Popup
{
    public void Init()
    {
        Closable = false;

        GetChildButton("ButtonExit").OnTouched = delegate (Button x)
        {
            UnityEngine.Application.Quit();
        };

        GetChildButton("ButtonUpdate").OnTouched = delegate (Button x)
        {
            Utils.OpenAppPage();
        };
    }
}
