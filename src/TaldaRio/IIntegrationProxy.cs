/*
 * Exposes an integration's name with its SDK, Unity package and proxy versions.
 */
namespace TaldaRio
{
	public interface IIntegrationProxy
	{
		string Name { get; }
		IntegrationVersions SdkVersions { get; }
		SemVer UnityPackageVersion { get; }
		SemVer ProxyVersion { get; }
	}
}
