using TaldaRio.Extensions;

namespace TaldaRio.Model.Friend
{
	// The game server a friend is connected to: {id}.
	public class Server : SFSObjectWrapper<Server>
	{
		public short Id { get { return rawHash.Get<short>("id", -1); } }

		public Server(object obj) : base(obj) { }
	}
}
