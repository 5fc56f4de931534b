// Stand-in for the SmartFox client API (Sfs2X): a room known to the client (joined, or listed by a subscribed group).
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	public interface Room
	{
		int Id { get; }
		string Name { get; }
		string GroupId { get; }
		bool IsGame { get; set; }
		bool IsJoined { get; set; }
		int MaxUsers { get; set; }
		int UserCount { get; set; }
		List<User> UserList { get; }
		User GetUserById(int id);
		User GetUserByName(string name);
		void AddUser(User user);
		void RemoveUser(User user);
		RoomVariable GetVariable(string name);
		List<RoomVariable> GetVariables();
		bool ContainsVariable(string name);
		void SetVariable(RoomVariable roomVariable);
	}

	public class SFSRoom : Room
	{
		readonly List<User> users = new List<User>();
		readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
		int userCount;

		public SFSRoom(int id, string name, string groupId = "default")
		{
			Id = id;
			Name = name;
			GroupId = groupId;
		}

		public int Id { get; private set; }
		public string Name { get; private set; }
		public string GroupId { get; private set; }
		public bool IsGame { get; set; }
		public bool IsJoined { get; set; }
		public int MaxUsers { get; set; }

		// The users listed once the room is joined; the server's count before.
		public int UserCount
		{
			// Once the room is joined, this stub counts every listed user, even in a game room;
			// the Sfs2X SFSRoom counts only players when a joined room is a game room.
			get { return IsJoined ? users.Count : userCount; }
			set { userCount = value; }
		}

		public List<User> UserList { get { return users.ToList(); } }
		public User GetUserById(int id) { return users.FirstOrDefault(u => u.Id == id); }
		public User GetUserByName(string name) { return users.FirstOrDefault(u => u.Name == name); }

		public void AddUser(User user)
		{
			users.RemoveAll(u => u.Id == user.Id);
			users.Add(user);
		}

		public void RemoveUser(User user) { users.RemoveAll(u => u.Id == user.Id); }

		public RoomVariable GetVariable(string name)
		{
			RoomVariable v;
			return variables.TryGetValue(name, out v) ? v : null;
		}

		public List<RoomVariable> GetVariables() { return variables.Values.ToList(); }
		public bool ContainsVariable(string name) { return variables.ContainsKey(name); }

		// A NULL variable removes the one of that name.
		public void SetVariable(RoomVariable roomVariable)
		{
			if (roomVariable.IsNull())
			{
				variables.Remove(roomVariable.Name);
			}
			else
			{
				variables[roomVariable.Name] = roomVariable;
			}
		}

		/// <summary>
		/// This stub takes an SFSObject of names mapped to raw values and returns the names it set.
		/// The Sfs2X SetVariables takes a collection of RoomVariable objects instead.
		/// </summary>
		public List<string> SetVariables(ISFSObject vars)
		{
			var changed = new List<string>();
			if (vars == null)
			{
				return changed;
			}
			foreach (string name in vars.GetKeys())
			{
				SetVariable(new SFSRoomVariable(name, vars.GetData(name).Data));
				changed.Add(name);
			}
			return changed;
		}

		// Array form: [id, name, groupId, isGame, maxUsers, userCount, vars] (see WireCodec).
		public static Room FromSFSArray(ISFSArray arr)
		{
			var room = new SFSRoom(Convert.ToInt32(arr.GetElementAt(0)), arr.GetUtfString(1), arr.GetUtfString(2));
			room.IsGame = arr.GetBool(3);
			room.MaxUsers = Convert.ToInt32(arr.GetElementAt(4));
			room.UserCount = Convert.ToInt32(arr.GetElementAt(5));
			if (arr.Size() > 6)
			{
				room.SetVariables(arr.GetSFSObject(6));
			}
			return room;
		}

		// Wire form: {id, name, groupId, isGame, maxUsers, userCount, vars} (see WireCodec); users are added by the caller.
		public static SFSRoom FromSFSObject(ISFSObject obj)
		{
			var room = new SFSRoom(Convert.ToInt32(obj.GetData("id").Data), obj.GetUtfString("name"), obj.GetUtfString("groupId") ?? "default");
			room.IsGame = obj.GetBool("isGame");
			room.MaxUsers = obj.ContainsKey("maxUsers") ? Convert.ToInt32(obj.GetData("maxUsers").Data) : 0;
			room.UserCount = obj.ContainsKey("userCount") ? Convert.ToInt32(obj.GetData("userCount").Data) : 0;
			room.SetVariables(obj.GetSFSObject("vars"));
			return room;
		}

		public override string ToString()
		{
			return string.Format("[Room: {0}, Id: {1}, GroupId: {2}]", Name, Id, GroupId);
		}
	}
}
