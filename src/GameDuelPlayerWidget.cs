/*
 * Fills a duel player panel with the nickname and level text, then places an avatar image over
 * this object's own sprite using offsets taken from that sprite's unscaled size.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class GameDuelPlayerWidget : Node
{

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    public void Init(long talsavikId, string nickName, long level)
    {
        GetChildLabel("LabelNickname").text = nickName;

        GetChildLabel("LabelLevel").text = level.ToString();

        SetAvatar(talsavikId);

    }
    public void SetAvatar(long talsavikId)
    {
        tk2dSprite sprite = GetComponent<tk2dSprite>();
        // Renderer bounds include the local scale, so dividing by localScale gives the unscaled
        // size; bounds of 3.4 at scale 2 give 1.7.
        float widh = sprite.GetComponent<Renderer>().bounds.size.x * (1 / sprite.gameObject.transform.localScale.x);
        float height = sprite.GetComponent<Renderer>().bounds.size.y * (1 / sprite.gameObject.transform.localScale.y);

        float size = 1.7f;
        Vector2 offset = new Vector2(widh * 0.01f, height * 0.092f);

        // The avatar receives this sprite's sorting order minus one.
        sprite.GetComponent<Avatar>().InitImage(talsavikId, size, size, 0, offset, "Game popups", sprite.SortingOrder -1 );

    }
}
