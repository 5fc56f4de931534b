// Stand-in for the SmartFox client API (Sfs2X): log levels of the client's own log messages.
namespace Sfs2X.Logging
{
	public enum LogLevel
	{
		DEBUG = 100,
		INFO = 200,
		WARN = 300,
		ERROR = 400
	}
}
