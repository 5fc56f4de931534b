/*
 * Reports whether the game runs on a mobile platform; it always answers true.
 */
namespace TaldaRio.UI
{
    public static class UIUtils
    {
        public static bool IsMobilePlatform()
        {
            return true;
        }
    }
}
