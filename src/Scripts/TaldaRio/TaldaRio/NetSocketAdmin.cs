/*
 * NetSocketClient for admin connections, adding a WantsRemoteLogging flag.
 */
using System.Net.Sockets;

namespace TaldaRio {
	public class NetSocketAdmin : NetSocketClient {
		public bool WantsRemoteLogging;
		public NetSocketAdmin(TcpClient client, string name) : base(client, name) { }
	}
}
