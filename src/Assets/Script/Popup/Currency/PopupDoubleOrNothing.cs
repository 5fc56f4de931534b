/*
 * Double-or-nothing roulette popup: Play sends a request, frees the wheel to spin fast and enables
 * the flipper's collider. HandleResult later records the win or lose answer and starts the
 * per-frame check. Once the wheel slows below 15, OnUpdate waits until the flipper rests on the
 * matching Win or Lose segment, nudging the wheel otherwise, then stops it and runs the win or
 * lose animation. After either animation Init re-arms the popup; left untouched, the popup closes
 * itself after 14 seconds, and player notifications stay off while it is alive.
 */
using UnityEngine;
using TaldaRio;
using static TaldaRio.Interpolator;

public class PopupDoubleOrNothing : Popup
{
    private Rigidbody2D roulette;
    private tk2dTextMesh labelPrize;
    private tk2dTextMesh labelDouble;
    private FlipperWidget flipper;
    private bool checkUpdate = false;
    private bool win = false;
    private long prize;
    private long nextPrize;
    private Button buttonExit;
    private Button buttonClose;
    private Button buttonPlay;
    private CircleCollider2D flipperCollider;
    /// <summary>
    /// Sent with each play request, starting at 1 and counting up for the life of the popup.
    /// </summary>
    private int attempts = 1;

    protected override void OnAwake()
    {
        base.OnAwake();

        roulette = GetChildGameObject("Ruleta").GetComponent<Rigidbody2D>();
        labelPrize = GetChildLabel("LabelPrize");
        labelDouble = GetChildLabel("LabelDouble");
        flipper = GetChildWidget<FlipperWidget>("Flipper");
        flipperCollider = flipper.GetComponent<CircleCollider2D>();
        flipperCollider.enabled = false;
        buttonExit = GetChildButton("ButtonExit");
        buttonPlay = GetChildButton("ButtonPlay");
        buttonClose = GetChildButton("ButtonClose");
        buttonExit.gameObject.SetActive(false);

        // Sparks draw two sorting orders above the wheel.
        GetChildGameObject("Sparks").GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingOrder = roulette.GetComponent<Renderer>().sortingOrder + 2;

        gameClient.Player.DisableNotifications();
    }

    protected override void OnDie()
    {
        base.OnDie();

        gameClient.Player.EnableNotifications(false, true);
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Only Play cancels this timer, and it is not scheduled again after a round.
        Invoke("CloseRoulette", 14);
    }

    public void Init(long _prize, long _nextPrize)
    {
        flipper.GetComponent<Rigidbody2D>().mass = 1;
        // Kinematic with a slow angular velocity, the wheel idles at a constant spin that physics
        // does not slow.
        roulette.isKinematic = true;
        roulette.angularVelocity = 20f;
        prize = _prize;
        nextPrize = _nextPrize;

        labelPrize.text = prize.ToString();
        labelDouble.text = "+" + nextPrize.ToString();

        buttonPlay.OnTouched = delegate (Button _)
        {
            CancelInvoke("CloseRoulette");
            roulette.angularVelocity = 380f;
            roulette.isKinematic = false;
            flipperCollider.enabled = true;

            // The request goes out before any result is known; the result is applied when
            // HandleResult is called.
            gameClient.RequestDoubleOrNothingExecute(true, attempts);
            attempts++;


            buttonClose.gameObject.SetActive(false);
            buttonPlay.gameObject.SetActive(false);
        };

        buttonClose.OnTouched = delegate (Button _)
        {
            // Declining sends false with attempt 1, then closes.
            gameClient.RequestDoubleOrNothingExecute(false, 1);
            Close();
        };

        buttonExit.OnTouched = delegate (Button _)
        {
            Close();
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Nothing happens until HandleResult sets checkUpdate and the dynamic wheel has slowed
        // below 15 degrees per second.
        if (checkUpdate && roulette.angularVelocity < 15f)
        {
            if (win)
            {
                if (flipper.prize.name.Equals("Win"))
                {
                    StopRoulette();
                    StartCoroutine(ShowWin(1.7f));
                }
                else
                {
                    // Landing on the wrong segment keeps the wheel turning slowly so the flipper
                    // can reach the right one; e.g. a win resting on Lose is pushed at 8 until Win
                    // comes up.
                    roulette.angularVelocity = 8;
                }
            }
            else if (!win)
            {
                if (flipper.prize.name.Equals("Lose"))
                {
                    // On a loss the accumulated values are cleared before the lose animation.
                    gameClient.Player.UserVariables.ClearAccumValues();
                    StopRoulette();
                    StartCoroutine(ShowLose(1.7f));
                }
                else
                {
                    roulette.angularVelocity = 8;
                }
            }
        }
    }

    void StopRoulette()
    {
        // A heavier flipper and a kinematic, zero-speed wheel freeze the result in place; clearing
        // checkUpdate stops further checks.
        flipper.GetComponent<Rigidbody2D>().mass = 15f;
        roulette.isKinematic = true;
        roulette.angularVelocity = 0f;
        checkUpdate = false;
    }

    public void HandleResult(bool _win, long _prize = 0, long _nextPrize = 0)
    {
        checkUpdate = true;
        win = _win;
        prize = _prize;
        nextPrize = _nextPrize;
    }

    public System.Collections.IEnumerator ShowWin(float delay)
    {
        yield return new WaitForSeconds(delay);

        GetChildSprite("Background").SetSprite("fondo_ganar");
        GetChildSprite("WinText").gameObject.SetActive(true);
        GetChildSprite("LoseSkull").gameObject.SetActive(false);

        NodeActionScaleTo scaleIn = new NodeActionScaleTo(1, 1)
        {
            Interpolator = new ElasticOut(0.6f)
        };

        GetChildNode("WinLosePanel").RunAction(scaleIn);

        yield return new WaitForSeconds(1.5f);

        var scaleOut = new NodeActionScaleTo(OutroAnimationDuration, 0)
        {
            Interpolator = new ElasticIn(0.6f)
        };
        GetChildNode("WinLosePanel").RunAction(scaleOut);

        scaleOut.OnFinish(a =>
        {
            buttonClose.gameObject.SetActive(true);
            buttonPlay.gameObject.SetActive(true);

            // Re-running Init restores the idle spin, shows the new prize pair and reassigns the
            // button handlers.
            Init(prize, nextPrize);
        });
    }

    public System.Collections.IEnumerator ShowLose(float delay)
    {
        yield return new WaitForSeconds(delay);

        GetChildSprite("Background").SetSprite("fondo_perder");
        GetChildSprite("WinText").gameObject.SetActive(false);
        GetChildSprite("LoseSkull").gameObject.SetActive(true);

        NodeActionScaleTo scaleIn = new NodeActionScaleTo(1, 1);
        scaleIn.Interpolator = new ElasticOut(0.6f);
        GetChildNode("WinLosePanel").RunAction(scaleIn);

        yield return new WaitForSeconds(2f);

        var scaleOut = new NodeActionScaleTo(OutroAnimationDuration, 0);
        scaleOut.Interpolator = new ElasticIn(0.6f);

        GetChildNode("WinLosePanel").RunAction(scaleOut);

        scaleOut.OnFinish(a =>
        {
            // After a loss only the exit button is offered; Play and Close stay hidden.
            buttonExit.gameObject.SetActive(true);

            Init(prize, nextPrize);

        });


    }

    void CloseRoulette()
    {
        Close();
    }
}
