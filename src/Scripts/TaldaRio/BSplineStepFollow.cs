/*
 * Moves this transform along a BSpline by advancing a normalized Progress in HandleUpdate, which
 * GameController calls each frame. Progress is split into joints between curves and chunks inside
 * each curve, and crossing either counts as a step. On a step the follower pauses when AutoStep is
 * off, or sleeps for StepSleepTime when AutoStep is on. Play marks the trackers so the first
 * update only initialises. Mode decides what happens past the forward end: clamp, wrap or reverse.
 */
using UnityEngine;
using static TaldaRio.UI.UITypes;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// BSplineFollow expanded to incorporate joint steps similar to the old Bezier Follow class.
    /// </summary>
    public class BSplineStepFollow : MonoBehaviour, IUpdateHandler
    {
        [HideInInspector]
        public BSpline Spline;
        [HideInInspector]
        public bool LookForward;

        public float Duration = 1;
        public bool ForwardDirection = true;
        public bool UseRealTime = true;
        public bool StopOnFinish = true;
        public bool AutoStep = false;
        public float StepSleepTime;
        public bool IsCardinal = false;
        private float chunkCounter;
        /// <summary>
        /// Time on the GetTime clock until which HandleUpdate holds Progress still; set by
        /// ConditionalSleep.
        /// </summary>
        private float sleepEndTime;
        
        //number of steps that are passed before pausing again
        public int ignorePauseSteps;

        public FollowMode Mode;

        public OnStopDelegate OnStop;
        public OnPlayDelegate OnPlay;
        public OnPauseDelegate OnPause;
        public OnResumeDelegate OnResume;
        public OnStepDelegate OnStep;
        public OnFinishedDelegate OnFinished;

        public bool PlayOnAwake;

        /// <summary>
        /// Joint and chunk from the last update; Play sets both to -1 so the first computed values
        /// count as initialisation, not as a step.
        /// </summary>
        private int previousJoint = 0;
        private int previousChunk = 0;

        public enum FollowMode
        {
            Once,
            Loop,
            PingPong
        }

        public delegate void OnStopDelegate(BSplineStepFollow follower);
        public delegate void OnPlayDelegate(BSplineStepFollow follower);
        public delegate void OnPauseDelegate(BSplineStepFollow follower);
        public delegate void OnResumeDelegate(BSplineStepFollow follower);
        public delegate void OnStepDelegate(BSplineStepFollow followert);
        public delegate void OnFinishedDelegate(BSplineStepFollow follower);

        public bool IsStopped { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsSleeping { get; private set; }
        /// <summary>
        /// True only at the two ends of the whole spline, not at inner joints.
        /// </summary>
        public bool IsAtJoint { get { return Progress <= 0 || Progress >= 1; } }
        public bool IsAtStep { get; private set; }
        public float Progress { get; private set; }
        public int Joint { get; private set; }
        public int Curve { get; private set; }
        /// <summary>
        /// Index within the current Curve, from 0 up to that curve's chunk count.
        /// </summary>
        public int Chunk;

        void Awake()
        {
            if (PlayOnAwake)
                Play();

            // Movement runs from GameController's update loop rather than Unity's Update;
            // OnDestroy unregisters.
            GameController.RegisterUpdateCallback(this, false);
        }

        void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this);
        }

        private float GetDeltaTime()
        {
            return UseRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        private float GetTime()
        {
            return UseRealTime ? Time.realtimeSinceStartup : Time.time;
        }

        /// <summary>
        /// Used curves and chunks to determine position and orientation.
        /// </summary>
        public void HandleUpdate()
        {
            // Nothing moves without curves and a positive Duration, which also keeps the divisions
            // below from dividing by zero.
            if (Spline == null || Spline.CurveCount == 0 || Duration <= 0)
                return;

            IsSleeping = (GetTime() < sleepEndTime);

            if (IsPlaying && !IsSleeping)
            {
                bool stepped = false;
                bool isFinished = false;

                // Calculate progress
                Progress += GetDeltaTime() / Duration * (ForwardDirection ? 1 : -1) / Spline.CurveCount;

                // Duration is per curve: with Duration 2 and 4 curves, a 0.5 s frame adds 0.5 / 2
                // / 4 = 0.0625, so the whole spline takes 8 s.
                if (ForwardDirection)
                {
                    if (Progress > 1)
                    {
                        //We're beyond the end
                        isFinished = true;
                        stepped = true;
                        if (Mode == FollowMode.Once)
                        {
                            Progress = 1;
                        }
                        else if (Mode == FollowMode.Loop)
                        {
                            // Snapped stepping (AutoStep off, or a sleep time set) drops the
                            // overshoot; continuous AutoStep keeps it, so 1.03 wraps to 0.03.
                            if (!AutoStep || StepSleepTime > 0)
                                Progress = 0;
                            else
                                Progress--;
                        }
                        else
                        {
                            // PingPong reflects the overshoot in continuous mode, so 1.03 becomes
                            // 0.97, then travel reverses.
                            if (!AutoStep || StepSleepTime > 0)
                                Progress = 1;
                            else
                                Progress = 2 - Progress;
                            ForwardDirection = false;
                            isFinished = true;
                        }
                    }
                }
                else
                {
                    if (Progress < 0)
                    {	// We're before the start
                        // Reaching the start while going backward always turns forward and reports
                        // finished, whatever the Mode.
                        if (!AutoStep || StepSleepTime > 0)
                            Progress = 0;
                        else
                            Progress = -Progress;
                        ForwardDirection = true;
                        stepped = true;
                        isFinished = true;
                    }
                }

                bool wasJustInit = false;
                
                // relativeAmount is the position in curve units: Progress 0.6 with 4 curves gives
                // 2.4, so Joint is 2 going forward (floor) and 3 going backward (ceil).
                var stageLength = 1f / Spline.CurveCount;
                var relativeAmount = Progress * Spline.CurveCount;

                // Compute joint
                Joint = Mathf.Clamp(ForwardDirection ? Mathf.FloorToInt(relativeAmount) : Mathf.CeilToInt(relativeAmount), 0, Spline.CurveCount);
                if (Joint != previousJoint)
                {
                    // A previous joint of -1 means Play just ran, so this change sets position
                    // without firing a step event or pausing.
                    if (previousJoint == -1)
                        wasJustInit = true;
                    previousJoint = Joint;
                    stepped = true;

                    // Curve is the one ahead in the travel direction: joint 3 gives curve 3
                    // forward and curve 2 backward, clamped into range.
                    Curve = Mathf.Clamp(ForwardDirection ? Joint : Joint - 1, 0, Spline.CurveCount - 1);
                    // Snapped mode pulls Progress exactly onto the joint, e.g. 0.6 becomes 0.5 at
                    // joint 2 of 4.
                    if (!AutoStep || StepSleepTime > 0)
                        Progress = (float)Joint / Spline.CurveCount;
                }

                // Compute the chunk if it has them
                int chunks = Spline.GetChunks(Curve);
                if (chunks > 0)
                {
                    // Fraction through the current curve: Progress 0.6 on curve 2 of 4 gives (0.6
                    // - 0.5) / 0.25 = 0.4; with 3 chunks that is 1.2, so chunk 1 forward or 2
                    // backward.
                    float stepProgress = ((Progress - (float)Curve / Spline.CurveCount)
                        / stageLength) ;
                    float relativeChunk = stepProgress * chunks;
                    Chunk = Mathf.Clamp(ForwardDirection ? Mathf.FloorToInt(relativeChunk) : Mathf.CeilToInt(relativeChunk), 0, chunks);

                    if (Chunk != previousChunk)
                    {
                        previousChunk = Chunk;
                        //only set progress if we didn't already step via joint change
                        if (!stepped && (!AutoStep || StepSleepTime > 0))
                            Progress = (float)Curve / Spline.CurveCount + (float)Chunk / chunks * stageLength;
                        stepped = true;
                    }
                }

                SetToTime(Progress);

                //don't sleep and invoke step callback if we're initting
                if (stepped && !wasJustInit)
                {
                    // AutoStep sleeps instead of pausing; otherwise the pause waits until
                    // ignorePauseSteps is used up.
                    if (AutoStep)
                        ConditionalSleep();
                    else if (ConsumeIgnorePause())
                        Pause();
                        
                    if (OnStep != null)
                        OnStep(this);
                }
                if (isFinished)
                {
                    // Only Once mode with StopOnFinish stops; Loop and PingPong keep playing but
                    // still raise OnFinished.
                    if (Mode == FollowMode.Once &&   StopOnFinish)
                        Stop();
                    if (OnFinished != null)
                        OnFinished(this);
                }
            }
        }

        public void HandleLateUpdate() { }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }

        private bool ConsumeIgnorePause()
        {
            // The count is floored at 0 and a pause happens when it reaches 0: starting from 2,
            // the first step passes and the second pauses; from 0 or 1, every step pauses.
            ignorePauseSteps = Mathf.Max(ignorePauseSteps - 1, 0);
            return ignorePauseSteps == 0;
        }

        public void AddIgnorePauseStep()
        {
            ignorePauseSteps++;
        }

        private void ConditionalSleep()
        {
            // With StepSleepTime at 0 the deadline is not moved, so AutoStep steps continue
            // without stopping.
            if (AutoStep && StepSleepTime > 0)
                sleepEndTime = GetTime() + StepSleepTime;

        }

        public void SnapToInit()
        {
            SnapTo(0);
        }

        public void SnapTo(int curve)
        {
            // Moves the transform to the time GetCurveTime reports as the curve's First value,
            // leaving Progress, Joint and play state unchanged.
            SetToTime(Spline.GetCurveTime(curve).First);
        }

        public void SetToTime(float time)
        {
            var point = Spline.GetPoint(time);
            // Uses localPosition, so spline points are taken in the parent's space; LookForward
            // turns it toward a point one direction vector ahead.
            transform.localPosition = point; 
            if (LookForward)
                transform.LookAt2D(point + Spline.GetDirection(time));
        }

        public void Pause()
        {
            // Ignored after Stop, so a stopped follower raises no OnPause.
            if (!IsStopped)
            {
                IsPaused = true;
                IsPlaying = false;

                if (OnPause != null)
                    OnPause(this);
            }
        }

        public void Resume()
        {
            // Works only after Pause; HandleUpdate recomputes IsSleeping from sleepEndTime on its
            // next run.
            if (!IsStopped && IsPaused)
            {
                IsPlaying = true;
                IsSleeping = false;

                if (OnResume != null)
                    OnResume(this);
            }
        }

        public void Play()
        {
            // Because Play calls Stop first, OnStop fires before OnPlay on every Play and Progress
            // restarts at 0.
            Stop();
            previousJoint = -1;
            previousChunk = -1;
            IsStopped = false;
            IsPlaying = true;
            if (OnPlay != null)
                OnPlay(this);
        }

        public void Stop()
        {
            IsStopped = true;
            IsPlaying = false;
            IsPaused = false;
            IsSleeping = false;
            // Stop resets the joint and progress but leaves Chunk, previousChunk and the
            // transform's position as they were.
            previousJoint = 0;
            Joint = 0;
            Progress = 0;
            if (OnStop != null)
                OnStop(this);
        }
    }
}
