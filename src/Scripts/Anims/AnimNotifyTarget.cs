/*
 * Lets one notify act on other notifies of type T in the same animation, found by tag. CanTrigger
 * parses the comma-separated TargetTags into targetTags and refuses to trigger when none remain.
 * OnTiggerNotify then picks tags according to Election and calls TriggerOnTarget for every notify
 * found under each picked tag. OnTiggerNotify reads targetTags, so it relies on CanTrigger having
 * run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    [Serializable]
    public class AnimNotifyTargetNotifyData
    {
        public string TargetTags;
        public ElectionType Election;
    }

    public abstract class AnimNotifyTarget<T> : AnimNotify where T : AnimNotify
    {


        public AnimNotifyTargetNotifyData TargetData = new AnimNotifyTargetNotifyData();


        string[] targetTags;

        int index;

        protected AnimNotifyTarget()
        {

        }

        protected string[] GetTags()
        {
            // Empty entries are dropped, so "a,,b" gives two tags; spaces are kept, and a null or
            // empty string gives null.
            return !string.IsNullOrEmpty(TargetData.TargetTags) ? TargetData.TargetTags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
        }

        protected override bool CanTrigger(string triggerName)
        {
            if (!base.CanTrigger(triggerName))
            {
                return false;
            }
            // Parsed again on every check, so edits to TargetTags take effect on the next trigger.
            targetTags = GetTags();
            return targetTags != null && targetTags.Length > 0;
        }

       

        private void TriggerTag(string targetTag)
        {
            if (!string.IsNullOrEmpty(targetTag))
            {

                var notifies = AnimInstance.FindNotifies<T>(targetTag);
                if (notifies != null)
                {
                    foreach (var item in notifies)
                    {
                        TriggerOnTarget(item);
                    }
                }
                else
                {
                    // Only a null result is logged; an empty collection triggers nothing.
                    Log(string.Format("No notify was found with tag {0}", targetTag));
                }
            }
        }

        protected override void OnTiggerNotify()
        {

            var tagsUsed = new List<string>();

            switch (TargetData.Election)
            {
                case ElectionType.Random:
                    tagsUsed.Add(targetTags.PickRandom());
                    break;
                case ElectionType.Sequence:
                    // index keeps counting and is wrapped by the tag count, so with three tags
                    // successive triggers use 0, 1, 2, 0.
                    tagsUsed.Add(targetTags[Utils.Mod(index, targetTags.Length)]);
                    index++;
                    break;
                default:
                    // Any other election triggers every tag in order.
                    tagsUsed.AddRange(targetTags);
                    break;
            }

            foreach (var tag in tagsUsed)
            {
                TriggerTag(tag);
            }
        }

        protected abstract void TriggerOnTarget(T target);
    }
}
