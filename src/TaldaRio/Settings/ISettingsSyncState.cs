/*
 * Declares settings sync modes: not syncing, complete sync or save only.
 */
namespace TaldaRio.Settings
{
    public enum SyncSettingsState
    {
        NotSyncing,
        CompleteSync,
        SaveOnly
    }
}
