/*
 * Corner button that, after the base touch handling, opens the invite-friends popup and
 * initialises it.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    public class InviteCornerButton : CornerMenuButton
    {
        protected override void NotifyTouched()
        {
            base.NotifyTouched();

            OpenPopup<PopupInviteFriends>(p =>
            {
                p.Init();
            });
        }
    }
}
