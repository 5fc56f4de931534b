/*
 * Fills a grid with one widget per other game in the supplied array, lays the grid out, and slides
 * the popup in from below and back out. An entry is skipped when it has no "android" icon string,
 * when its gameName matches the current game ignoring case, or when the locale lacks
 * "PopupMoreGames.<gameName>". Each widget gets the name, the icon and this popup's sprite.
 */
using UnityEngine;
using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupMoreGames : Popup
{
	private enum GameNames: int 
    { 
        bingo = 0, 
        parchis = 1, 
        domino = 2, 
        numbies = 3, 
        chupate = 4, 
        buraco = 5, 
        chinchon = 6, 
        wheeloffortune = 7, 
        locoslots = 8        
    }

    public GameObject moreGamesWidgetPrefab;

    public void Init(ArrayList games)
    {
        var container = GetChildGameObject("Content");
        var parentSprite = GetComponent<tk2dBaseSprite>();

        for (int i = 0; i < games.Count; i++ )
        {
            var item = games[i] as Hashtable;
            string icon = item["android"] as string;
            if (icon == null)
            {
                continue;
            }
            // gameName is read with ToString, so every entry that reaches this point needs that
            // key.
            string gameName = item["gameName"].ToString();
            if (gameName.EqualsIgnoreCase(ProjectSettings.GetGameName()))
            {
                continue;
            }
            var gameAwaitingStart = Locales.Instance.Get("PopupMoreGames." + gameName);
            if (gameAwaitingStart == null)
            {
                continue;
            }
            var go = (GameObject)Instantiate(moreGamesWidgetPrefab);
            var mgw = go.GetComponent<MoreGamesWidget>();
            mgw.Init(gameName, icon, parentSprite);
            go.transform.parent = container.transform;
        }

        var buttonClose = GetChildButton("ButtonClose");
        if (buttonClose)
        {
            buttonClose.OnTouched = (_) => Close();
        }
        // Layout runs once, after all widgets are parented, so it positions the full set.
        container.GetComponent<GridLayout>().Layout();
        UpdateSortingOrder();
    }

    public override void IntroTween()
    {
        // The popup starts 1000 units below and moves to zero over one second with an elastic
        // overshoot.
        transform.position = new Vector3(0, -1000, 0);
        var a1 = new NodeActionMoveTo(1, Vector2.zero, false, new Interpolator.ElasticOut(0.6f));
        RunAction(a1);
    }

    public override void OutroTween()
    {
        var a1 = new NodeActionMoveTo(0.5f, new Vector2(0, -1000), false, new Interpolator.ElasticIn(0.6f));
        var a4 = new NodeActionInvoke(delegate
        {
            Destroy(gameObject);
        });
        // The sequence makes destruction wait until the 0.5 s slide down has finished.
        var a = new NodeActionSequence(new NodeAction[] { a1, a4 });
        RunAction(a);
    }
}
