/*
 * Queues toast data and shows it on a fixed pool of three toast widgets, each slid into one of
 * three slots anchored at the top right. Data added through AddNewToastData or the static Fire
 * helpers waits in dataQueu. Each LateUpdate takes at most one item, and only when a widget is
 * free, no travel is running and no blocking game-scene state is active. The chosen widget then
 * moves from unnused to beingUsed. Only the oldest visible toast (flagged Last) runs a timed hide;
 * when it finishes, DismissActualToast parks it under FarAway and shifts the rest one slot, so the
 * next oldest gets the timer. The manager registers with each scene as an input processor and
 * forwards input to its children while toasts are visible.
 */
namespace TaldaRio
{
    using System;
    using System.Collections;
using System.Collections.Generic;

    using UnityEngine;

    using static TaldaRio.UI.UITypes;

    public class ToastManager : PersistentSingleton<ToastManager, ReuseGameObject>, IInputHandler
    {

        #region Fields

        public WidgetToast exampleToast;

        /// <summary>
        /// Pending toast data in arrival order, waiting for a free widget.
        /// </summary>
        private readonly Queue<WidgetToastData> dataQueu = new Queue<WidgetToastData>();
        /// <summary>
        /// Visible toasts with the oldest at the head; a call to DismissActualToast without an
        /// argument always removes the head.
        /// </summary>
        private readonly Queue<WidgetToast> beingUsed = new Queue<WidgetToast>();
        /// <summary>
        /// Idle widgets parked under the FarAway child, ready for reuse.
        /// </summary>
        private readonly Queue<WidgetToast> unnused = new Queue<WidgetToast>();

        /// <summary>
        /// Slot anchors. Slot 2 holds the oldest visible toast, and the slot for a new toast is
        /// derived from the free-widget count, so the pool size and this length must both stay at
        /// three.
        /// </summary>
        private readonly Transform[] positions = new Transform[3];
        private GameObject farAway;

        #endregion

        #region Steps and Cycles
        protected override void OnAwake()
        {
            base.OnAwake();

            name = "ToastManager";

            // The prefab must contain "FarAway", "AnchorTopRight/ToastPosition0..2" and
            // "FarAway/Toast0..2", or these lookups fail during Awake.
            farAway = transform.FindChild("FarAway").gameObject;

            for (int i = 0; i < 3; i++)
            {
                positions[i] = transform.FindChild("AnchorTopRight/ToastPosition" + i);

                var toast = transform.FindChild("FarAway/Toast" + i).GetComponent<WidgetToast>();
                // Each pooled widget is wired once here, so a manual dismiss on any of them routes
                // to DismissTouchedToast.
                toast.OnManualDismiss += DismissTouchedToast;

                unnused.Enqueue(toast);
            }
        }

        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);
        }

        protected override void OnTravelToSceneCompleted(string prevScene, string newScene)
        {
            base.OnTravelToSceneCompleted(prevScene, newScene);

            // Retrieve camera GO
            var anchor = this.transform.FindChild("AnchorTopRight").GetComponent<tk2dCameraAnchor>();
            // After each travel, the anchor is pointed at the object named "GameCamera" in the
            // newly loaded scene.
            anchor.AnchorCamera = GameObject.Find("GameCamera").GetComponent<Camera>();

            DismissAll();

            // Register to scene inputs
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.RegisterInputProcessor(this);
        }

        protected virtual GameObject InstantiateObject(GameObject go, Transform parent)
        {
            return InstantiateObject(go, parent, Vector2.zero);
        }

        protected virtual GameObject InstantiateObject(GameObject go, Transform parent, Vector3 newPos)
        {
            var aux = (GameObject)GameObject.Instantiate(go);

            aux.transform.parent = parent;
            aux.transform.localScale = Vector3.one;
            aux.transform.localPosition = newPos;

            return aux;
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // This polls once per frame and shows at most one new toast per frame.
            CheckAndShowToast();
        }

        #endregion

        #region Toast Handling

        public void AddNewToastData<T1>(T1 data)
            where T1 : WidgetToastData
        {
            dataQueu.Enqueue(data);
        }

        public void AddNewToastData(Achievement achiev)
        {
            // Achievement toasts use a fixed 3-second display delay.
            AddNewToastData(new AchievementToastData(achiev, 3f, null));
        }

        private void CheckAndShowToast()
        {
            // With no free widget, no data, or a travel in progress, the data stays queued and is
            // tried again next frame.
            if (unnused.Count == 0 || dataQueu.Count == 0 || Traveler.IsTraveling)
            {
                return;
            }

            if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance)
            {
                // The `as` cast gives null for non-game scenes, so the absent/waiting checks only
                // block toasts inside game scenes.
                var sc = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as GameScene;

                if (sc)
                {
                    if (sc.ManualAbsentActive || sc.IsWaitingForUsers)
                    {
                        return;
                    }
                }
            }

            // The slot comes from the free count before dequeuing: with 3 free, the first toast
            // goes to slot 2, the next to slot 1, then slot 0.
            var idx = unnused.Count - 1;
            var newToast = unnused.Dequeue();
            newToast.InitData(this, dataQueu.Dequeue());

            // Only a toast that appears when no others are visible gets a timer; otherwise it just
            // slides in and waits to become the oldest.
            ShowNewToast(newToast, idx, beingUsed.Count <= 0);
        }

        private void ShowNewToast(WidgetToast toast, int position, bool firstToExit)
        {
            beingUsed.Enqueue(toast);
            // Adopt keeps the local X, so CenterAction animates the widget from its previous
            // offset to the slot origin.
            Adopt(toast.transform, positions[position]);

            toast.StopAllActions();

            // The timed toast slides in over 0.6s, waits Data.Delay seconds, moves 500 units on X
            // over 0.3s, then frees the head of beingUsed.
            NodeAction action = (firstToExit ?
                    new NodeActionSequence(
                        CenterAction(),
                        new NodeActionDelay(toast.Data.Delay),
                        HideAction(),
                        new NodeActionInvoke(() =>
                        {
                            DismissActualToast();
                        })
                        ): CenterAction());

            toast.Last = firstToExit;

            // A lower slot gives a lower order, e.g. slot 2 gives (2-3)*10-50 = -60 and slot 0
            // gives -80, so the oldest toast gets the highest of the three.
            var sortingOrder = (position - positions.Length) * 10 - 50;
            toast.UpdateSortingOrder(sortingOrder);
            toast.RunAction(action);
        }

        private void MoveActivesOneDown()
        {
            // ToArray keeps queue order, oldest first, so index 0 lands in slot 2 and becomes the
            // new timed Last toast.
            var inUse = beingUsed.ToArray();

            for (var i = 0; i < inUse.Length; i++)
            {
                int position = (positions.Length - 1) - i;
                var inUseToast = inUse[i];

                // Y is kept here so the move animates the toast from its old slot offset into the
                // new slot.
                Adopt(inUseToast.transform, positions[position], false);
                inUseToast.StopAllActions();

                var last = position + 1 == positions.Length;

                NodeAction action = (last ?
                        new NodeActionSequence(
                            CenterAction(),
                            new NodeActionDelay(inUseToast.Data.Delay),
                            HideAction(),
                            new NodeActionInvoke(() =>
                            {
                                DismissActualToast();
                            })
                            ): CenterAction());

                inUseToast.Last = last;

                var sortingOrder = (position - positions.Length) * 10 - 50;
                inUseToast.UpdateSortingOrder(sortingOrder);

                inUseToast.StopAllActions();
                inUseToast.RunAction(action);
            }
        }

        public void DismissTouchedToast(WidgetToast toast)
        {
            // Only the oldest toast reacts to a touch; the others ignore it until they shift into
            // slot 2.
            if (!toast.Last)
            {
                return;
            }

            // A zero-length center snaps the toast into its slot, then it slides out over 0.3s.
            NodeActionSequence seq = new NodeActionSequence(
                    CenterAction(0), new NodeActionDelay(0), HideAction());
            // Clearing Last stops a second touch or DismissAll from restarting the hide on the
            // same toast.
            toast.Last = false;

            toast.StopAllActions();
            seq.OnFinish(a => DismissActualToast());
            toast.RunAction(seq);
        }

        private void DismissActualToast(WidgetToast _toast = null)
        {
            WidgetToast toast = _toast;

            // Without an argument, the oldest visible toast is the one released.
            if(toast == null)
            {
                try
                {
                    // Queue.Dequeue throws InvalidOperationException when the queue is empty; the
                    // error is logged, and then nothing is returned to the pool or shifted.
                    toast = beingUsed.Dequeue();
                }
                catch(Exception e)
                {
                    Debug.LogError("Failed to get last used toast, might be already destroyed");
                    Debug.LogException(e);
                }
            }

            if (toast != null)
            {
                Adopt(toast.transform, farAway.transform);

                unnused.Enqueue(toast);
                // Shifting after each release keeps the visible toasts packed from slot 2 downward
                // and starts the new oldest toast's timer.
                MoveActivesOneDown();
            }
        }

        private static void Adopt(Transform child, Transform parent, bool resetY=true)
        {
            child.transform.parent = parent;
            child.transform.localScale = Vector3.one;
            var pos = child.transform.localPosition;
            // resetY=false keeps the current Y; Z is always set to 0.
            var newPos = new Vector3(pos.x, resetY ? 0 : pos.y, 0);
            child.transform.localPosition = newPos;
        }

        private NodeAction CenterAction(float lapse = .6f)
        {
            return new NodeActionMoveTo(lapse, Vector2.zero, false, Interpolator.Exp10Out);
        }

        private NodeAction HideAction(float lapse = .3f)
        {
            return new NodeActionMoveTo(lapse, (Vector2)new Vector3(500, 0, 0), false, null);
        }

        /// <summary>
        /// Dismisses the toasts.
        /// </summary>
        private void DismissAll()
        {
            // Only the toast flagged Last gets past DismissTouchedToast's check, so this starts
            // hiding the oldest one; the others shift down and time out one by one afterwards.
            foreach (var toast in beingUsed)
            {
                DismissTouchedToast(toast);
            }
        }

        #endregion
        #region Static Helpers

        /// <summary>
        /// This only queues the data; the toast appears on a later LateUpdate. The default delay is
        /// 3 seconds.
        /// </summary>
        public static void FireToast(
            MessageToastData.MessageType type,
            string title,
            string message,
            float delay = 3f,
            WidgetToast.OnManualDismissDelegate onManualDismiss = null)
        {
            var instance = PersistentSingleton<ToastManager, ReuseGameObject>.Instance;

            instance.AddNewToastData(new MessageToastData(type, title, message, delay, onManualDismiss));
        }

        public static void FireInfoToast(
            string title,
            string message)
        {
            FireToast(MessageToastData.MessageType.Info, title, message);
        }

        public static void FireErrorToast(
            string title,
            string message)
        {
            FireToast(MessageToastData.MessageType.Error, title, message);
        }

        #endregion

        public List<IInputHandler> GetInputWidgetList()
        {
            // Children are sorted with widgetInputSorter, so they receive input in that order.
            List<IInputHandler> iInp = Node.GetAllChildrenInputProcessors(gameObject, 1);
            iInp.Sort(Widget.widgetInputSorter);

            return iInp;
        }

        public bool HandleChildrenInput(InputData inputData)
        {
            List<IInputHandler> inputChildren = GetInputWidgetList();
            if (null != inputChildren && inputChildren.Count > 0)
            {
                for (int i = 0; i < inputChildren.Count; ++i)
                {
                    // A child that handles a held input ends the loop and consumes it; a handled
                    // input that is not held still reaches later children, and the method then
                    // returns false.
                    if (inputChildren[i].HandleInput(inputData))
                    {
                        if (inputData.IsHeld)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool HandleInput(InputData inputData)
        {
            // Input is forwarded only while at least one toast is visible.
            if (beingUsed.Count > 0)
            {
                return HandleChildrenInput(inputData);
            }

            return false;
        }

        public int GetInputOrder()
        {
            return 2147482647; // Somewhat close to int.MaxValue...
        }
    }
}
