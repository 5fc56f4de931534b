/*
 * Keeps the client's friend data (friends, matches, blocked users, and sent and received friend
 * requests) in provider lists on a persistent singleton, and drives the WidgetFriendList that
 * displays them. The public static actions call FriendsApiRequests and change the local lists at
 * once, without waiting for the reply, and many of them also schedule a delayed re-fetch through
 * CoroutineExt. Each fetch replies into a private Parse method. It decodes the JSON "values" array
 * into wrapper objects, refills the matching provider and calls NotifyChanged. Server pushes for
 * "friend.request" and "friend.accept" feed into the same fetch paths. Init must have created the
 * widget before any path that touches WidgetFriendList runs.
 */
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using TaldaRio.UI.Friends;
using System.Linq;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Match;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// Handles most interaction with friends, since we expect many parts in the game to request friends/matches.
    /// </summary>
    public class FriendListManager : PersistentSingleton<FriendListManager, ShowInHierarchy>
    {
        /// <summary>
        /// ParseListOfFriends fills this list wholesale, and UpdateFriendList, LocalFavoriteFriend
        /// and the remove calls edit single entries. After every change except a removal it is
        /// re-sorted with FriendExtract.PreferedSort.
        /// </summary>
        public FriendListProvider FriendList = new FriendListProvider();
        /// <summary>
        /// Matches are computed Friends which we played deadline games with.
        /// </summary>
        public GameListProvider MatchList = new GameListProvider();
        /// <summary>
        /// ParseListOfBanned replaces this list; HandleBlockFriend removes an entry locally and
        /// then schedules a full re-fetch.
        /// </summary>
        public UserNotifcationListProvider BlockedList = new UserNotifcationListProvider();
        /// <summary>
        /// SentRequestList and ReceivedRequestList are cleared and refilled together from one reply
        /// in ParseListOfFriendRequests, split by each entry's IsSent flag.
        /// </summary>
        public UserNotifcationListProvider SentRequestList = new UserNotifcationListProvider();
        public UserNotifcationListProvider ReceivedRequestList = new UserNotifcationListProvider();
        /// <summary>
        /// Overwritten from the reply's "totalAmount" by both ParseListOfFriendRequests and
        /// ParseCountOfFriendRequests.
        /// </summary>
        public int ReceivedNotificationsCount = 0;

        /// <summary>
        /// Assigned by Init. It stays null when the prefab can't be loaded or has no
        /// WidgetFriendList component.
        /// </summary>
        public WidgetFriendList WidgetFriendList;

        /// <summary>
        /// Becomes true after the first blocked list has been parsed; nothing shown resets it.
        /// </summary>
        public bool BlockedListInitiated = false;

        /// <summary>
        /// Name that UserFriend.GetDisplayName returns when the chosen name is empty.
        /// </summary>
        public const string PLACEHOLDER_NAME = "JohnCena";
        public const int CONTAINER_ODER_FRIEND_BASE = 0;
        public const int CONTAINER_ODER_FRIEND_LIST = 1;
        public const int CONTAINER_ODER_FRIEND_LIST_MENU = 2;

        //-------------------------------------------------------------
        #region Executed by Singleton

        public void Init()
        {
            // The widget is parented to this manager's transform at local origin and then
            // initialised with this manager; a failed load skips the Init call.
            WidgetFriendList = InstantiateFriendList(transform, Vector3.zero);
            if (WidgetFriendList != null)
            {
                WidgetFriendList.Init(this);
            }
        }

        /// <summary>
        /// Loads the prefab through Redirector, clones it and returns the clone's WidgetFriendList
        /// component. It returns null when the resource is missing or the clone is null.
        /// </summary>
        private WidgetFriendList InstantiateFriendList(Transform parent, Vector3 newPos)
        {
            UnityEngine.Object prefab = Redirector.LoadResource("Prefabs/Widgets/Friends/WidgetFriendList");

            if (prefab == null)
            {
                return null;
            }

            GameObject gameObject = (GameObject)GameObject.Instantiate(prefab);

            if (gameObject != null)
            {
                gameObject.transform.parent = parent;
                // The clone takes the parent's local scale instead of keeping its own.
                gameObject.transform.localScale = parent.localScale;
                gameObject.transform.localPosition = newPos;
                // Renaming drops the "(Clone)" suffix that Unity adds to instantiated objects.
                gameObject.name = "WidgetFriendList";
                return gameObject.GetComponent<WidgetFriendList>();
            }

            return null;
        }

        /// <summary>
        /// Listeners that this manager already holds on GameClient are removed before the two
        /// extension handlers are subscribed. Nothing is registered when GameClient has no
        /// instance.
        /// </summary>
        public override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            GameClient client = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;

            if (client != null)
            {
                client.UnregisterServerListener(this);
                client.SubscribeToServerExtension(this, "friend.request", OnReveivedFriendRequest);
                client.SubscribeToServerExtension(this, "friend.accept", OnReveivedFriendRequestAccepted);
            }
        }
        #endregion
        //-------------------------------------------------------------

        #region Networking

        /// <summary>
        /// Triggers when receiving friend.request extension notification
        /// </summary>
        private void OnReveivedFriendRequest(ISFSObject obj)
        {
            // The payload is ignored. The whole request list is fetched again, which also
            // refreshes ReceivedNotificationsCount.
            RequestFriendRequests();
        }

        /// <summary>
        /// Triggers when receiving friend.accept extension notification
        /// </summary>
        private void OnReveivedFriendRequestAccepted(ISFSObject obj)
        {
            // -1 is the fallback when "idUser" is absent, and such messages are dropped.
            long id = obj.GetLong("idUser", -1);

            if (id != -1)
            {
                // The fetched info reaches FriendList through ParseFriendInfo and
                // UpdateFriendList, which append the new friend or replace its existing entry.
                RequestFriendInfo(id, false);
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.SentRequestList.RemoveWithId(id);
            }
        }

        /// <summary>
        /// Removes a friend and updates the local friends list.
        /// </summary>
        /// <param name="friendId">Friend id to be deleted</param>
        public static void DeleteFriend(long friendId)
        {
            // The callbacks only log. The local removal below runs at once and does not wait for
            // the server's reply.
            FriendsApiRequests.DeleteFriend(
                (t) => Debug.Log(string.Format("Removed friend {0}", t)),
                (e) => Debug.LogWarning(string.Format("Couldn't remove friend! {0}", e)),
                friendId
                );

            FriendListManager self = PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance;

            self.FriendList.RemoveWithId(friendId);
            // Passes true when the widget's ContentFriendList has no entries left.
            self.WidgetFriendList.SetActiveFriendsLabel(self.WidgetFriendList.ContentFriendList.Count < 1);
        }

        /// <summary>
        /// Triggers when changing the favourite state by button.
        /// </summary>
        public static void ChangeFriendFavourite(long friendId, bool newValue)
        {
            FriendsApiRequests.PutFriendFavourite(
                (t) => Debug.Log(string.Format("Favourite friend state changed {0}", t)),
                (e) => Debug.LogWarning(string.Format("Couldn't favourite friend! {0}", e)),
                friendId,
                newValue
                );

            // Favourite is the second sort key, so the local flag is set before the list is
            // re-sorted and listeners are notified.
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.LocalFavoriteFriend(friendId, newValue);
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.FriendList.Sort(FriendExtract.PreferedSort());
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.FriendList.NotifyChanged();
        }


        /// <summary>
        /// Sets the favourite state and propagate it to FriendList.
        /// </summary>
        public void LocalFavoriteFriend(long id, bool newValue)
        {
            // Linear search by friend id. Only the first match is changed, and an unknown id
            // changes nothing.
            for (int i = 0; i < FriendList.Count(); i++)
            {
                FriendExtract friend = FriendList[i];

                if (friend.Relationship.Friend.Id == id)
                {
                    friend.SetFavorite(newValue);
                    break;
                }
            }
        }

        /// <summary>
        /// Handle friend request accept and reject
        /// </summary>
        public static void HandleFriendRequest(long friendId, bool accept)
        {
            // Every failure, whatever its cause, shows the friends-limit popup.
            FriendsApiRequests.PutFriendRequestAction(
                (t) => PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Friend with ID {0} {1}", friendId, accept ? "accepted" : "rejected")),
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Failed to handle friend request {0}", e));
                    PopUpLimitFriends();
                },
                friendId,
                accept
                );

            // The request leaves ReceivedRequestList right away, before the server answers.
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.ReceivedRequestList.RemoveWithId(friendId);
        }

        /// <summary>
        /// Accepts a friend request and request friend info and adds it to the friends list.
        /// </summary>
        public static void AcceptFriendRequest(long friendId)
        {
            // Accepting runs the shared handler first. The delayed info fetch then adds the new
            // friend through ParseFriendInfo one second later.
            HandleFriendRequest(friendId, true);

            // requesting friend info to get updateded listing!
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendInfoLater(1, friendId, false);
        }

        /// <summary>
        /// Rejects a friend request.
        /// </summary>
        public static void RejectFriendRequest(long friendId)
        {
            HandleFriendRequest(friendId, false);

            // requesting the requests to get the updated count (accepting gets it with the friend's info)
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendRequestsLater(1f);
        }

        /// <summary>
        /// Send friendrequest to a player.
        /// </summary>
        public static void SendFriendRequest(long friendId)
        {
            // On success the full request list is fetched, so the new request appears in
            // SentRequestList. On failure the friends-limit popup is shown.
            FriendsApiRequests.PostFriendRequest(
                (t) => {
                    PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Sent friend request to ID {0}", friendId));
                    FriendListManager self = PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance;
                    self.RequestFriendRequests();
                },
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Failed to send friend request {0}", e));
                    PopUpLimitFriends();
                },
                friendId
                );
        }

        /// <summary>
        /// Delete the friend request (when it represented a SentRequest)
        /// </summary>
        public static void DeleteFriendRequest(long friendId)
        {
            FriendsApiRequests.DeleteFriendRequest(
                (t) => PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Friend with ID {0} deleted", friendId)),
                (e) => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Failed to handle friend deletion {0}", e)), friendId
                );

            // The local removal happens at once, whatever the request's result.
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.SentRequestList.RemoveWithId(friendId);
        }

        /// <summary>
        /// Both directions drop the user from BlockedList and re-fetch the full blocked list (start
        /// 0, max -1) after one second, so BlockedList ends up as the server reports it.
        /// </summary>
        public static void HandleBlockFriend(long friendId, bool block)
        {
            if (block)
            {
                FriendsApiRequests.PostFriendBan(
                    (t) => PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Friend with ID {0} blocked", friendId)),
                    (e) => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Failed to handle friend block {0}", e)),
                    friendId
                    );
            }
            else
            {
                FriendsApiRequests.DeleteFriendBan(
                    (t) => PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Friend with ID {0} unblocked", friendId)),
                    (e) => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Failed to handle friend block {0}", e)),
                    friendId
                    );
            }

            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.BlockedList.RemoveWithId(friendId);

            //we want to know who we blocked before and not refreshing the whole list.
            PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestBlockedListLater(1, 0, -1);

            // A blocked user is removed from the sent, received and friend lists at once. For an
            // unblocked user, the friend info and the request list are fetched again after one
            // second.
            if (block)
            {
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.SentRequestList.RemoveWithId(friendId);
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.ReceivedRequestList.RemoveWithId(friendId);
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.FriendList.RemoveWithId(friendId);
            }
            else
            {
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendInfoLater(1, friendId, false);
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.RequestFriendRequestsLater(1f);
            }
        }

        public static void BlockFriend(long friendId)
        {
            HandleBlockFriend(friendId, true);
        }

        public static void UnblockFriend(long friendId)
        {
            HandleBlockFriend(friendId, false);
        }

        /// <summary>
        /// Pop up error message about friends per user limit exceed
        /// </summary>
        private static void PopUpLimitFriends()
        {
            // Needs a GameController instance with a CurrentScene to show the popup.
            string msg = Locales.GetInstance().Get("PopupError.FriendsLimit");

            Scene CurrentScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;

            CurrentScene.ShowErrorMessage(msg, PopupError.FeedbackType.Error);
        }

        /// <summary>
        /// Requests a list notifications/requests containing sent and received requests
        /// </summary>
        /// <param name="start">start</param>
        /// <param name="max">max</param>
        public void RequestFriendRequests(int start = 0, int max = -1)
        {
            // Asks for sent and received requests together with FriendRequestType.All and forwards
            // start and max unchanged. ParseListOfFriendRequests splits the reply.
            FriendsApiRequests.GetListOfRequests(ParseListOfFriendRequests,
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Get list of FriendRequests didn't success: {0}", e));
                }, start, max, -1, FriendsApiRequests.FriendRequestType.All);
        }

        /// <summary>
        /// Uses the same endpoint as RequestFriendRequests but with the fixed arguments -1, 0, 0.
        /// Only "totalAmount" is read from the reply, in ParseCountOfFriendRequests.
        /// </summary>
        public void RequestFriendRequestsCount()
        {
            FriendsApiRequests.GetListOfRequests(ParseCountOfFriendRequests,
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Get count of FriendRequests didn't success: {0}", e));
                }, -1, 0, 0, FriendsApiRequests.FriendRequestType.All);
        }

        /// <summary>
        /// Requests a list notifications/requests containing sent and received requests
        /// using coroutine for latency
        /// </summary>
        public void RequestFriendRequestsLater(float delay, int start = 0, int max = -1)
        {
            // The lambda captures start and max, so the delayed call uses the values given here.
            CoroutineExt.WaitForSecondAndExec(this, delay, (object[] p) => RequestFriendRequests(start, max));
        }

        /// <summary>
        /// Requests a list of entries which are included in your friends list.
        /// </summary>
        public void RequestFriendList(int start = 0, int max = -1)
        {
            // The reply replaces the whole FriendList in ParseListOfFriends, whatever start and
            // max were.
            FriendsApiRequests.GetListOfFriends(ParseListOfFriends,
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Get list of friends didn't success: {0}", e));
                }, start, max, FriendsApiRequests.FriendListType.All);
        }

        /// <summary>
        /// Requests a list of entries which are included in your friends list
        /// using coroutine for latency
        /// </summary>
        public void RequestFriendListLater(float delay, int start = 0, int max = -1)
        {
            CoroutineExt.WaitForSecondAndExec(this, delay, (object[] p) => RequestFriendList(start, max));
        }

        /// <summary>
        /// Requests a list of matches (friends with latest TalsaVik games).
        /// </summary>
        public void RequestMatchList(int start = 0, int max = -1)
        {
            // InitFriendList doesn't load matches; MatchList is filled only when this is called.
            MatchApiRequests.GetListOfMatches(ParseListOfMatches,
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Get list of matches didn't success: {0}", e));
                }, start, max);
        }

        /// <summary>
        /// Requests a list of matches (friends with latest TalsaVik games).
        /// using coroutine for latency
        /// </summary>
        public void RequestMatchListLater(float delay, int start = 0, int max = -1)
        {
            CoroutineExt.WaitForSecondAndExec(this, delay, (object[] p) => RequestMatchList(start, max));
        }

        public void RequestBlockedList(int start = 0, int max = -1)
        {
            FriendsApiRequests.GetListOfFriendsBanned(ParseListOfBanned,
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Get list of banned didn't success: {0}", e));
                }, start, max);
        }

        public void RequestBlockedListLater(float delay, int start = 0, int max = -1)
        {
            CoroutineExt.WaitForSecondAndExec(this, delay, (object[] p) => RequestBlockedList(start, max));
        }

        /// <summary>
        /// Startup load: the full friend list, only the request count rather than the requests
        /// themselves, and the full blocked list.
        /// </summary>
        public void InitFriendList()
        {
            RequestFriendList();
            RequestFriendRequestsCount();
            RequestBlockedList();
        }

        /// <summary>
        /// The reply goes to ParseFriendInfo, which skips entries whose friend id is -1.
        /// </summary>
        public void RequestFriendInfo(long id, bool online)
        {
            FriendsApiRequests.GetFriendInfo((t) => ParseFriendInfo(t, online),
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Get info of friend[{0}] didn't success: {1}", id, e));
                }, id);
        }

        public void RequestFriendInfoLater(float delay, long id, bool online)
        {
            CoroutineExt.WaitForSecondAndExec(this, delay, (object[] p) => RequestFriendInfo(id, online));
        }

        /// <summary>
        /// Replaces FriendList with the decoded "values" array, sorts it, notifies listeners, then
        /// passes the list data to the current scene.
        /// </summary>
        private void ParseListOfFriends(string text)
        {
            try
            {
                // Empty text or a missing GameController leaves the current list untouched.
                if (!string.IsNullOrEmpty(text) && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null)
                {
                    PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Parsing received List of friends."));
                    Hashtable hash = MiscExt.FromJSONString(text);
                    ArrayList raw = hash.GetList("values", new ArrayList());

                    List<FriendExtract> list = SFSObjectWrapper<FriendExtract>.CreateFromArray(raw);

                    FriendList.Clear();
                    FriendList.AddRange(list);
                    FriendList.Sort(FriendExtract.PreferedSort());
                    FriendList.NotifyChanged();

                    Scene CurrentScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
                    if (CurrentScene != null)
                    {
                        CurrentScene.OnReceivedNewListFriends(FriendList.GetListData());
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged together with the raw text and is not rethrown.
                PSLog.F(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "ParseListOfFriend crashed with text: {0}, e: {1}", text, e));
            }
        }

        private void ParseListOfMatches(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Parsing received List of matches."));
            try
            {
                Hashtable hash = MiscExt.FromJSONString(text);
                ArrayList raw = hash.GetList("values", new ArrayList());

                // MatchList is cleared before the array is wrapped. A failure is logged and then
                // rethrown, wrapped with the text.
                MatchList.Clear();

                List<Game> list = SFSObjectWrapper<Game>.CreateFromArray(raw);

                MatchList.AddRange(list);
                MatchList.NotifyChanged();
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to ParseListOfMatches with: {0}", text);
                throw new Exception(string.Format("Failed to ParseListOfMatches with: {0}", text), e);
            }
        }

        private void ParseListOfBanned(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Parsing received List of banned."));
            Hashtable hash = MiscExt.FromJSONString(text);
            ArrayList raw = hash.GetList("values", new ArrayList());

            // A missing "values" key yields an empty list, so BlockedList becomes empty rather
            // than keeping old entries.
            BlockedList.Clear();

            BlockedList.AddRange(SFSObjectWrapper<UserNotifcation>.CreateFromArray(raw));
            BlockedList.NotifyChanged();
            BlockedListInitiated = true;
        }

        private void ParseListOfFriendRequests(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Parsing received List of UserFriendRequest."));
            Hashtable hash = MiscExt.FromJSONString(text);
            ArrayList raw = hash.GetList("values", new ArrayList());
            List<UserNotifcation> requests = SFSObjectWrapper<UserNotifcation>.CreateFromArray(raw);

            // Example: a reply with one entry whose IsSent is true and one whose IsSent is false
            // ends with one entry in each list.
            ReceivedNotificationsCount = hash.Get<int>("totalAmount");

            SentRequestList.Clear();
            ReceivedRequestList.Clear();

            for (int i = 0; i < requests.Count; i++)
            {
                UserNotifcation request = requests[i];

                if (request.IsSent)
                {
                    SentRequestList.Add(request);
                }
                else
                {
                    ReceivedRequestList.Add(request);
                }
            }

            ReceivedRequestList.NotifyChanged();
            SentRequestList.NotifyChanged();
        }

        private void ParseCountOfFriendRequests(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format(CommonLogCategories.Friends, "Parsing received Count of UserFriendRequest."));
            Hashtable hash = MiscExt.FromJSONString(text);

            ReceivedNotificationsCount = hash.Get<int>("totalAmount");

            // Only the count is stored. The widget's notification content is refreshed from it,
            // which requires Init to have created WidgetFriendList.
            WidgetFriendList.ContentNotifications.UpdateNotificationCount();
        }

        private void ParseFriendInfo(string text, bool online)
        {
            Hashtable hash = MiscExt.FromJSONString(text);
            FriendExtract friend = new FriendExtract(hash);

            // An id of -1 means the reply carried no usable friend id, and FriendList is left
            // unchanged.
            if (friend.Relationship.Friend.Id != -1)
            {
                UpdateFriendList(friend);
            }
        }

        /// <summary>
        /// Replaces the entry with the same friend id and marks it dirty, or appends the entry if
        /// none matches. It then re-sorts the list, and notifies listeners or defers the
        /// notification while the widget's menu is open.
        /// </summary>
        private void UpdateFriendList(FriendExtract updateFriend)
        {
            bool alreadyContained = false;

            for (int i = 0; i < FriendList.Count(); i++)
            {
                FriendExtract friend = FriendList[i];

                if (friend.Relationship.Friend.Id == updateFriend.Relationship.Friend.Id)
                {
                    FriendList[i] = updateFriend;
                    FriendList[i].SetDirty(true);

                    alreadyContained = true;

                    break;
                }
            }

            if (!alreadyContained)
            {
                FriendList.Add(updateFriend);
            }

            FriendList.Sort(FriendExtract.PreferedSort());

            // While the menu is active, listeners are not notified; FriendListDirty records the
            // pending change instead.
            if (!WidgetFriendList.IsMenuActive)
            {
                FriendList.NotifyChanged();
                WidgetFriendList.FriendListDirty = false;
            }
            else
            {
                WidgetFriendList.FriendListDirty = true;
            }


            // A non-null Server counts as online: the scene gets OnReceivedNewFriend, otherwise
            // OnFriendOffline. In both cases it then receives the full list.
            if (updateFriend.Server != null)
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OnReceivedNewFriend(updateFriend);
            }
            else
            {
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OnFriendOffline(updateFriend);
            }

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OnReceivedNewListFriends(FriendList.GetListData());
        }
        #endregion
        //-------------------------------------------------------------

        #region Event Handling
        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);

            // Unity's implicit bool check is false for a null or destroyed widget, and the hide is
            // skipped in that case.
            if (PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList)
            {
                PersistentSingleton<FriendListManager, ShowInHierarchy>.Instance.WidgetFriendList.HideWidget();
            }
        }
        #endregion
    }
}
