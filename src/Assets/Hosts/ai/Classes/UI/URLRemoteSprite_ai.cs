/*
 * Shows an image from any URL and caches it for the application's lifetime. The public SetSprite
 * throws, so LoadFromURL is the entry point, and it passes the URL unchanged to the base
 * SetSprite.
 */
using UnityEngine;
using System;

namespace TaldaRio {
  public class URLRemoteSprite : RemoteSprite {
    protected override void OnReset() {
      base.OnReset();

      CacheType = DownloadController.CacheType.ApplicationLifeTime;
      Spinner = ProjectSettings.SpinnerType.Default;
    }

    public override void SetSprite(string remoteResource, Action<bool> onFinished = null) {
      throw new Exception("URLRemoteSprite sprites can not be used using SetSprite. Please use Load method instead!");
    }

    public void LoadFromURL(string url, Action<bool> onFinished = null) {
      base.SetSprite(url, onFinished);
    }
  }
}
