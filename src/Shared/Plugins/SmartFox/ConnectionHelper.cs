/*
 * Declares an empty static class in the cross-platform helpers namespace.
 */
namespace TaldaRio.Helpers.CrossPlatform
{
	public static class ConnectionHelper
	{
	}
}
