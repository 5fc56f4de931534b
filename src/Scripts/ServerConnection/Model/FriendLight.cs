/*
 * Wraps the parsed server hash of a friend entry in typed objects. FriendExtract builds its
 * UserFriend, VideoGame, VideoGameType and Server children in UpdateObject, and UserFriend builds
 * its User the same way. Most scalar properties read rawHash on every access, so writes into the
 * hash, such as UserFriend.SetFavorite, show up at once. SetDirty pushes dirty state down to the
 * children and IsDirty gathers it back up. FriendExtract also supplies the comparer that
 * FriendListManager uses to order its friend list.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Friend
{
    #region FriendExtract

    /// <summary>
    /// A FriendExtract object, containing data about your friends.
    /// </summary>
    public class FriendExtract : SFSObjectWrapper<FriendExtract>
    {
        /// <summary>
        /// Relationship relevant data
        /// </summary>
        public UserFriend Relationship { get; private set; }
        public VideoGame VideoGame { get; private set; }
        public VideoGameType VideoGameType { get; private set; }
        public Server Server { get; private set; }
        public long LastLogin { get; private set; }

        public FriendExtract(object obj) : base(obj) { }
        public override void UpdateObject()
        {
            base.UpdateObject();
            // A missing sub-object is passed to CreateOrNull as an empty Hashtable.
            Relationship = SFSObjectWrapper<UserFriend>.CreateOrNull(rawHash.GetHash("relationship", new Hashtable()));
            VideoGame = SFSObjectWrapper<VideoGame>.CreateOrNull(rawHash.GetHash("videoGame", new Hashtable()));
            VideoGameType = SFSObjectWrapper<VideoGameType>.CreateOrNull(rawHash.GetHash("videoGameType", new Hashtable()));
            Server = SFSObjectWrapper<Server>.CreateOrNull(rawHash.GetHash("server", new Hashtable()));
            // LastLogin is stored when the object updates, unlike the live-read properties, and
            // defaults to -1.
            LastLogin = rawHash.Get<long>("lastLogin", -1);
        }

        /// <summary>
        /// Helper to set the favorite on Friend
        /// </summary>
        public void SetFavorite(bool fav)
        {
            // The relationship's flag is written first. This wrapper is marked dirty only when the
            // relationship then reports itself dirty.
            Relationship.SetFavorite(fav);

            if (Relationship.IsDirty())
            {
                SetDirty(true);
            }
        }

        private class FriendsPreferedSort : IComparer<FriendExtract>
        {
            public int Compare(FriendExtract x, FriendExtract y)
            {
                // Three keys in priority order, each built with Comparison.Of, inverted with ~ and
                // joined with |: whether a Server is set, Relationship.Favourite, then LastLogin.
                // The result's Ord is returned, and both entries need a non-null Relationship.
                return (~Comparison.Of(x.Server != null, y.Server != null)
                    | ~Comparison.Of(x.Relationship.Favourite, y.Relationship.Favourite)
                    | ~Comparison.Of(x.LastLogin, y.LastLogin)).Ord;
            }
        }

        /// <summary>
        /// The prefered default list sort.
        /// </summary>
        /// <returns>sort</returns>
        public static IComparer<FriendExtract> PreferedSort()
        {
            return new FriendsPreferedSort();
        }

        /// <summary>
        /// The flag is passed on to Relationship, VideoGame and Server but not to VideoGameType;
        /// IsDirty checks the same three.
        /// </summary>
        public override void SetDirty(bool dirty)
        {
            base.SetDirty(dirty);

            if (Relationship != null)
            {
                Relationship.SetDirty(dirty);
            }
            if (VideoGame != null)
            {
                VideoGame.SetDirty(dirty);
            }
            if (Server != null)
            {
                Server.SetDirty(dirty);
            }
        }

        public override bool IsDirty()
        {
            return base.IsDirty() || (Relationship != null && Relationship.IsDirty()) || (VideoGame != null && VideoGame.IsDirty()) ||
                (Server != null && Server.IsDirty());
        }
    }

    #endregion

    #region UserFriend

    /// <summary>
    /// A UserFriend object, provides relationship data about the user.
    /// </summary>
    public class UserFriend : SFSObjectWrapper<UserFriend>
    {
        /// <summary>
        /// Describes who the friend is.
        /// </summary>
        public User Friend { get; private set; }

        /// <summary>
        /// Is it a favourie friend?
        /// </summary>
        public bool Favourite { get { return rawHash.Get<bool>("favourite"); } }

        /// <summary>
        /// Is he banned?
        /// </summary>
        public bool Banned { get { return rawHash.Get<bool>("banned"); } }

        /// <summary>
        /// Defaults to -1 when "lastUpdate" is absent.
        /// </summary>
        public long LastUpdate { get { return rawHash.Get<long>("lastUpdate", -1); } }


        /// <summary>
        /// Authentication Service in which he has been signed in
        /// </summary>
        private string _authType { get { return rawHash.Get<string>("authType", String.Empty); } }
        /// <summary>
        /// Parsed again from the "authType" string through the ToEnum extension on every access.
        /// </summary>
        public AuthType authType { get { return ParseAuthType(_authType); } }

        public enum AuthType
        {
            Facebook,
            Miniplay,
            Gamescom,
            Talsavik,
            Unkown
        }

        public UserFriend(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Friend = SFSObjectWrapper<User>.CreateOrNull(rawHash.GetHash("friend", new Hashtable()));
        }

        /// <summary>
        /// Helper to set the favorite on UserFriend
        /// </summary>
        public void SetFavorite(bool fav)
        {
            // Writes straight into rawHash, so Favourite returns the new value immediately.
            rawHash["favourite"] = fav;
            SetDirty(true);
        }

        /// <summary>Helper to parse string into AuthType enum</summary>
        private AuthType ParseAuthType(string type)
        {
            return type.ToEnum<AuthType>();
        }

        /// <summary>
        /// True for exactly one AuthType member; every other type shows the nickname.
        /// </summary>
        public bool ShouldShowRealName()
        {
            return authType == AuthType.Facebook;
        }

        public string GetDisplayName()
        {
            // Example: for the real-name type, an empty "realName" falls back to Nickname inside
            // User; if that is empty too, PLACEHOLDER_NAME is returned. Friend must be non-null.
            string name = ShouldShowRealName() ? Friend.RealName : Friend.Nickname;

            return !String.IsNullOrEmpty(name) ? name : FriendListManager.PLACEHOLDER_NAME;
        }

        public override void SetDirty(bool dirty)
        {
            base.SetDirty(dirty);

            // Dirty state flows down to the User, matching IsDirty, which also reports a dirty
            // User.
            if (Friend != null)
            {
                Friend.SetDirty(dirty);
            }
        }

        public override bool IsDirty()
        {
            return base.IsDirty() || (Friend != null && Friend.IsDirty());
        }
    }

    #endregion

    // * ------------------------------ User

    #region User

    /// <summary>The User, which is conncted to a UserFriend object.</summary>
    public class User : SFSObjectWrapper<User>
    {
        public long Id { get { return rawHash.Get<long>("id", -1); } }
        /// <summary>
        /// Nickname is HTML-decoded and returns String.Empty rather than null. RealName falls back
        /// to Nickname when empty, and Locale defaults to "en".
        /// </summary>
        public string Nickname { get { string name = UnicodeUtils.FromHtmlEncodeToString(rawHash.Get<string>("nickname", String.Empty)); return !String.IsNullOrEmpty(name) ? name : String.Empty; } }
        public string RealName { get { string name = UnicodeUtils.FromHtmlEncodeToString(rawHash.Get<string>("realName", String.Empty)); return !String.IsNullOrEmpty(name) ? name : Nickname; } }
        public string Locale { get { return rawHash.Get<string>("locale", "en"); } }

        public User(object obj) : base(obj) { }
    }

    #endregion

    // * ------------------------------ VideoGame

    #region VideoGame

    /// <summary>
    /// A VideoGame object.
    /// </summary>
    public class VideoGame : SFSObjectWrapper<VideoGame>
    {
        /// <summary>
        /// Defaults to -1 when "id" is absent.
        /// </summary>
        public Int16 Id { get { return rawHash.Get<Int16>("id", -1); } }

        public VideoGame(object obj) : base(obj) { }
    }

    #endregion

    // * ------------------------------ VideoGameType

    #region VideoGameType

    /// <summary>
    /// A VideoGameType object.
    /// </summary>
    public class VideoGameType : SFSObjectWrapper<VideoGameType>
    {
        public Int16 Id { get { return rawHash.Get<Int16>("id", -1); } }
        /// <summary>
        /// GameName comes from the "uid" key and is empty when that key is absent.
        /// </summary>
        public string GameName { get { return rawHash.Get<string>("uid", String.Empty); } }

        public VideoGameType(object obj) : base(obj) { }
    }

    #endregion

}
