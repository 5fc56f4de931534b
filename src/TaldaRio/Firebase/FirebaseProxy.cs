namespace TaldaRio.Firebase
{
	// Integration of the Firebase SDK (no native SDK on the desktop player).
	public class FirebaseProxy : IntegrationProxy<FirebaseProxy>
	{
		private static readonly IntegrationVersions sdkVersions = new IntegrationVersions
		{
			{ ProjectSettings.SupportedPlatforms.Android, SemVer.Unknown },
			{ ProjectSettings.SupportedPlatforms.Ios, SemVer.Unknown }
		};
		private static readonly SemVer proxyVersion = new SemVer(1, 0, 0);

		public override string Name { get { return "Firebase"; } }
		public override IntegrationVersions SdkVersions { get { return sdkVersions; } }
		public override SemVer UnityPackageVersion { get { return SemVer.Unknown; } }
		public override SemVer ProxyVersion { get { return proxyVersion; } }

		// Started by the analytics at startup; with no native SDK here nothing is sent.
		protected override void Initialize()
		{
			base.Initialize();
			UnityEngine.Debug.Log("Firebase: started (nothing sent)");
		}
	}
}
