/*
 * Declares log category values for the plugin and its push controller.
 */
namespace PriroVio
{
    ////////////////////////////////
    // Unified Logging Categories //
    ////////////////////////////////
    public enum PSPluginLogCategories
    {
        PSPlugin,
        PushController,
    }
}
