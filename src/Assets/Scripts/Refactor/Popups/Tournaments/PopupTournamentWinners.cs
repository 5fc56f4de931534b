/*
 * Shows a tournament's results as a paged popup with one tab and content page per round plus a
 * final winners page, all instantiated from prefabs at runtime. Init stores the tournament, builds
 * tabs and pages through InitTabButtons, clamps the requested round to the tab range and reloads
 * the ScrollSnap to open on it. OnAwake must run before Init, because it caches the snap widget,
 * content root and arrow the build uses. When the snap widget reports a tab change, the arrow
 * slides under the new tab and tab colours mark the selection.
 */
using TaldaRio.Extensions;
using TaldaRio.UI.Behaviours;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Tournaments
{
    public class PopupTournamentWinners : Popup
    {
        public GameObject WidgetTournamentTab;
        public GameObject WidgetTournamentRoundContent;
        public GameObject WidgetTournamentWinnersContent;

        private Tournament tournament;
        private int actualRound;
        private ScrollSnap snapWidget;
        private GameObject mainContent;

        private tk2dSprite tabsArrow;
        private List<Button> tabButtons;

        protected override void OnAwake()
        {
            base.OnAwake();

            GetChildButton("ButtonClose").OnTouched = _ =>
            {
                Close();
            };

            snapWidget = GetChildWidget<ScrollSnap>("Body");
            mainContent = GetChildGameObject("MainContent");
            tabsArrow = GetChildSprite("Arrow");
        }

        public void Init(Tournament tournament, int actualRound)
        {
            this.tournament = tournament;

            InitTabButtons();
            // Needs tabButtons, so it runs after InitTabButtons. With 3 rounds there are 4 tabs:
            // -1 becomes 0, 7 becomes 3 (the winners page) and 2 stays 2.
            this.actualRound = actualRound >= 0 ? (actualRound < tabButtons.Count ? actualRound : tabButtons.Count - 1) : 0;
            snapWidget.StartingScreen = this.actualRound;
            snapWidget.Reload();
        }

        private void InitTabButtons()
        {
            // Removing the handler before adding it keeps a repeated Init from subscribing it
            // twice.
            snapWidget.OnTabChanged -= OnTabsChanged;
            snapWidget.OnTabChanged += OnTabsChanged;

            tabButtons = new List<Button>();
            snapWidget.Tabs = new List<GameObject>();

            GameObject headerObject = GetChildGameObject("BgHeader");
            float headerWidth = headerObject.GetBounds().size.x;
            // The header is split into equal slots, one per round plus the winners tab. A 600-wide
            // header with 3 rounds gives 150 per tab, and the first tab is centred at -225.
            float tabWidth = headerWidth / (tournament.Rounds.Count + 1);
            Vector2 initialPos = new Vector2(-headerWidth / 2 + tabWidth / 2, 0);
            Vector2 tabDims = new Vector2(0, 0);

            float tabScale = 1;

            // Two marker objects give the first page's position and the spacing between pages;
            // only the x spacing is applied.
            Vector3 contentPosition = GetChildGameObject("VirtualPositionRoundContent1").transform.position;
            Vector3 realDistanceBtwContent = GetChildGameObject("VirtualPositionRoundContent2").transform.position - contentPosition;

            for (int i = 0; i < tournament.Rounds.Count + 1; i++)
            {
                // Copied so each button's lambda keeps its own index instead of the loop
                // variable's final value.
                int screen = i;
                GameObject tabObject = InstantiateObject(WidgetTournamentTab, headerObject.transform);
                tk2dSlicedSprite sprite = tabObject.GetComponent<tk2dSlicedSprite>();

                // The scale is measured on the first tab only and reused for the rest, since every
                // tab comes from the same prefab.
                if (i == 0)
                {
                    tabDims = sprite.dimensions;
                    float tabObjectWidth = tabObject.GetBounds().size.x;
                    tabScale = tabWidth / tabObjectWidth;

                    tabDims.x *= tabScale;
                }

                sprite.dimensions = tabDims;

                tabObject.transform.localPosition = initialPos;

                Transform label = tabObject.transform.FindChild("Label");
                // The last tab reads as the winners tab, the one before it as the final, and
                // earlier tabs are numbered from 1.
                label.GetComponent<tk2dTextMesh>().text = i == tournament.Rounds.Count ? Locales.Instance.Get("PopupTournamentWinners.Winners") : (i == tournament.Rounds.Count - 1 ? Locales.Instance.Get("PopupTournamentWinners.Final") : Locales.Instance.Get("PopupTournamentWinners.Round", (i + 1)));
                label.transform.localScale = new Vector2(tabScale, tabScale);

                tabButtons.Add(tabObject.GetComponent<Button>());
                tabButtons[i].OnTouched = _ =>
                {
                    snapWidget.MoveTo(screen);
                };

                snapWidget.Tabs.Add(tabObject);

                GameObject content;
                if (i < tournament.Rounds.Count)
                {
                    content = InstantiateObject(WidgetTournamentRoundContent, mainContent.transform);
                    content.GetComponent<WidgetTournamentRoundContent>().Init(tournament.Rounds[Mathf.Min(i, tournament.Rounds.Count - 1)].Id, defaultZ);
                }
                else
                {
                    content = InstantiateObject(WidgetTournamentWinnersContent, mainContent.transform);
                    // The winners page gets the last round's Id along with the whole tournament.
                    content.GetComponent<WidgetTournamentWinnersContent>().Init(tournament.Rounds[tournament.Rounds.Count - 1].Id, defaultZ, tournament);
                }

                content.transform.position = contentPosition;

                initialPos.x += tabWidth;
                contentPosition.x += realDistanceBtwContent.x;
            }
        }

        private void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
        {
            Node arrowNode = tabsArrow.GetOrAddComponent<Node>();
            // Stopping the running move first keeps quick tab changes from stacking animations on
            // the arrow.
            arrowNode.StopAllActions();

            // Only x follows the new tab; the arrow keeps its own y and eases over 0.8 seconds
            // with an elastic overshoot.
            arrowNode.RunAction(new NodeActionMoveTo(0.8f, new Vector2(newTab.transform.localPosition.x, tabsArrow.transform.localPosition.y), false, new Interpolator.ElasticOut(0.7f)));

            for (int i = 0; i < tabs.Count; i++)
            {
                tk2dBaseSprite tabSprite = tabs[i].GetComponent<tk2dBaseSprite>();
                tk2dTextMesh textMesh = tabSprite.transform.FindChild("Label").GetComponent<tk2dTextMesh>();
                // The selected tab gets a darker fill with an orange label, and all other tabs are
                // reset to the lighter unselected colours.
                if (tabs[i].Equals(newTab))
                {
                    tabSprite.color = new Color32(27, 48, 115, 255);
                    textMesh.color = new Color32(255, 172, 0, 255);
                }
                else
                {
                    tabSprite.color = new Color32(36, 64, 145, 255);
                    textMesh.color = new Color32(74, 100, 158, 255);
                }
            }
        }
    }
}
