/*
 * Info panel for a mini game that shows the game type, bag value and mode. When the external info
 * button is touched, it slides between its starting place and a marker object. OnStart caches the
 * start position and the mode label and wires the info and quit buttons; ChangeModeLabel relies on
 * the label cached there.
 */
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;

public class MiniGameInfo : Node
{
    private Vector3 originalPosition;
    private bool isActive;
    private tk2dTextMesh modeValue;

    protected override void OnStart()
    {
        originalPosition = transform.localPosition;
        modeValue = GetChildLabel("LabelModeValue");

        GameObject modeGO = GetChildGameObject("Mode");
        if(modeGO)
        {
        	GetChildGameObject("Mode").SetActive(false);
		}

        // The info button sits outside this panel and is found by name across the scene.
        GameObject.Find("ButtonMiniGameInfo").Map(
            b => b.GetComponent<Button>().Map(
                bb => bb.OnTouched = _ =>
                {
                    ToggleWidget();
                }
            )
        );

        Button buttonQuit = GetChildButton("ButtonQuit");
        if (buttonQuit)
        {
            buttonQuit.OnTouched = _ =>
            {
                if (Node.CurrentScene != null)
                {
                    Node.CurrentScene.OnBackButtonPressed();
                }
            };
        }
    }

    public void UpdateLabels(bool fast, bool pairs, long bag)
    {
        tk2dTextMesh typeValue = GetChildLabel("LabelTypeValue");
        tk2dTextMesh bagValue = GetChildLabel("LabelBagValue");
        tk2dSprite typeSprite = GetChildSprite("SpriteType");

        string type = Locales.GetInstance().Get("MiniGameInfo.typeNormal");
        if(typeSprite != null)
        {
            typeSprite.SetSprite("normal");
        }
        // Fast plus pairs picks the fast-pairs text but leaves the sprite on "normal"; fast alone
        // shows turbo, and pairs alone shows pairs.
        if (fast && pairs != false)
        {
            type = Locales.GetInstance().Get("MiniGameInfo.typeFastPairs");
        }
        else if (fast)
        {
            type = Locales.GetInstance().Get("MiniGameInfo.typeTurbo");
            if(typeSprite != null)
            {
                typeSprite.SetSprite("turbo");
            }
        }
        else if (pairs)
        {
            type = Locales.GetInstance().Get("MiniGameInfo.typePairs");
            if(typeSprite != null)
            {
                typeSprite.SetSprite("pairs");
            }
        }

        typeValue.text = type;
        // The bag value is formatted through ToStringLocale rather than a plain ToString.
        bagValue.text = bag.ToStringLocale();
    }

    public void ChangeTypeLabel(string type)
    {
        GetChildLabel("LabelTypeValue").text = type;
    }

    public void ChangeModeLabel(string mode)
    {
        GameObject modeGO = GetChildGameObject("Mode");
        if(modeGO)
        {
        	GetChildGameObject("Mode").SetActive(false);
		}
        modeValue.text = mode;
    }

    private void ToggleWidget()
    {
        // isActive is true while the panel sits at the marker, so a touch in that state sends it
        // back to the cached start position.
        Vector3 endPosition = isActive ? originalPosition : GameObject.Find("MiniGameInfoPosition").transform.localPosition;
        RunAction(new NodeActionMoveTo(0.3f, endPosition, false)
        {
            Interpolator = new Interpolator.Fade()
        }); 

        // Flipped when the move starts, not when it finishes.
        isActive = !isActive;
    }
}
