// Stand-in for the SmartFox client API (Sfs2X): the requests the game sends, each one wire message {c, p} (see WireCodec).
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
		// The wire message: {"c": command, "p": params}.
		ISFSObject Message { get; }
	}

	public abstract class BaseRequest : IRequest
	{
		readonly string command;
		protected readonly ISFSObject p = SFSObject.NewInstance();

		/// <summary>
		/// Arguments are put into p unchecked here, where the real requests validate them before
		/// sending and raise a validation error.
		/// </summary>
		protected BaseRequest(string command)
		{
			this.command = command;
		}

		public ISFSObject Message
		{
			get
			{
				var msg = SFSObject.NewInstance();
				msg.PutUtfString("c", command);
				msg.PutSFSObject("p", p);
				return msg;
			}
		}

		public override string ToString()
		{
			return command + " " + p.GetDump(false);
		}
	}

	public class LoginRequest : BaseRequest
	{
		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) : base("login")
		{
			p.PutUtfString("zone", zoneName);
			p.PutUtfString("user", userName);
			p.PutUtfString("pass", password);
			p.PutSFSObject("params", parameters ?? SFSObject.NewInstance());
		}

		public LoginRequest(string userName, string password, string zoneName) : this(userName, password, zoneName, null) { }
		public LoginRequest(string userName, string password) : this(userName, password, null, null) { }

		public override string ToString()
		{
			return "login " + p.GetUtfString("user") + "@" + p.GetUtfString("zone");
		}
	}

	public class LogoutRequest : BaseRequest
	{
		public LogoutRequest() : base("logout") { }
	}

	public class ExtensionRequest : BaseRequest
	{
		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room, bool useUDP) : base("ext")
		{
			p.PutUtfString("cmd", extCmd);
			p.PutSFSObject("params", parameters ?? SFSObject.NewInstance());
			if (room != null)
			{
				p.PutInt("room", room.Id);
			}
			if (useUDP)
			{
				p.PutBool("udp", true);
			}
		}

		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room) : this(extCmd, parameters, room, false) { }
		public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null, false) { }
	}

	public class SubscribeRoomGroupRequest : BaseRequest
	{
		public SubscribeRoomGroupRequest(string groupId) : base("subscribeRoomGroup")
		{
			p.PutUtfString("groupId", groupId);
		}
	}

	public class UnsubscribeRoomGroupRequest : BaseRequest
	{
		public UnsubscribeRoomGroupRequest(string groupId) : base("unsubscribeRoomGroup")
		{
			p.PutUtfString("groupId", groupId);
		}
	}
}
