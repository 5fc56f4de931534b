/*
 * Loads game icon sprites from the CDN by game name or numeric id, choosing the icon variant with
 * SpriteType. The Load overloads route through SetGameSprite, which builds the URL with
 * ProjectSettings.GetCDNIconUrl and hands it to the base SetSprite. The public SetSprite throws,
 * so callers cannot skip this naming. Downloads are cached by version.
 */
using System;
using UnityEngine;

namespace TaldaRio.UI {
  public class GameRemoteSprite : RemoteSprite {
    public enum SpriteType {
      SmallIcon,
      LargeIcon,
      MoreGames,
    }

    [Header("Game Sprite")]
    public SpriteType Type;

    protected override void OnReset() {
      base.OnReset();

      CacheType = DownloadController.CacheType.Version;
      Spinner = ProjectSettings.SpinnerType.Default;
    }
      
    public override void SetSprite(string remoteResource, Action<bool> onFinished = null) {
      throw new Exception("GameRemoteSprite sprites can not be used using SetSprite. Please use Load method instead!");
    }

    protected virtual void SetGameSprite(string gameName, SpriteType type, Action<bool> onFinished = null) {
      ConditionalHideOriginal();

      base.SetSprite(GenerateResourceName(gameName, type), onFinished);
    }

    string GenerateResourceName(string gameName, SpriteType type) {
      // type.ToString() passes the enum member name, such as LargeIcon, so renaming a member
      // changes the requested URL.
      return ProjectSettings.GetCDNIconUrl(gameName, type.ToString());
    }

    public void Load(int id, Action<bool> onFinished = null) {
      Load(Locales.LocalizedGameNameKey(id), onFinished);
    }

    public virtual void Load(string gameName, Action<bool> onFinished = null) {
      SetGameSprite(gameName, Type, onFinished);
    }

    public void Load(int id, SpriteType type, Action<bool> onFinished = null) {
      Load(Locales.LocalizedGameNameKey(id), type, onFinished);
    }

    public virtual void Load(string gameName, SpriteType type, Action<bool> onFinished = null) {
      SetGameSprite(gameName, type, onFinished);
    }
  }
}
