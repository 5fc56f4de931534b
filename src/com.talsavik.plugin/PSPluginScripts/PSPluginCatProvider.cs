/*
 * Provides the PSPluginLogCategories enum as this plugin's log categories and enables the PSPlugin
 * category by default.
 */
using System;
using TaldaRio;

namespace PriroVio
{
    public class PSPluginCatProvider : LogCatProvider
    {
        public PSPluginCatProvider()
        {

        }

        public override Type GetCategories()
        {
            return typeof(PSPluginLogCategories);
        }

        public override bool IsDefaultEnabled(Enum category)
        {
            PSPluginLogCategories cat = (PSPluginLogCategories)category;
            switch (cat)
            {
                case PSPluginLogCategories.PSPlugin:
                    return true;
            }
            // Any category other than PSPlugin falls through to the base class default.
            return base.IsDefaultEnabled(category);
        }
    }
}
