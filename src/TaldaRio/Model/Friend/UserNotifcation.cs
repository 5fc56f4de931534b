/*
 * Scalar fields are read from the raw hash on each access with defaults. The nested user is
 * rebuilt in UpdateObject.
 */
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Friend
{
	// A friend request or a block: {user:{id, nickname}, lastUpdate (ms), sent}.
	public class UserNotifcation : SFSObjectWrapper<UserNotifcation>
	{
		public User User { get; private set; }
		public long LastUpdate { get { return rawHash.Get<long>("lastUpdate", -1); } }
		public bool IsSent { get { return rawHash.Get<bool>("sent", false); } }

		public UserNotifcation(object obj) : base(obj) { }

		public override void UpdateObject()
		{
			base.UpdateObject();
			// A missing "user" entry is passed on as an empty hash rather than null.
			User = SFSObjectWrapper<User>.CreateOrNull(rawHash.GetHash("user", new Hashtable()));
		}
	}
}
