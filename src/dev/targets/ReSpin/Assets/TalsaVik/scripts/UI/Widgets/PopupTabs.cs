/*
 * Wires a tabbed popup. Each tab button scrolls the ScrollSnap body to its page, and each tab
 * change slides an arrow under the new tab and recolors every tab. OnAwake finds Body and the
 * arrow by child name when they are unassigned. It stops early, with no handlers attached, if Body
 * or its tabs are missing.
 */
using TaldaRio.Extensions;
using System.Collections.Generic;
using UnityEngine;

using TaldaRio.UI.Behaviours;

namespace TaldaRio
{
    public class PopupTabs : Popup
    {
        public ScrollSnap Body;
        public tk2dSprite TabsArrow;

        protected override void OnAwake()
        {
            base.OnAwake();

            if (!Body) 
            {
                Body = GetChildWidget<ScrollSnap>("Body");
            }
            if (Body)
            {
                if (Body.Tabs != null && Body.Tabs.Count > 0)
                {
                    for (int i = 0; i < Body.Tabs.Count; i++)
                    {
                        // Copied per iteration so each closure keeps its own index instead of
                        // sharing the loop variable.
                        var screen = i;
                        Body.Tabs[i].GetComponent<Button>().OnTouched = tabNow =>
                        {
                            Body.MoveTo(screen, true);
                        };
                    }
                }
                else
                {
                    // With no tabs, the arrow lookup below is skipped as well.
                    return;
                }

                Body.OnTabChanged -= OnTabsChanged;
                Body.OnTabChanged += OnTabsChanged;
            }
            else
            {
                return;
            }

            if (!TabsArrow)
            {
                TabsArrow = GetChildSprite("Arrow");
            }
        }

        protected virtual void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
        {
            // move arrow to new tab position
            if (TabsArrow)
            {
                var arrowNode = TabsArrow.GetOrAddComponent<Node>();
                // Stopping first keeps a quick second tab change from running alongside an
                // unfinished move.
                arrowNode.StopAllActions();
                // Only x follows the tab; y stays at the arrow's own height.
                var move = new NodeActionMoveTo(0.8f, new Vector2(newTab.transform.localPosition.x, TabsArrow.transform.localPosition.y),false)
                {
                    Interpolator = new Interpolator.ElasticOut(0.7f)
                };
                arrowNode.RunAction(move);
            }

            // mark the active tab colors
            for (int i = 0; i < tabs.Count; i++)
            {
                // Tabs are matched by name, so tabs that share a name would all get the active
                // colors.
                if (tabs[i].name.Equals(newTab.name))
                {
                    tk2dBaseSprite sprite = newTab.GetComponent<tk2dBaseSprite>();
                    tk2dTextMesh label = GetChildLabel(newTab.name + "/Label");
                    sprite.color = new Color32(27, 48, 115, 255);
                    label.color = new Color32(255, 172, 0, 255);
                }
                else
                {
                    tk2dBaseSprite sprite = tabs[i].GetComponent<tk2dBaseSprite>();
                    tk2dTextMesh label = GetChildLabel(tabs[i].name + "/Label");
                    sprite.color = new Color32(36, 64, 145, 255);
                    label.color = new Color32(74, 100, 158, 255);
                }
            }
        }
    }
}
