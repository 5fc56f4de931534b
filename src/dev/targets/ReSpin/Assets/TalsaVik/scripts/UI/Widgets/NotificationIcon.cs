/*
 * Shows a numeric badge whose label text holds the count and whose scale animates on each change.
 * SetCount looks the label up on demand, picks an animation from the previous count, then stores
 * the count and writes it to the label. GetCount reads the number back by parsing that text.
 */
using UnityEngine;
using System;

namespace TaldaRio
{
    public class NotificationIcon : Node
    {
        [Header("Notifications")]
        public float AnimScale = 0.5f;

        private tk2dTextMesh labelCount;
        /// <summary>
        /// Starts at -1 so the first SetCount with any non-negative count passes the change check,
        /// and that first call takes the shrink-and-bounce branch.
        /// </summary>
        private int oldCount = -1;

        protected override void OnAwake()
        {
            base.OnAwake();

            CacheUI();
        }

        /// <summary>
        /// Caches the UI
        /// </summary>
        private void CacheUI()
        {
            if (labelCount == null)
            {
                labelCount = GetChildWidget<tk2dTextMesh>("LabelCount");
            }
        }

        public void SetCount(int count)
        {
            if (count != oldCount)
            {
                // Looks the label up here too in case it was not found when the node woke.
                CacheUI();

                // From zero, the icon starts at scale 0 and bounces up to AnimScale over 0.25s.
                // Otherwise it shrinks to 0.25 in 0.125s, then bounces back to AnimScale in
                // 0.125s.
                if (oldCount == 0)
                {
                    transform.localScale = Vector2.zero;

                    RunAction(new NodeActionScaleTo(0.25f, AnimScale, AnimScale)
                    {
                        Interpolator = new Interpolator.BounceOut()
                    });
                }
                else
                {
                    var firstScale = new NodeActionScaleTo(0.125f, 0.25f, 0.25f)
                    {
                        Interpolator = new Interpolator.Linear()
                    };

                    var secondScale = new NodeActionScaleTo(0.125f, AnimScale, AnimScale)
                    {
                        Interpolator = new Interpolator.BounceOut()
                    };

                    RunAction(new NodeActionSequence(firstScale, secondScale));
                }

                oldCount = count;
                labelCount.text = count.ToString();
            }
        }

        /// <summary>
        /// Gets current notification count
        /// </summary>
        public int GetCount()
        {
            try
            {
                // A missing label or text that is not an integer throws, and the catch turns
                // either case into 0.
                return Convert.ToInt32(labelCount.text);
            }
            catch (Exception e)
            {
                Debug.Log("Failed to get notification count, returning 0 intsead. " + e);
                return 0;
            }
        }
    }
}
