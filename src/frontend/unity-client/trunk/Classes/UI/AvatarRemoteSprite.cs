/*
 * Shows a user's avatar, fetched from the game host's picture API at a size chosen by AvatarType,
 * and makes it tappable so that a tap requests that user's profile. SetAvatarSprite builds the
 * URL, loads it through the base RemoteSprite and then wires or disables the Button. The static
 * URL and size helpers let other code build the same URLs.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio {
  [RequireComponent(typeof(Button))]
  public class AvatarRemoteSprite : RemoteSprite {
    public enum AvatarType {
      SmallAvatar,
      MediumAvatar,
      BigAvatar,
      Auto
    }

    [Header("AvatarRemoteSprite")]
    public AvatarType Type;
    public bool Touchable = true;

    protected Button button;

    protected override void OnReset() {
      base.OnReset();

      CacheType = DownloadController.CacheType.ApplicationLifeTimeMem;
      Spinner = ProjectSettings.SpinnerType.Default;
    }

    public override void SetSprite(string remoteResource, Action<bool> onFinished = null) {
      throw new Exception("AvatarRemoteSprite sprites can not be used using SetSprite. Please use SetAvatarSprite instead!");
    }

    public void SetAvatarSprite(long talsavikId, AvatarType type = AvatarType.Auto, Action<bool> onFinished = null) {
      ConditionalHideOriginal();
      // OriginalSprite serves as the size template, so the Auto type requests an image matching
      // the sprite's bounds.
      base.SetSprite(GenerateResourceURL(talsavikId, type, OriginalSprite), onFinished);
      UpdateButton(talsavikId);
    }

    void AddButton() {
      if (button == null) {
        button = this.GetOrAddComponent<Button>();
        button.UseMaxBounds = true;
      }
    }

    void UpdateButton(long talsavikId) {
      AddButton();

      // Each call replaces OnTouched, so a tap requests the profile of the most recently set id.
      if (Touchable) {
        button.OnTouched = (t) => {
          gameClient.RequestUserProfile(talsavikId);
        };
      } else {
        button.Disable();
      }
    }

    public static string GenerateResourceURL(long talsavikId, AvatarType type, tk2dBaseSprite template = null) {
      // Get the proper avatar resolution
      Vector2 avatarSize = GetAvatarSize(type, template);

      // For example, host H, game 7 and id 42 give H/api/game/7/user/42/picture. BuildURL then
      // adds the width and height entries.
      string returnUrl = String.Format("{0}/api/game/{1}/user/{2}/picture", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.GameHost, PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IdVideoGame, talsavikId);

      Dictionary<string, string> queryParams = new Dictionary<string, string>();
      queryParams.Add("width", avatarSize.x.ToString());
      queryParams.Add("height", avatarSize.y.ToString());

      return returnUrl.BuildURL(queryParams, false);
    }

    public static Vector2 GetAvatarSize(AvatarType type, tk2dBaseSprite template = null) {
      switch (type) {
        case AvatarType.SmallAvatar:
          return new Vector2(64, 64);
        case AvatarType.MediumAvatar:
          return new Vector2(180, 180);
        case AvatarType.BigAvatar:
          return new Vector2(300, 300);
        case AvatarType.Auto:
          // Auto rounds the template's bounds to whole units, so 127.6 by 63.2 becomes 128 by 63.
          // Without a template it falls back to 1 by 1.
          Vector3 size = (template != null) ? template.GetBounds().size : Vector3.one;

          size.x = Mathf.RoundToInt(size.x);
          size.y = Mathf.RoundToInt(size.y);

          return size;
        default:
          return Vector2.one;
      }
    }

    public void ReAllocateSprite(Vector2 position, Vector2 scale) {
      // Moves and scales only the RemoteRenderer's transform, not this object's.
      RemoteRenderer.transform.localPosition = position;
      RemoteRenderer.transform.localScale = scale;
    }
  }
}
