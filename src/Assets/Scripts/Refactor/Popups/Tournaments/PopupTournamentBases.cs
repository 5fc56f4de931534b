/*
 * Declares a popup type that adds nothing to PopupGeneric's behaviour.
 */
namespace TaldaRio.Tournaments
{
    public class PopupTournamentBases : PopupGeneric
    {
    }
}
