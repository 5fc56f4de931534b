/*
 * Keeps the player's inbox. AddMessage and AddMessages only queue messages. Each late update,
 * ProcessPendingMessages drops invalid and already-seen ids, shows a toast and vibration for
 * notified messages, auto-processes flagged ones and appends persistent ones to MessageList.
 * MessageList is loaded from inbox.json in the persistent data folder on Awake. It is written back
 * by SaveMessageList, usually through FlushMessages, which batches changes into one save five
 * seconds later. pendingMessageList guards the queue and lockObj guards the stored list. Methods
 * needing both take the queue lock first.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using static TaldaRio.UI.UITypes;

namespace PriroVio{
    /// <summary>
    /// Registered with GameController's update loop in Awake; only HandleLateUpdate does work,
    /// draining the queue each frame.
    /// </summary>
    public class InboxController : MonoBehaviour, IUpdateHandler
    {
        /// <summary>
        /// Accepted persistent messages in arrival order; SaveMessageList writes each one's list
        /// index as its JSON key and LoadMessageList restores the order from those keys. Code in
        /// this class changes it only while holding lockObj.
        /// </summary>
        public List<InboxMessage> MessageList = new List<InboxMessage>();
        /// <summary>
        /// Recomputed from scratch by UpdateUnreadCountNoLock after loads, additions, removals and
        /// views, never adjusted incrementally.
        /// </summary>
        public int UnreadCount { get; private set; }

        public int Count
        {
            get { return MessageList.Count; }
        }

        // export membercache to disk
        private bool flushPending = false;
        /// <summary>
        /// Taken from the FlushMessages call that scheduled the save; later calls in the same
        /// five-second window cannot change it. When true, SaveMessageList empties MessageList
        /// after writing, whether or not the write succeeded.
        /// </summary>
        private bool clearMemCache = false;

        /// <summary>
        /// Queue filled by AddMessage/AddMessages and drained in HandleLateUpdate; messages that
        /// cannot yet be processed stay here for later frames. The list object itself is the
        /// queue's lock.
        /// </summary>
        private List<InboxMessage> pendingMessageList = new List<InboxMessage>();

        /// <summary>
        /// Every id accepted from disk or from the queue during this run. Nothing removes entries,
        /// so after RemoveMessage or RemoveAllMessages a message arriving again with the same id is
        /// still skipped as a duplicate.
        /// </summary>
        private List<string> messageIdLog = new List<string>();
        /// <summary>
        /// Lock for MessageList, messageIdLog, the unread count and the pending-save flags.
        /// </summary>
        private UnityEngine.Object lockObj = new UnityEngine.Object();

        #region EVENTS

        /// <summary>
        /// index is the start value computed in ProcessPendingMessages and count is the new total
        /// length of MessageList.
        /// </summary>
        public delegate void OnNewMessagesDelegate(int index, int count);

        private OnNewMessagesDelegate OnNewMessagesDelegates;

        public event OnNewMessagesDelegate OnNewMessages
        {
            add { OnNewMessagesDelegates += value; }
            remove { OnNewMessagesDelegates -= value; }
        }

        /// <summary>
        /// index is the removed message's former position, or -1 with a null message when the whole
        /// inbox was cleared.
        /// </summary>
        public delegate void OnMessageRemovedDelegate(int index, InboxMessage message);
        private OnMessageRemovedDelegate OnMessageRemovedDelegates;

        public event OnMessageRemovedDelegate OnMessageRemoved
        {
            add { OnMessageRemovedDelegates += value; }
            remove { OnMessageRemovedDelegates -= value; }
        }

        #endregion

        #region SAVE/LOAD
        private string GetInboxBasePath()
        {
            return Application.persistentDataPath;
        }

        //only does saves when needed
        public void FlushMessages(bool clearMessages = false)
        {
            // The first call sets flushPending and schedules SaveMessageList in five seconds;
            // further calls before that save runs do nothing, so a burst of changes produces one
            // write. SaveMessageList clears flushPending, which reopens the window.
            if (flushPending == false)
            {
                flushPending = true;
                clearMemCache = clearMessages;
                Invoke("SaveMessageList", 5);
            }
        }

        void LoadMessageList()
        {
            lock (lockObj)
            {
                bool shouldClear = false;
                try
                {
                    // Same file SaveMessageList writes; if it does not exist the inbox stays empty
                    // and nothing is written.
                    string cachePath = Utils.CombinePaths(GetInboxBasePath(), "inbox.json");

                    if (System.IO.File.Exists(cachePath))
                    {
                        using (System.IO.StreamReader sr = System.IO.File.OpenText(cachePath))
                        {
                            string content = sr.ReadToEnd();
                            Hashtable hash = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(content);
                            if (hash != null)
                            {
                                // A cache written by a different game version is discarded whole
                                // rather than parsed.
                                if (hash.ContainsKey("version") && Convert.ToInt32(hash["version"]) == GameClient.Instance.GameVersion)
                                {
                                    Hashtable messages = hash["messages"] as Hashtable;
                                    MessageList.Clear();
                                    // JSON object keys come back as strings and a Hashtable has no
                                    // order, so entries are sorted numerically to restore list
                                    // order; gaps left by unsaved messages (keys 0, 2, 5) keep
                                    // their relative order.
                                    foreach (DictionaryEntry de in messages.Cast<DictionaryEntry>().OrderBy(e => Convert.ToInt32(e.Key)))
                                    {
                                        InboxMessage msg = new InboxMessage(de.Value as Hashtable);
                                        // Entries whose type could not be read leave MessageData
                                        // null and are dropped, as are expired ones; a repeated id
                                        // keeps only the first copy.
                                        if (msg != null && msg.MessageData != null && msg.MessageData.Expired() == false)
                                        {
                                            string id = msg.MessageData.GetId();
                                            if (!IsDupliactedMessage(id))
                                            {
                                                messageIdLog.Add(id);
                                                MessageList.Add(msg);
                                            }
                                        }
                                    }
                                    UpdateUnreadCountNoLock();
                                }
                                else
                                {
                                    Debug.Log(string.Format("Inbox Cache cleared due to version change: {0} -> {1}", hash["version"], GameController.GetInstance().Client.GameVersion));
                                    shouldClear = true;
                                }

                            }
                            else
                            {
                                Debug.Log(string.Format("Inbox Cache not found or invalid, initializing."));
                                shouldClear = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any read or parse failure, including a missing messages table, resets the
                    // inbox.
                    Debug.LogWarning(string.Format("Failed to load Inbox. Resetting to default.\n{0}", e.ToString()));
                    shouldClear = true;
                }
                finally
                {
                    if (shouldClear)
                    {
                        MessageList.Clear();
                        // Marks the reset for saving so the discarded file is overwritten straight
                        // away.
                        flushPending = true;
                    }
                }
            }

            // Saved outside the lock because SaveMessageList takes lockObj itself; after a reset
            // this writes an empty message table tagged with the current version.
            if (flushPending)
            {
                SaveMessageList();
            }
        }

        void SaveMessageList()
        {
            lock (lockObj)
            {
                // Without a pending change this does nothing, so the OnDestroy call writes only
                // unsaved changes.
                if (flushPending == true)
                {
                    // Cleared before writing, so a failed write is not retried until another
                    // change calls FlushMessages.
                    flushPending = false;

                    try
                    {
                        string cachePath = Utils.CombinePaths(GetInboxBasePath(), "inbox.json");

                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(cachePath, false))
                        {
                            Hashtable root = new Hashtable();
                            Hashtable messages = new Hashtable();

                            if (MessageList != null && MessageList.Count > 0)
                            {
                                for (int i = 0; i < MessageList.Count; ++i)
                                {
                                    if (MessageList[i] != null && MessageList[i].MessageData != null
                                        && MessageList[i].MessageData.ShouldSerializeToDisk())
                                    {
                                        // The key is the list index rather than a running counter,
                                        // so skipped messages leave gaps that the numeric sort in
                                        // LoadMessageList tolerates.
                                        messages.Add(i, MessageList[i].ToHash());
                                    }
                                }
                            }

                            root.Add("messages", messages);
                            // On the next load the whole file is discarded unless this version
                            // still matches.
                            root.Add("version", GameClient.Instance.GameVersion);
                            sw.WriteLine(XUPorterJSON.MiniJsonExtensions.toJson(root));
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning(string.Format("Failed to save inbox cache. Try again later.\n{0}", e.ToString()));
                    }
                    finally
                    {
                        if (clearMemCache == true)
                        {
                            MessageList.Clear();
                        }
                    }
                }
            }
        }

        protected void Awake()
        {
            // Loading comes before update registration, so the first HandleLateUpdate already sees
            // the saved inbox and its ids for duplicate checks.
            LoadMessageList();
            GameController.RegisterUpdateCallback(this, true);
        }

        protected void OnDestroy()
        {
            // Writes any change still waiting on the five-second delay, since an Invoke scheduled
            // on a destroyed object does not run.
            SaveMessageList();
            GameController.UnregisterUpdateCallback(this);
        }
        #endregion

        #region METHODS

        public void RemoveAllMessages()
        {
            // Queue lock before lockObj, the same order HandleLateUpdate uses, so two callers
            // cannot each hold one lock while waiting for the other.
            lock (pendingMessageList)
            lock (lockObj)
            {
                MessageList.Clear();
                pendingMessageList.Clear();
                FlushMessages();
                UpdateUnreadCountNoLock();
                if (OnMessageRemovedDelegates != null)
                {
                    OnMessageRemovedDelegates(-1, null);
                }
            }
        }

        public bool RemoveMessage(string messageId)
        {
            lock (pendingMessageList)
            lock (lockObj)
            {
                // A matching message still in the queue is dropped too, so it cannot show up
                // later; only one queued copy is removed. Ids compare case-insensitively.
                for (int i = pendingMessageList.Count - 1; i >= 0; --i)
                {
                    InboxMessage m = pendingMessageList[i];
                    if (m.MessageData.GetId().Equals(messageId, System.StringComparison.OrdinalIgnoreCase))
                    {
                        pendingMessageList.RemoveAt(i);
                        break;
                    }
                }

                // Scans from the end and removes only the last match, returning true; false means
                // the id was not in MessageList, though a queued copy may still have been removed
                // above.
                for(int i = MessageList.Count - 1; i >= 0; --i)
                {
                    InboxMessage m = MessageList[i];
                    if (m.MessageData.GetId().Equals(messageId, System.StringComparison.OrdinalIgnoreCase))
                    {
                        MessageList.RemoveAt(i);
                        FlushMessages();
                        UpdateUnreadCountNoLock();
                        if (OnMessageRemovedDelegates != null)
                        {
                            OnMessageRemovedDelegates(i, m);
                        }
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True for any id accepted earlier in this run, including ids of messages since removed;
        /// the comparison is exact, unlike the case-insensitive match in RemoveMessage.
        /// </summary>
        public bool IsDupliactedMessage(string id)
        {
            return messageIdLog.Contains(id);
        }

        #endregion

        #region UPDATE

        public void HandleUpdate()
        {
        }

        public void HandleLateUpdate()
        {
            // The queue lock stays held while the batch is processed, so AddMessage callers wait
            // until it finishes.
            lock (pendingMessageList)
            {
                if (pendingMessageList.Count > 0)
                {
                    ProcessPendingMessages();
                }
            }
        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }

        #endregion


        void ProcessPendingMessages()
        {
            lock (lockObj)
            {
                // start is the index of the last message already present, or 0 when empty; with 3
                // existing messages and 2 new persistent ones, OnNewMessages receives (2, 5).
                int start = MessageList.Count > 0 ? MessageList.Count - 1 : 0;
                // The save, recount and event happen only when the list length changed, so a batch
                // of only non-persistent or duplicate messages causes no write.
                int initCount = MessageList.Count;

                // Walks the queue backwards so RemoveAt does not shift unvisited items;
                // later-queued messages are therefore appended before earlier ones.
                for (int i = pendingMessageList.Count - 1; i >= 0; --i)
                {
                    InboxMessage message = pendingMessageList[i];

                    // Invalid messages are discarded without being recorded in the id log.
                    if (!message.MessageData.IsValid())
                    {
                        pendingMessageList.RemoveAt(i);
                        continue;
                    }

                    // A message that cannot be processed yet stays queued and is retried every
                    // late update until it can be or turns invalid.
                    if (message.MessageData.CanBeProcessed())
                    {
                        string id = message.MessageData.GetId();
                        // Duplicates skip notification and processing but are still removed from
                        // the queue below.
                        if (!IsDupliactedMessage(id))
                        {
                            messageIdLog.Add(id);

                            // Non-persistent messages are still notified and auto-processed, just
                            // not stored or saved.
                            if (message.MessageData.IsPersistent())
                            {
                                MessageList.Add(message);
                            }

                            if (message.ShowNotification == true)
                            {
                                message.MessageData.OnNotify();
                                MessageToastData data = new MessageToastData(
                                    MessageToastData.MessageType.Info,
                                    message.MessageData.GetTitle(),
                                    message.MessageData.GetMessage(), 3,
                                    delegate (WidgetToast w)
                                    {
                                        // The callback captures this message and processes it when
                                        // the toast invokes the callback, but only if the data
                                        // asks for processing on notification.
                                        if (message.MessageData.ProcessOnNotifation() == true)
                                        {
                                            message.ProcessMessage();
                                        }
                                    }
                                    );
                                PersistentSingleton<ToastManager, ReuseGameObject>.Instance.AddNewToastData<MessageToastData>(data);

                                //send notification vibration
                                long[] pattern = { 0, 500, 500, 500 };
                                PSPluginController.Instance.VibrationController.Vibrate(pattern, -1);
                            }

                            // auto process after notified (for messages that don't have notification popup) 
                            if (message.AutoProcess == true)
                            {
                                // Independent of ShowNotification: a message with both flags is
                                // processed here at once and may be processed again from the toast
                                // callback.
                                message.ProcessMessage();
                            }
                        }

                        pendingMessageList.RemoveAt(i);
                    }
                }

                if (initCount != MessageList.Count)
                {
                    // FlushMessages only schedules the write; the recount also refreshes the
                    // current scene's notifications.
                    FlushMessages();
                    UpdateUnreadCountNoLock();
                    if (OnNewMessagesDelegates != null)
                    {
                        OnNewMessagesDelegates(start, MessageList.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Only queues; validation, de-duplication, notification and storage happen on the next
        /// late update.
        /// </summary>
        public void AddMessage(InboxMessage message)
        {
            lock (pendingMessageList)
            {
                pendingMessageList.Add(message);
            }
        }

        public void AddMessages(List<InboxMessage> newMessages)
        {
            lock (pendingMessageList)
            {
                pendingMessageList.AddRange(newMessages);
            }
        }

        /// <summary>
        /// Caller must hold lockObj. Counts over the whole list, then asks the current scene, if
        /// there is one, to refresh its notifications.
        /// </summary>
        private void UpdateUnreadCountNoLock()
        {
            UnreadCount = 0;
            for (int i = 0; i < MessageList.Count; ++i)
            {
                if (MessageList[i].Unread)
                {
                    UnreadCount++;
                }
            }

            Scene currentScene = GameController.GetInstance().CurrentScene;
            if (currentScene != null)
            {
                currentScene.UpdateNotifications();
            }
        }

        /// <summary>
        /// Locking wrapper for callers outside this class, such as InboxMessage.ViewMessage.
        /// </summary>
        public void UpdateUnreadCount()
        {
            lock (lockObj)
            {
                UpdateUnreadCountNoLock();
            }
        }

        public enum MessageType
        {
            Push,
            Gift,
        }

        /// <summary>
        /// Payload contract. InboxMessage calls Init with itself once the data exists. The
        /// controller uses IsValid, CanBeProcessed, IsPersistent and ShouldSerializeToDisk to
        /// decide what to drop, show, keep and save.
        /// </summary>
        public interface IInboxMessageData
        {
            void Init(InboxMessage message);

            string GetMessage();
            string GetTitle();
            bool ProcessOnNotifation();
            MessageType GetMessageType();
            string GetId();
            bool Expired();

            void OnNotify();
            void OnDelete();
            bool CanBeDeleted();
            bool ViewMessage();
            bool ProcessMessage();

            bool CanBeProcessed();
            bool IsValid();

            bool IsPersistent();
            bool ShouldSerializeToDisk();

            Hashtable ToHash();
        }

        /// <summary>
        /// Pairs payload data with per-message state: the read flag, the display flags and the
        /// widget showing it.
        /// </summary>
        public class InboxMessage
        {
            /// <summary>
            /// Null when FromHash could not build data; LoadMessageList skips such messages.
            /// </summary>
            public IInboxMessageData MessageData = null;

            private bool unread;
            /// <summary>
            /// Read by ProcessPendingMessages; the chainable SetShowNotification and SetAutoProcess
            /// set these flags.
            /// </summary>
            public bool ShowNotification;
            public bool AutoProcess;

            // reference to the widget, if any
            public WidgetMessageBar MsgWidget;

            /// <summary>
            /// New messages start unread; data must be non-null because Init is called on it.
            /// </summary>
            public InboxMessage(IInboxMessageData data)
            {
                MessageData = data;
                MessageData.Init(this);
                unread = true;
            }

            public InboxMessage(string json)
            {
                FromJson(json);
            }

            public InboxMessage(Hashtable hash)
            {
                FromHash(hash);
            }

            public bool Unread
            {
                get { return unread; }
                // Every assignment schedules a save through the controller, even when the value is
                // unchanged; FromHash writes the field directly so loading does not trigger saves.
                set
                {
                    unread = value;
                    if (MsgWidget != null)
                    {
                        MsgWidget.UpdateUnread();
                    }
                    PSPluginController.Instance.InboxController.FlushMessages();
                }
            }

            public bool FromJson(string json)
            {
                Hashtable hash = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(json);
                return FromHash(hash);
            }

            public bool FromHash(Hashtable hash)
            {
                if (hash != null)
                {
                    try
                    {
                        MessageType type = Utils.EnumFromString<MessageType>(hash["type"].ToString());
                        switch (type)
                        {
                            case MessageType.Push:
                                MessageData = new PushMessage(hash["data"] as Hashtable);
                                break;
                            case MessageType.Gift:
                                MessageData = new GiftMessage(hash["data"] as Hashtable);
                                break;
                        }
                        // Only the key's presence counts, matching ToHash, which adds it only for
                        // unread messages.
                        unread = hash.Contains("unread");
                        // A type with no case here leaves MessageData unset and the method returns
                        // false.
                        if (MessageData != null)
                        {
                            MessageData.Init(this);
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        // A missing or malformed type or data entry ends here, and the method
                        // returns false.
                        Debug.Log("Failed to load msg from json: " + e);
                    }
                }
                return false;
            }

            public Hashtable ToHash()
            {
                Hashtable hash = new Hashtable();
                hash.Add("type", MessageData.GetMessageType().ToString());
                hash.Add("data", MessageData.ToHash());
                if (Unread)
                {
                    hash.Add("unread", string.Empty);
                }
                return hash;
            }

            public void ViewMessage()
            {
                // Only a true result from the data marks the message read; the Unread setter
                // schedules the save and the recount refreshes UnreadCount.
                if (MessageData.ViewMessage())
                {
                    Unread = false;
                    PSPluginController.Instance.InboxController.UpdateUnreadCount();
                }
            }

            public void ProcessMessage()
            {
                MessageData.ProcessMessage();
            }

            public InboxMessage SetShowNotification(bool show)
            {
                ShowNotification = show;
                return this;
            }

            public InboxMessage SetAutoProcess(bool autoProcess)
            {
                AutoProcess = autoProcess;
                return this;
            }
        }
    }
}
