/*
 * Holds one server's name, address, port and id, and tells whether it matches the game client's
 * current connection.
 */
namespace TaldaRio
{
	// A SmartFox host the player can move to (from the lobby's server list).
	public class HostItem
	{
		public string Name { get; private set; }
		public string Host { get; private set; }
		public int Port { get; private set; }
		public short Id { get; private set; }

		public HostItem(string name, string host, int port, short id)
		{
			Name = name;
			Host = host;
			Port = port;
			Id = id;
		}

		public bool IsCurrentHost()
		{
			var client = GameClient.Instance;
			// False when there is no client; hosts compare ignoring case, ports exactly.
			return client != null && Port == client.Port && string.Equals(Host, client.Host, System.StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}] {2}:{3}", Name, Id, Host, Port);
		}
	}
}
