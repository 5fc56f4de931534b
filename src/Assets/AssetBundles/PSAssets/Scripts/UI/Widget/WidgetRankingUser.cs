/*
 * Fills one ranking row: remote avatar, nickname, localized level, weekly XP, position label and
 * medal sprite. Every child is optional and is skipped when absent. WidgetRankingContent calls
 * Init for server entries. With UseLocalPlayerAvatar set, OnStart instead fills the row from the
 * local player with position 0.
 */
using Extensions = TaldaRio.Extensions;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class WidgetRankingUser : Node
    {
        public bool UseLocalPlayerAvatar = false;

        protected override void OnStart()
        {
            base.OnStart();

            if (UseLocalPlayerAvatar)
            {
                // Position 0 hides the position label; the default z is left unchanged.
                Init(gameClient.GetPlayerTalsavikId(), 0, gameClient.GetPlayerName(), gameClient.Player.UserVariables.Level, gameClient.Player.UserVariables.WeekPoints);
            }
        }

        public void Init(long userId, int pos, string nickName, long level, long weekPoints, int _defaultZ = 0)
        {
            // A _defaultZ of 0 means "keep the current defaultZ", so a real z of 0 cannot be set
            // through this parameter.
            defaultZ = (_defaultZ != 0) ? _defaultZ : defaultZ;

            var remoteAvatarObj = GetChildGameObject("UserAvatar");

            if (remoteAvatarObj)
            {
                var userAvatarRemoteSprite = remoteAvatarObj.GetComponent<AvatarRemoteSprite>();
                if (userAvatarRemoteSprite != null)
                {
                    // The callback runs whatever the success flag is and shrinks the remote
                    // renderer to 90% of its x scale on both axes. For example, x 1.0 becomes
                    // (0.9, 0.9); z becomes 0 through the Vector2 conversion.
                    userAvatarRemoteSprite.SetAvatarSprite(userId, AvatarRemoteSprite.AvatarType.MediumAvatar, success =>
                    {
                        if (userAvatarRemoteSprite.RemoteRenderer)
                        {
                            var scale = userAvatarRemoteSprite.RemoteRenderer.transform.localScale.x * 0.9f;
                            userAvatarRemoteSprite.RemoteRenderer.transform.localScale = new Vector2(scale, scale);
                        }
                    });
                }
            }

            var label = GetChildLabel("LabelUserNick");
            if (label)
            {
                label.text = nickName;
            }

            var levelLabel = GetChildLabel("LabelLevel");
            if (levelLabel)
            {
                // The level is inserted into the "PopupRanking.Level" locale string rather than
                // shown as a bare number.
                levelLabel.text = Locales.Instance.Get("PopupRanking.Level", level.ToString());
            }

            var expLabel = GetChildLabel("LabelExp");
            if (expLabel)
            {
                // Week points are formatted for the locale and then suffixed with " XP".
                expLabel.text = weekPoints.ToStringLocale() + " XP";
            }

            var positionLabel = GetChildLabel("LabelPosition");
            if (positionLabel)
            {
                // Position 0 marks a row without a rank, so the label is hidden instead of showing
                // "0".
                if (pos == 0)
                {
                    positionLabel.SetActive(false);
                }
                else
                {
                    positionLabel.text = pos.ToString();
                }
            }

            var medalSprite = GetChildSprite("SpriteMedal");
            if (medalSprite)
            {
                // Positions above 3 hide the medal. Position 1 and 2 each pick their own sprite,
                // and any other value up to 3 (3, 0 or a negative) gets "avatar_bronce".
                if (pos > 3)
                {
                    medalSprite.SetActive(false);
                }
                else
                {
                    medalSprite.SetSprite(pos == 1 ? "avatar_oro" : pos == 2 ? "avatar_plata" : "avatar_bronce");
                }
            }
        }
    }
}
