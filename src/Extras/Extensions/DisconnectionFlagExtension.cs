/*
 * Bit-mask tests on a DisconnectionFlag value, one per flag; each is true only when all of that
 * flag's bits are set, whatever other flags the value carries.
 */
namespace TaldaRio
{
    public static class DisconnectionFlagExtensions 
    {
        public static bool GoToLogin(this DisconnectionFlag flag)
        {
            return (flag & DisconnectionFlag.GoToLogin) == DisconnectionFlag.GoToLogin;
        }

        public static bool ClearToken(this DisconnectionFlag flag)
        {
            return (flag & DisconnectionFlag.ClearToken) == DisconnectionFlag.ClearToken;
        }

        public static bool SfsOnly(this DisconnectionFlag flag)
        {
            return (flag & DisconnectionFlag.SfsOnly) == DisconnectionFlag.SfsOnly;
        }
    }
}
