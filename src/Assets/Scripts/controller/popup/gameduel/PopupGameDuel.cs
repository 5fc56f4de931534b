/*
 * Base class for the duel intro popup, which turns off dimming and user closing. Init fills one
 * numbered player widget for each visible player box. Subclasses call RunBgAnimation on their
 * background sprites and RunVsAnimation on their versus sprites from OnStart. A vs sequence
 * started with close=true closes the popup after its pause, and every vs sequence, whether it
 * closes or not, calls the current GameScene's OnDuelPopupFinished when it ends.
 */
using System.Collections.Generic;
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

public class PopupGameDuel : Popup
{
    /// <summary>
    /// Backgrounds wait DELAY_INIT seconds and then move for ANIM_TIME (2s); the vs scale lasts
    /// ANIM_TIME*0.6 (1.2s), and the pause before closing is ANIM_TIME*0.75 (1.5s).
    /// </summary>
    private const float DELAY_INIT = 0.3f;
    private const float ANIM_TIME = 2f;


    protected override void OnAwake()
    {
        base.OnAwake();

        // Both inherited flags are switched off; the popup is closed by the closing vs sequence
        // instead.
        applyDim = false;

        Closable = false;

    }

    /**
	 * Inicializa los datos del popup y llama a las animaciones.
	 */
    public virtual void Init(List<GameObject> playerBoxes)
    {
        // count is the number of the next widget to fill and rises only after a widget is found.
        // For example, boxes [active A, inactive B, active C] put A in WidgetPlayer1 and C in
        // WidgetPlayer2. When a widget name is missing, the next active box tries the same name
        // again.
        int count = 1;

        foreach (GameObject playerBoxObject in playerBoxes)
        {
            // la caja de jugador tiene que estar visible
            if (!playerBoxObject.activeSelf)
            {
                continue;
            }

            GameDuelPlayerWidget widget = this.GetChildWidget<GameDuelPlayerWidget>("WidgetPlayer" + count);

            // si no se encuentra el widget se salta al siguiente
            if (widget == null)
            {
                continue;
            }
            count += 1;

            WidgetPlayerBox playerBox = playerBoxObject.GetComponent<WidgetPlayerBox>();

            widget.Init(playerBox.UserVars.TalsavikId, gameClient.GetNickname(playerBox.UserVars.PlayerId), (long)playerBox.UserVars.Level);
        }
    }

    /**
	 * Función que aplica una serie de animaciones sobre la versus.
	 */
    protected void RunVsAnimation(tk2dSprite vsImage, float scaleTo, bool close)
    {
        // The x scale on entry, set by the subclass, is stored as the uniform size to restore. The
        // sprite is then zeroed, reappears at that size after 1.3s and bounces to scaleTo.
        Vector3 scale = vsImage.transform.localScale;
        float scaleOrigin = scale.x;

        Node node = vsImage.GetComponent<Node>();

        // The Vector2 converts implicitly to a Vector3 with z set to 0.
        vsImage.transform.localScale = new Vector2(0, 0);

        // The vs sprites start at 1.3s, while the backgrounds start at DELAY_INIT (0.3s).
        NodeAction delay = new NodeActionDelay(1.3f);

        NodeAction setScale = new NodeActionInvoke(delegate()
        {
            vsImage.transform.localScale = new Vector2(scaleOrigin, scaleOrigin);
        });

        NodeAction scaleToAction = new NodeActionScaleTo(ANIM_TIME * .6f, scaleTo).SetInterpolator(new Interpolator.BounceOut());

        // Closing path: delay 1.3s, sound, restore, scale 1.2s, pause 1.5s, then Close, for about
        // 4.0s in all before the scene is told the duel popup finished.
        if (close)
        {
            NodeAction delayClose = new NodeActionDelay(ANIM_TIME * .75f);

            NodeAction doClose = new NodeActionInvoke(Close);

            NodeAction sound = new NodeActionPlaySound("game-duel", false);		

            node.RunAction(new NodeActionSequence(delay, sound, setScale,
                                                    scaleToAction,
                                                    delayClose,
                                                    doClose
                                                    ).OnFinish(
                                                        delegate(NodeAction a)
                                                        {
                                                            // The scene is looked up when the sequence ends; if
                                                            // it is not a GameScene the cast gives null and no
                                                            // notification is sent.
                                                            GameScene scene = Node.CurrentScene as GameScene;
                                                            if (scene)
                                                            {
                                                                scene.OnDuelPopupFinished();
                                                            }
                                                        }
                                                        ));
        }
        else
        {
            // Without close there is no sound and no Close, but the scene is still notified, so a
            // popup that animates two vs sprites notifies it twice.
            node.RunAction(new NodeActionSequence(delay, setScale,
                                                    scaleToAction
                                                    ).OnFinish(
                                                        delegate(NodeAction a)
                                                        {
                                                            GameScene scene = Node.CurrentScene as GameScene;
                                                            if (scene)
                                                            {
                                                                scene.OnDuelPopupFinished();
                                                            }
                                                        }
                                                        )); 
        }
    }

    /**
	 * movimiento de uno de los fondos de la versus.
	 */
    protected void RunBgAnimation(tk2dSprite bgImage)
    {
        Node node = bgImage.GetComponent<Node>();

        NodeAction delayInit = new NodeActionDelay(DELAY_INIT);

        // Slides the background from wherever it was placed to the local origin over 2s, with a
        // bounce at the end.
        NodeAction backgroundAction = new NodeActionMoveTo(ANIM_TIME, new Vector2(0, 0), false).SetInterpolator(new Interpolator.BounceOut());

        node.RunAction(new NodeActionSequence(delayInit, backgroundAction));
    }

}
