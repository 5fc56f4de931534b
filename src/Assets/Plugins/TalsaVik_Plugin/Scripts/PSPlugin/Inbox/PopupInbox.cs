/*
 * Shows the messages held by the plugin's InboxController as a scrolling list of message bars
 * inside a popup. Any controller change, whether a new message or a removal, rebuilds the list
 * through UpdateMessages. That method clears the spawned bars, queues every message in
 * pendingMessages and sets IsLoading. OnUpdate then spawns a few bars per frame from the queue and
 * lays out the grid, and OnLateUpdate ends loading once the queue is empty. Controller events are
 * subscribed in OnAwake and removed in both OutroTween and OnDie.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PopupInbox : Popup
    {
        /// <summary>
        /// Prefab cloned for each message. Without a WidgetMessageBar component the clone is still
        /// added to the list but shows no message.
        /// </summary>
        public GameObject WidgetMessageBar;

        GameObject scrollHolder;
        /// <summary>
        /// Bars already spawned under scrollHolder, destroyed whenever the list is rebuilt.
        /// </summary>
        List<GameObject> messageList = new List<GameObject>();
        /// <summary>
        /// Messages waiting to be spawned, stored in reverse controller order so the next one is
        /// taken from the end.
        /// </summary>
        List<InboxController.InboxMessage> pendingMessages = new List<InboxController.InboxMessage>();
        tk2dTextMesh lableMessages;
        tk2dTextMesh labelInformation;
        Spinner spriteLoadingSprinner;
        Button buttonDeleteAll;
        /// <summary>
        /// True from a rebuild until every queued message has been spawned. It gates the spawning
        /// in OnUpdate and the finish in OnLateUpdate.
        /// </summary>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Each frame spawns SPAWN_RATE + 1 messages, so a value of 1 spawns two.
        /// </summary>
        public const int SPAWN_RATE = 1;

        protected override void OnAwake()
        {
            base.OnAwake();

            GetChildButton("ButtonClose").Map<Button>(button => {
                button.OnTouched = touched => Close();
            });
            buttonDeleteAll = GetChildButton("ButtonDeleteAll");
            buttonDeleteAll.Map<Button>(button => {
                button.OnTouched = touched => DeleteAll();
            });
            // Removing each handler before adding it keeps a second OnAwake from subscribing
            // twice, since removing an absent delegate does nothing.
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnMessageRemoved -= OnMessageDeleted;
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnMessageRemoved  += OnMessageDeleted;
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnNewMessages    -= OnNewMessages;
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnNewMessages    += OnNewMessages;

            lableMessages = GetChildLabel("LabelMessages");
            labelInformation = GetChildLabel("LabelInformation");
            labelInformation.SetActive(false);
            spriteLoadingSprinner = GetChildWidget<Spinner>("SpriteLoadingSprinner");

            scrollHolder = GetChildGameObject("ScrollHolder");

            GameController.RegisterUpdateCallback(this, true);
        }

        public override void IntroTween()
        {
            transform.position = new UnityEngine.Vector3(0, -1000, 0);

            NodeActionMoveTo action = new NodeActionMoveTo(1.0f, Vector2.zero, false, new Interpolator.ElasticOut(0.6f));
            RunAction(action);
        }

        protected override void OnDie()
        {
            base.OnDie();

            // The singleton may already be gone when the popup dies, so handlers are removed only
            // while it still exists.
            if (PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance != null)
            {
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnMessageRemoved -= OnMessageDeleted;
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnNewMessages    -= OnNewMessages;
            }
        }

        public override void OutroTween()
        {
            // Unsubscribes before the exit animation so that controller events arriving during the
            // shrink do not rebuild a list that is being torn down.
            if (PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance != null)
            {
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnMessageRemoved -= OnMessageDeleted;
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.OnNewMessages    -= OnNewMessages;
            }

            ClearSpawnedMessages();

            NodeActionScaleTo scaleAction = new NodeActionScaleTo(0.3f, 0f);
            scaleAction.Interpolator = new Interpolator.ElasticIn(1.0f);
            NodeActionInvoke invokeBeforeDestroy = new NodeActionInvoke(() => {
                OnPreDestroy.Map<OnPopupDelegate>(act => act(this));
            });
            NodeActionInvoke invokeDestroy = new NodeActionInvoke(() => {
                Utils.Destroy(this.gameObject);
            });
            NodeActionSequence action = new NodeActionSequence(scaleAction, invokeBeforeDestroy, invokeDestroy);
            // If the action cannot run, the pre-destroy callbacks and the destruction happen at
            // once, so the popup is still removed.
            if (!RunAction(action))
            {
                OnPreDestroy.Map<OnPopupDelegate>(act => act(this));
                Utils.Destroy(this.gameObject);
            }
        }

        private void ClearSpawnedMessages()
        {
            // Walks backwards so that RemoveAt never shifts the items still to be visited.
            for (int i = messageList.Count - 1; i >= 0; i--)
            {
                GameObject go = messageList[i];
                messageList.RemoveAt(i);
                Utils.Destroy(go);
            }
            pendingMessages.Clear();
        }

        private void OnNewMessages(int index, int count)
        {
            UpdateMessages();
        }

        private void OnMessageViewed(WidgetMessageBar msgBar)
        {
            UpdateMessageCount();
        }

        private void OnMessageProcessed(WidgetMessageBar msgBar)
        {
            UpdateMessages();
        }

        private void OnMessageDeleted(int index, InboxController.InboxMessage message)
        {
            UpdateMessages();
        }

        public override void PreInit()
        {
            base.PreInit();
			// Fills the list as soon as the popup is initialised, before any controller event
			// arrives.
			UpdateMessages();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (!CheckInputs())
            {
                return;
            }

            if (IsLoading && pendingMessages.Count > 0)
            {
                // Lowest index spawned this frame. With 5 pending, toSpawn is max(0, 5 - 1 - 1) =
                // 3, so indices 4 and 3 are spawned and removed. Near the end, Max keeps it from
                // going below 0.
                int toSpawn = Mathf.Max(0, pendingMessages.Count - 1 - SPAWN_RATE);
                for (int i = pendingMessages.Count - 1; i >= toSpawn; i--)
                {
                    // Null entries are dropped from the queue without spawning a bar.
                    if (pendingMessages[i] != null)
                    {
                        GameObject go = InstantiateObject(WidgetMessageBar, scrollHolder.transform, Vector3.zero);
                        go.name = "WidgetMessageBar" + messageList.Count;
                        WidgetMessageBar script = go.GetComponent<WidgetMessageBar>();
                        if (script != null)
                        {
                            script.OnMessageViewed = OnMessageViewed;
                            script.SetMessage(pendingMessages[i]);
                        }
                        messageList.Add(go);
                    }
                    pendingMessages.RemoveAt(i);
                }
                scrollHolder.GetComponent<TaldaRio.GridLayout>().Layout();
            }
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // Runs in late update so the last batch from OnUpdate is already spawned before
            // loading is marked done. An empty inbox finishes on the first frame.
            if (IsLoading && pendingMessages.Count == 0)
			{
                OnMessagesSpawned();
			}
        }

        private void UpdateMessages()
        {
            IsLoading = true;
            ClearSpawnedMessages();
            if (PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.MessageList != null &&
                PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.MessageList.Count > 0)
            {
                pendingMessages.AddRange(PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.MessageList);
                // Reversing puts the controller's first message at the end, where OnUpdate takes
                // from, so bars appear in controller order.
                pendingMessages.Reverse();
            }

            labelInformation.text = Locales.GetInstance().Get("PopupInbox.Loading");
            labelInformation.SetActive(true);
            spriteLoadingSprinner.SetActive(true);
            spriteLoadingSprinner.Play();
            UpdateMessageCount();
        }

        private void UpdateMessageCount()
        {
            if (lableMessages)
            {
                lableMessages.text = string.Format("{0} / {1}", PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.UnreadCount, PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.Count);
            }
            if (buttonDeleteAll != null)
            {
                // Delete-all is usable only while the controller holds messages.
                buttonDeleteAll.Enable(PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.Count > 0);
            }
        }

        private void OnMessagesSpawned()
        {
            int _count = PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.Count;
            // The information label stays visible only to show the no-messages text.
            labelInformation.SetActive(_count == 0);
            spriteLoadingSprinner.SetActive(false);
            spriteLoadingSprinner.Stop();
            if (_count == 0)
            {
                labelInformation.text = Locales.GetInstance().Get("PopupInbox.NoMessages");
            }
            IsLoading = false;
        }

        private void DeleteAll()
        {
            ShowDialog("Delete all messages", "Do you really want to delete all messages? This action can not be undone.", res => {
                if (res == PopupGeneric.ResultCode.Accept)
                {
                    // Copies the list before RemoveAllMessages so that each removed message still
                    // gets its OnDelete call, whatever happens to the controller's list.
                    var deleted = new List<InboxController.InboxMessage>(PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.MessageList);
                    PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.RemoveAllMessages();
                    deleted.ForEach(m => m.MessageData.OnDelete());
                }
            }, true, false, "InboxDeleteAll", null, null, true);
        }
    }
}
