/*
 * Drives a bingo ball along a B-spline one step at a time. OnAwake caches the child label nodes
 * and sets up a BSplineStepFollow that runs once and does not step on its own, and Init must come
 * after it. Init assigns the spline, step duration, index and number. Each DoStep resumes a paused
 * stepper while scaling the ball and spinning its offset label. When the path ends, the stepper's
 * callback is passed on through OnFinished with this widget.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI.Shaders;
using UnityEngine;

public class BingoBallWidget : Node
{
    public string[] SpritePresets = new string[5];
    public ShaderPreset[] Presets = new ShaderPreset[5];
    public ShaderPreset[] LabelPresets = new ShaderPreset[5];
    private GameObject offsetLabel;
    private tk2dTextMesh labelBall;

    /// <summary>
    /// Goes up in OnAwake and down in OnDie, so it counts balls that have woken and not yet died.
    /// </summary>
    public static int BALL_COUNT;

    public delegate void OnFinishedDelegate(BingoBallWidget ball);

    public OnFinishedDelegate OnFinished;

    public BSplineStepFollow SplineStepper { get; private set; }

    public int Number { get; private set; }

    public int Index { get; private set; }

    protected override void OnAwake()
    {
        base.OnAwake();
        BALL_COUNT ++;
        offsetLabel = GetChildGameObject("OffsetLabel");
        labelBall = GetChildLabel("LabelBall");
        SplineStepper = this.GetOrAddComponent<BSplineStepFollow>();
        SplineStepper.Mode = BSplineStepFollow.FollowMode.Once;
        SplineStepper.AutoStep = false;
        SplineStepper.StepSleepTime = 0;
        SplineStepper.OnFinished = OnFollowFinished;
    }

    public void Init(BSpline spline, int ballNumber, float stepDuration, int ballIndex)
    {
        SplineStepper.Spline = spline;
        SplineStepper.Duration = stepDuration;
        Index = ballIndex;
        SetBallNumber(ballNumber);
        name = "BALL_" + Number;
        // Unity's Invoke delays the stencil refresh by one second, and RefreshStencil skips
        // objects without a StencilContent.
        Invoke("RefreshStencil", 1);
    }

    public void SetBallNumber(int ballNumber)
    {
        Number = ballNumber;
        SetBallPreset(Number);
        labelBall.text = Number.ToString();
    }

    private void SetBallPreset(int number)
    {
        int index = GetPresetIndex(number);
        GetComponent<tk2dSprite>().SetSprite(SpritePresets[index]);
        labelBall.color = LabelPresets[index].VertextColor;
    }

    private int GetPresetIndex(int number)
    {
        // Groups numbers in bands of 18: 1 to 18 give 0, 19 to 36 give 1 and 90 gives 4, so only 1
        // to 90 land inside the five-entry preset arrays.
        return (number - 1)/18;
    }

    private void RefreshStencil()
    {
        if (GetComponent<StencilContent>() != null)
        {
            GetComponent<StencilContent>().RefreshCustomParams();
        }
    }

    protected override void OnDie()
    {
        base.OnDie();
        BALL_COUNT--;
    }


    public void SnapToInit()
    {
        if (SplineStepper != null && SplineStepper.Spline != null)
        {
            SplineStepper.SnapToInit();
        }
    }

    public void Play()
    {
        if (SplineStepper != null && SplineStepper.Spline != null)
        {
            SplineStepper.Play();
        }
    }

    public bool IsPaued()
    {
        return SplineStepper != null && SplineStepper.Spline != null && SplineStepper.IsPaused;
    }

    public void DoStep(float stepDuration)
    {
        if (SplineStepper != null && !SplineStepper.IsStopped && SplineStepper.Spline != null)
        {
            SplineStepper.Duration = stepDuration;
            if (SplineStepper.IsPaused)
            {
                // The ball shrinks to scale 0.5 and the offset label turns a full -360 degrees,
                // both over stepDuration, while the stepper resumes.
                RunAction(new NodeActionScaleTo(stepDuration, 0.5f));
                NodeActionRotateBy actionRotate = new NodeActionRotateBy(stepDuration, -360);
                offsetLabel.GetComponent<Node>().RunAction(actionRotate);
                SplineStepper.Resume();
            }
            else
            {
                Debug.LogWarning("Performing step but ball is not paused!");
            }
        }
    }

    private void OnFollowFinished(BSplineStepFollow ball)
    {
        if (OnFinished != null)
        {
            OnFinished(this);
        }
    }
}
