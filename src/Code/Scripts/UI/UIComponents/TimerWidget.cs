/*
 * Countdown timer widget that shows remaining time on a text label and, optionally, as a shader
 * progress value, working in milliseconds from TimeUtils.CurrentTimeMillis. OnAwake finds the
 * label and sets up the _Alpha shader parameter, and OnStart starts a DefaultTime countdown when
 * RunOnAwake is set. Init and ResetTimer set the start and end times and mark the timer running.
 * Each OnUpdate computes the time left, reports whole-second changes to OnUpdateSec and the label,
 * and updates progress. On reaching EndTime it calls OnEnd and stops, and a looping timer restarts
 * on the next update.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
    public class TimerWidget : Widget
    {
        public enum ProgressDirection
        {
            Left,
            Right
        }
        
        public enum TimerMode
        {
            CountDown
        }
        
        public delegate void OnEndDelegate();
        public delegate void OnUpdateSecDelegate(long secs);
        
        public bool Running;
        public bool RunOnAwake;
        public bool IsLooping;
        
        public TimerMode					Mode;
        public TimeUtils.DisplayType	DisplayMode = TimeUtils.DisplayType.MinutesSeconds;
        /// <summary>
        /// Countdown length in milliseconds, added to the current time by OnStart and ResetTimer.
        /// </summary>
        public long						DefaultTime;
        public ProgressDirection			Direction;
        public OnEndDelegate				OnEnd;
        public OnUpdateSecDelegate		OnUpdateSec;
        
        public bool							LabelIsOnScenes;	// <- if the label is on scenes, TimerWidget will
                                                            //    look for the label in the current scene
                                                            //    otherwise it will look as a son of this object
        
        public bool UseProgressShader;
        private CustomShader						customShader		= null;
        private CustomShader.CustomParam			alphaParam			= null;
        
        public tk2dTextMesh LabelTimer           { get; private set; }
        
        public long StartTime   { get; private set; }
        public long EndTime     { get; private set; }
        public long Duration    { get; private set; }
        
        public long Seconds      { get; private set; }
        public double SecondsFloat { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();
                   
            if (UseProgressShader && Mode == TimerMode.CountDown)
            {
                // Get Progress params
                customShader = this.GetOrAddComponent<CustomShader>();
                // The parameter starts at 0 and is created only when the progress shader is
                // enabled at awake time, so turning UseProgressShader on later leaves alphaParam
                // null and progress unset.
                alphaParam = customShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, 0f));
            }

            // LabelTimer may stay null if no child named LabelTimer is found; later updates check
            // for that.
            LabelTimer = LabelIsOnScenes
                         ? Node.CurrentScene.GetChildLabel("LabelTimer")
                         : GetChildLabel("LabelTimer");
                   
            GameController.RegisterUpdateCallback(this);
        }
        
        protected override void OnStart()
        {
            base.OnStart();
            
            if (RunOnAwake)
            {
                var currentTime = TimeUtils.CurrentTimeMillis();
                
                Init(Mode, currentTime, currentTime + DefaultTime, Direction);
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            #region TimerRunning
            if (!Running)
            {
                // A stopped looping timer restarts here, which also starts one that was never
                // initialised; the new run is processed from the following update.
                if (IsLooping)
                {
                    ResetTimer();
                }
                
                return;
            }
            
            var currentTime = TimeUtils.CurrentTimeMillis();

            var	onEnd = currentTime >= EndTime;
            long remaining	= onEnd ? 0 : EndTime - currentTime;
            // Integer division truncates: 2500 ms left gives 2, so the label shows 2 until fewer
            // than 2000 ms remain.
            long remainingSecs = remaining / 1000;
            
            // Init sets Seconds to -1, which never equals a non-negative remainder, so the first
            // update of each run always fires OnUpdateSec and refreshes the label.
            if (Seconds != remainingSecs)
            {
                if (OnUpdateSec != null)
                {
                    OnUpdateSec(remainingSecs);
                }
                
                if (LabelTimer != null)
                {
                    LabelTimer.text = TimeUtils.ParseTime(remainingSecs, DisplayMode);
                }
               
                Seconds = remainingSecs;
            }

            #region ProgressUpdate
            if (UseProgressShader && Mode == TimerMode.CountDown)
            {
                if (alphaParam != null)
                {
                    // Skipping zero or negative durations avoids dividing by zero.
                    if (Duration > 0)
                    {
                        // Right goes from 1 down to 0 and Left from 0 up to 1. Example: Duration
                        // 10000 ms with 2500 ms left gives 0.25 for Right and 0.75 for Left.
                        var progress  = onEnd
                                        ? (Direction == ProgressDirection.Right ? 0 :  1)
                                        : (Direction == ProgressDirection.Right
                                              ? (float)remaining / Duration
                                              : 1 - (float)remaining / Duration);

                        alphaParam.FloatVal = Mathf.Clamp01(progress);
                    }
                }
            }
            #endregion

            #region EndCondition
            // OnEnd fires once per run because Running is cleared right after, and the early
            // return above stops further updates until the timer is restarted.
            if (onEnd)
            {
                if (OnEnd != null)
                {
                    OnEnd();
                }
                
                Running = false;
            }
            #endregion
            #endregion
        }
        
        public void Init(TimerMode mode,
                         long     startTime,
                         long     endTime,
                         ProgressDirection dir = ProgressDirection.Right)
        {
            Mode = mode;
            StartTime = startTime;
            EndTime = endTime;
            // Duration drives progress only; remaining time is measured against EndTime alone.
            Duration = EndTime - StartTime;
            Direction = dir;
            Seconds = -1;
            Running	= true;
        }

        public void ResetTimer()
        {
            var currentTime = TimeUtils.CurrentTimeMillis();
            Init(Mode, currentTime, currentTime + DefaultTime, Direction);
        }
        
    }
}
