// Stand-in for the SmartFox client API (Sfs2X): a user known to the client (itself or one met in a joined room).
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	public interface User
	{
		int Id { get; }
		string Name { get; }
		short PrivilegeId { get; set; }
		bool IsItMe { get; }
		bool IsAdmin();
		bool IsModerator();
		UserVariable GetVariable(string name);
		List<UserVariable> GetVariables();
		bool ContainsVariable(string name);
		void SetVariable(UserVariable userVariable);
	}

	public class SFSUser : User
	{
		readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

		public SFSUser(int id, string name, bool isItMe = false)
		{
			Id = id;
			Name = name;
			IsItMe = isItMe;
			PrivilegeId = 1;
		}

		public int Id { get; private set; }
		public string Name { get; private set; }
		public short PrivilegeId { get; set; }
		public bool IsItMe { get; private set; }

		public bool IsAdmin() { return PrivilegeId == 3; }
		public bool IsModerator() { return PrivilegeId == 2; }

		public UserVariable GetVariable(string name)
		{
			UserVariable v;
			return variables.TryGetValue(name, out v) ? v : null;
		}

		public List<UserVariable> GetVariables() { return variables.Values.ToList(); }
		public bool ContainsVariable(string name) { return variables.ContainsKey(name); }

		// A NULL variable removes the one of that name.
		public void SetVariable(UserVariable userVariable)
		{
			if (userVariable.IsNull())
			{
				variables.Remove(userVariable.Name);
			}
			else
			{
				variables[userVariable.Name] = userVariable;
			}
		}

		// Wire form: {id, name, privilegeId, vars} (see WireCodec).
		public static SFSUser FromSFSObject(ISFSObject obj, int myId)
		{
			int id = Convert.ToInt32(obj.GetData("id").Data);
			var user = new SFSUser(id, obj.GetUtfString("name"), id == myId);
			if (obj.ContainsKey("privilegeId"))
			{
				user.PrivilegeId = Convert.ToInt16(obj.GetData("privilegeId").Data);
			}
			user.SetVariables(obj.GetSFSObject("vars"));
			return user;
		}

		/// <summary>
		/// This stub takes an SFSObject of names mapped to raw values and returns the names it set.
		/// The Sfs2X SetVariables takes a collection of UserVariable objects instead.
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
				SetVariable(new SFSUserVariable(name, vars.GetData(name).Data));
				changed.Add(name);
			}
			return changed;
		}

		public override string ToString()
		{
			return string.Format("[User: {0}, Id: {1}, isMe: {2}]", Name, Id, IsItMe);
		}
	}
}
