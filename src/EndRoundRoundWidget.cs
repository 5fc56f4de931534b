using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// Widget representing a round (#round and next round option)
/// </summary>
public class EndRoundRoundWidget : Node
{
    //Child
    private tk2dTextMesh labelRoundTitle;
    private static readonly Color COLOR_PLAYED = new Color32(217, 211, 218, 255);
    private static readonly Color COLOR_NOT_PLAYED = new Color32(217, 211, 218, 178);

    protected override void OnAwake()
    {
        base.OnAwake();
        labelRoundTitle = GetChildLabel("LabelRoundTitle");
    }

    /// <summary>
    /// Inits the widget
    /// </summary>
    /// <param name="pos">number round</param>
    public void Init(int numRound, int pos)
    {
        labelRoundTitle.text = Locales.Instance.Get("PopupEndRound.NumRound", pos);

        GetComponent<tk2dBaseSprite>().color = pos > numRound ? COLOR_NOT_PLAYED : COLOR_PLAYED;
        GetChildSprite("SpriteCheck").SetActive(pos <= numRound);
        GetChildSprite("SpriteClock").SetActive(pos > numRound);
    }
}
