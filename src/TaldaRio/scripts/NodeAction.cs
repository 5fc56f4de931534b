/*
 * Builds composite and concrete node actions that animate a GameObject over time. Concrete actions
 * override FetchNodeProperties to capture start and end values from the transform, and
 * PerformActionLogic to write the value that Interpolator.Eval gives for the current Percent.
 * Composite actions (parallel, sequence, spawn) override Run and Update to start and advance their
 * child actions. A child with no GameObject receives its parent's, so the caller sets GameObject
 * on the outermost action before calling Run, then calls Update(dt) on it each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    #region actions

    /// <summary>
    /// Parallell action.
    /// Runs given actions in parallell.
    /// </summary>
    public class NodeActionParallel : NodeAction
    {
        /// <summary>
        /// Holds every child for the whole life of the action; children are never removed, so a
        /// repeat can restart all of them.
        /// </summary>
        private readonly List<NodeAction> runningActions;

        public NodeActionParallel(params NodeAction[] actions)
            : base(0, null)
        {
            runningActions = new List<NodeAction>();
            Add(actions);
        }

        /// <summary>
        /// Add actions to the list to be run in parallel when executed.
        /// </summary>
        public NodeActionParallel Add(params NodeAction[] actions)
        {
            // Children added after Run are only started by a later Run, but Update advances them
            // as soon as they are added.
            runningActions.AddRange(actions);
            return this;
        }


        public override void Update(float dt)
        {
            if (runningActions == null)
            {
                return;
            }

            var someActionRunning = false;
            // Only unfinished children get Update. A child is still checked after its update, so
            // one that finishes on this frame counts as done right away.
            for (var i = runningActions.Count - 1; i >= 0; i--)
            {
                var action = runningActions[i];
                if (!action.HasFinished)
                {
                    action.Update(dt);
                }

                // OR-accumulates across children: with one child finished and another still
                // running, the flag ends true and the parallel keeps going.
                someActionRunning |= !action.HasFinished;
            }

            // Once no child is running, a repeating parallel restarts every child through Run;
            // otherwise it ends itself.
            if (!someActionRunning)
            {
                if (RepeatAgain)
                {
                    Run();
                }

                else
                {
                    End();
                }
            }
        }


        public override void Run()
        {
            base.Run();

            // A child's own GameObject takes priority. Only children without one inherit the
            // parallel's target before they start.
            runningActions.ForEach(action => {
                if (action.GameObject == null)
                {
                    action.GameObject = GameObject;
                }

                action.Run();
            });
        }

        protected override void PerformActionLogic()
        {
            // do nothing. lets running actions to their stuff.
        }
    }

    /// <summary>
    /// Plays sound.
    /// 
    /// </summary>
    internal class NodeActionPlaySound : NodeAction
    {
        /// <summary>
        /// Sound identifier passed unchanged to AudioManager.PlaySound.
        /// </summary>
        private readonly string sound;
        private readonly bool common;

        public NodeActionPlaySound(string sound, bool common)
            : base(0, null)
        {
            this.sound = sound;
            this.common = common;
        }

        protected override void PerformActionLogic()
        {
            // Constructed with zero duration, so this fires when the action's logic runs rather
            // than over time.
            AudioManager.Instance.PlaySound(sound, common, -1f, true);
        }
    }

    /// <summary>
    /// Rotates by degrees at a certain speed in a certain time.
    /// </summary>
    public class NodeActionRotateBy : NodeAction
    {
        /// <summary>
        /// Start and end z angles in degrees, taken from the local rotation when properties are
        /// fetched.
        /// </summary>
        private float initialRotation;
        private float finalRotation;
        private readonly float degrees;

        public NodeActionRotateBy(float duration, float degrees, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
            this.degrees = degrees;
        }

        protected override void FetchNodeProperties()
        {
            initialRotation = GameObject.transform.localRotation.eulerAngles.z;
            // Relative turn: a start z of 45 with degrees = 90 gives an end of 135, and the action
            // interpolates 45 → 135.
            finalRotation = initialRotation + degrees;
        }

        public override void Run()
        {
            // Clearing propsFetched before the base run marks the stored angles as stale, so each
            // run starts from the node's current z instead of the angle from an earlier run.
            propsFetched = false;
            base.Run();
        }

        protected override void PerformActionLogic()
        {
            var rotation = Interpolator.Eval(initialRotation, finalRotation, Percent);
            // Only z changes. The current local x and y Euler angles are read back and kept.
            GameObject.transform.localRotation = Quaternion.Euler(GameObject.transform.localRotation.eulerAngles.x,
                                                                  GameObject.transform.localRotation.eulerAngles.y,
                                                                  rotation);
        }
    }

    /// <summary>
    /// Rotates till it reaches certain rotation.
    /// </summary>
    public class NodeActionRotateTo : NodeAction
    {
        private float initialRotation;
        private float finalRotation;
        private readonly float degrees;
        private readonly bool absolut;

        public NodeActionRotateTo(float duration, float degrees, bool absolut = false, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
            this.degrees = degrees;
            this.absolut = absolut;
        }
        protected override void FetchNodeProperties()
        {
            // absolut selects world rotation over local rotation. The same choice controls which
            // rotation PerformActionLogic writes.
            initialRotation = absolut ? GameObject.transform.rotation.eulerAngles.z : GameObject.transform.localRotation.eulerAngles.z;
            // Absolute target: degrees is the end angle itself, so a start of 30 with degrees = 90
            // interpolates 30 → 90.
            finalRotation = degrees;
        }


        protected override void PerformActionLogic()
        {
            var rotation = Interpolator.Eval(initialRotation, finalRotation, Percent);

            if (absolut)
            {
                GameObject.transform.rotation =
                    Quaternion.Euler(GameObject.transform.rotation.eulerAngles.x, GameObject.transform.rotation.eulerAngles.y, rotation);
            }

            else
            {
                GameObject.transform.localRotation =
                   Quaternion.Euler(GameObject.transform.localRotation.eulerAngles.x, GameObject.transform.localRotation.eulerAngles.y, rotation);
            }
        }

    }

    /// <summary>
    /// Rotates till it reaches certain rotation.
    /// </summary>
    public class NodeActionRotateToQuat : NodeAction
    {
        private Quaternion initialRotation;
        private readonly Quaternion targetRotation;
        private readonly bool absolut;
        private readonly bool slerp;

        public NodeActionRotateToQuat(float duration, Quaternion targetRotation, bool absolut = false, bool slerp = false, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
            this.targetRotation = targetRotation;
            this.absolut = absolut;
            this.slerp = slerp;
        }

        protected override void FetchNodeProperties()
        {
            // Captures the whole starting quaternion, world or local depending on absolut, so all
            // three axes blend toward the target.
            initialRotation = !absolut ? GameObject.transform.localRotation : GameObject.transform.rotation;
        }


        protected override void PerformActionLogic()
        {
            // Interpolator.Eval(0, 1, Percent) turns progress into a blend weight. slerp picks
            // spherical interpolation; otherwise Quaternion.Lerp is used.
            var rotation = !slerp ? Quaternion.Lerp(initialRotation, targetRotation, Interpolator.Eval(0f, 1f, Percent)) : Quaternion.Slerp(initialRotation, targetRotation, Interpolator.Eval(0f, 1f, Percent));

            if (absolut)
            {
                GameObject.transform.rotation = rotation;
            }

            else
            {
                GameObject.transform.localRotation = rotation;
            }
        }

    }

    /// <summary>
    /// Scaling action.
    /// Scale step by step.
    /// </summary>
    public class NodeActionScaleBy : NodeAction
    {
        private float initialScaleX;
        private float initialScaleY;
        private float finalScaleX;
        private float finalScaleY;
        /// <summary>
        /// Amounts added to the current scale, not factors multiplied into it.
        /// </summary>
        private readonly float deltaScaleX;
        private readonly float deltaScaleY;

        public NodeActionScaleBy(float duration, float scaleX, float scaleY)
            : base(duration, null)
        {
            deltaScaleX = scaleX;
            deltaScaleY = scaleY;
        }

        public NodeActionScaleBy(float duration, float scale)
            : base(duration, null)
        {
            deltaScaleX = scale;
            deltaScaleY = scale;
        }

        protected override void FetchNodeProperties()
        {
            initialScaleX = GameObject.transform.localScale.x;
            initialScaleY = GameObject.transform.localScale.y;

            // Additive: a localScale x of 2 with scaleX = 0.5 ends at 2.5, not 1.
            finalScaleX = initialScaleX + deltaScaleX;
            finalScaleY = initialScaleY + deltaScaleY;
        }

        public override void Run()
        {
            // Clearing propsFetched marks the captured start scale as stale for this run, so
            // repeated runs keep adding the delta to the scale the node has then.
            propsFetched = false;
            base.Run();
        }

        protected override void PerformActionLogic()
        {
            var evaluatedScaleX = Interpolator.Eval(initialScaleX, finalScaleX, Percent);
            var evaluatedScaleY = Interpolator.Eval(initialScaleY, finalScaleY, Percent);
            var scale = new Vector2(evaluatedScaleX, evaluatedScaleY);
            GameObject.transform.localScale = scale;
        }
    }

    /// <summary>
    /// Scaling action.
    /// </summary>
    public class NodeActionScaleTo : NodeAction
    {
        private float initialScaleX;
        private float initialScaleY;
        private readonly float finalScaleX;
        private readonly float finalScaleY;

        /// <summary>
        /// When set, the tk2d sprite's own scale property is animated instead of the transform.
        /// </summary>
        private bool scaleSprite;
        private tk2dBaseSprite sprite;

        public NodeActionScaleTo(float duration, float scaleX, float scaleY, bool spriteOnly = false)
            : base(duration, null)
        {
            finalScaleX = scaleX;
            finalScaleY = scaleY;
            scaleSprite = spriteOnly;
        }

        public NodeActionScaleTo(float duration, float scale, bool spriteOnly = false)
            : base(duration, null)
        {
            finalScaleX = scale;
            finalScaleY = scale;
            scaleSprite = spriteOnly;
        }

        protected override void FetchNodeProperties()
        {
            // The start values come from the transform's localScale even when the sprite's scale
            // is the one being animated.
            initialScaleX = GameObject.transform.localScale.x;
            initialScaleY = GameObject.transform.localScale.y;
            
            if (scaleSprite)
            {
                // If the component is missing, sprite stays null and PerformActionLogic falls back
                // to scaling the transform.
                sprite = GameObject.GetComponent<tk2dBaseSprite>();
            }
        }

        protected override void PerformActionLogic()
        {
            var evaluatedScaleX = Interpolator.Eval(initialScaleX, finalScaleX, Percent);
            var evaluatedScaleY = Interpolator.Eval(initialScaleY, finalScaleY, Percent);
            // z is fixed at 1; only x and y are interpolated.
            var scale = new Vector3(evaluatedScaleX, evaluatedScaleY, 1.0f);

            if (sprite != null)
            {
                sprite.scale = scale;
            }

            else
            {
                GameObject.transform.localScale = scale;
            }
        }
    }

    /// <summary>
    /// Sequence allows multiple node actions to be run one after another.
    /// </summary>
    public class NodeActionSequence : NodeAction
    {
        /// <summary>
        /// Holds the actions still waiting to run; the running one is dequeued from here.
        /// </summary>
        private readonly Queue<NodeAction> actionQueue;
        private NodeAction runningAction;

        public NodeActionSequence(params NodeAction[] actions)
            : base(0, null)
        {
            actionQueue = new Queue<NodeAction>(actions.Length);
            Add(actions);
        }

        /// <summary>
        /// Add actions to sequence 
        /// </summary>
        /// <param name="actions"></param>
        /// <returns></returns>
        public NodeActionSequence Add(params NodeAction[] actions)
        {
            foreach (var action in actions)
            {
                actionQueue.Enqueue(action);
            }

            return this;
        }

        public override void Update(float dt)
        {
            // Nothing happens until Run has picked a first action.
            if (runningAction == null)
            {
                return;
            }

            runningAction.Update(dt);

            // When the current child finishes, the next queued one starts in the same frame. With
            // A and B queued and no repeat, A runs, then B, and the sequence ends once B finishes
            // and the queue is empty.
            if (runningAction.HasFinished)
            {
                if (actionQueue.Count > 0)
                {
                    Run();
                }

                else
                {
                    End();
                }
            }

        }

        public override void Run()
        {
            base.Run();
            // Needs at least one queued action: Queue.Dequeue throws InvalidOperationException on
            // an empty queue.
            runningAction = actionQueue.Dequeue();

            if (RepeatAgain)
            {
                // With repeat on, each started action goes back to the end of the queue. The queue
                // then never empties, so Update never reaches End.
                actionQueue.Enqueue(runningAction);
            }

            // Reset so that a re-queued action that already finished once is treated as running
            // again.
            runningAction.HasFinished = false;

            if (runningAction.GameObject == null)
            {
                runningAction.GameObject = GameObject;
            }

            runningAction.Run();
        }

        protected override void PerformActionLogic()
        {
            // do nothing. lets running action to their stuff.
        }
    }

    /// <summary>
    /// Spawn action runs list of actions in parallel
    /// </summary>
    public class NodeActionSpawn : NodeAction
    {
        /// <summary>
        /// Children waiting for the first Run; they move to runningActionList when started.
        /// </summary>
        private readonly Queue<NodeAction> actionQueue;
        private List<NodeAction> runningActionList;

        public NodeActionSpawn(params NodeAction[] actions)
            : base(0, null)
        {
            actionQueue = new Queue<NodeAction>(actions.Length);
            runningActionList = new List<NodeAction>(actions.Length);

            foreach (var action in actions)
            {
                actionQueue.Enqueue(action);
            }
        }

        public override void Update(float dt)
        {
            // Update does nothing until Run has moved at least one child into the running list.
            if (runningActionList == null || runningActionList.Count == 0)
            {
                return;
            }

            var finished = true;

            // The spawn counts as finished only when every child reports finished after this
            // frame's update.
            foreach (var action in runningActionList)
            {
                if (!action.HasFinished)
                {
                    action.Update(dt);
                }
                if (!action.HasFinished)
                {
                    finished = false;
                }
  
            }

            if (finished)
            {
                // Finishes the spawn through Stop(false) rather than End, and has no repeat
                // handling.
                Stop(false);
            }
        }

        public override void Run()
        {
            // Drains the whole queue, so each child is started by the first Run only.
            while (actionQueue.Count > 0)
            {
                var action = actionQueue.Dequeue();
                // Unlike the parallel, this always overwrites the child's GameObject with the
                // spawn's own.
                action.GameObject = GameObject;
                action.Run();
                runningActionList.Add(action);
            }

            // Sets the start and finish flags directly instead of calling base.Run.
            HasStarted = true;
            HasFinished = false;
        }

        protected override void PerformActionLogic()
        {
            // do nothing. lets running action do their stuff.
        }
    }


    #endregion
}
