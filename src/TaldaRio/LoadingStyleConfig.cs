using System;
using UnityEngine;

namespace TaldaRio
{
	// Look of the loading screen: a sprite collection or a remote sprite, and the colours of bar and texts.
	[Serializable]
	public class LoadingStyleConfig
	{
		[Serializable]
		public class FontStyleConfig
		{
			public Color FontColor = Color.white;
			public Color ShadowColor = Color.black;
		}

		public string CollectionName;
		public float Scale = 1f;
		public string RemoteSpriteResource;
		public DownloadController.CacheType RemoteSpriteCacheType = DownloadController.CacheType.Version;
		public Color PrimaryColor = Color.white;
		public Color SecondaryColor = Color.black;
		public FontStyleConfig FontStyle = new FontStyleConfig();
	}
}
