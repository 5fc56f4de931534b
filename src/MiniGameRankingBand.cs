/*
 * Draws one player's row in the ranking: arrow, rank sprite, avatar, name, level and points. Init
 * finds the child objects by path and draws the first time; UpdateWidget stores a new player and
 * redraws. The arrow and rank sprite change only on the first draw or when the rank changes, while
 * the labels and avatar refresh on every call.
 */
using TaldaRio;
using UnityEngine;

public class MiniGameRankingBand : MonoBehaviour
{
    public PopupGameRanking.RankingPlayer Player;

    private tk2dSprite spriteArrow;

    private tk2dSprite spriteRank;

    private WidgetUserCircleAvatar avatar;

    private tk2dTextMesh labelUserName;

    private tk2dTextMesh labelLevel;

    private tk2dTextMesh labelPoints;

    private int rank;

    private bool init;

    public void Init(PopupGameRanking.RankingPlayer player, int r)
    {
        init = true;
        spriteArrow = base.transform.Find("SpriteArrow").GetComponent<tk2dSprite>();
        spriteRank = base.transform.Find("SpriteRank").GetComponent<tk2dSprite>();
        avatar = base.transform.Find("Avatar").GetComponent<WidgetUserCircleAvatar>();
        labelUserName = base.transform.Find("LabelUserName").GetComponent<tk2dTextMesh>();
        labelLevel = base.transform.Find("SpriteLevel/LabelLevel").GetComponent<tk2dTextMesh>();
        labelPoints = base.transform.Find("LabelPoints").GetComponent<tk2dTextMesh>();
        rank = r;
        // Only the first-placed row starts with the up arrow.
        UpdateWidget(player, rank, rank == 0);
    }

    public void UpdateWidget(PopupGameRanking.RankingPlayer player, int r, bool rankingUp)
    {
        Player = player;
        SetInfo(r, rankingUp);
    }

    private void SetInfo(int r, bool rankingUp)
    {
        // Init has already set rank to r, so the init flag is what forces the first draw.
        if (r != rank || init)
        {
            rank = r;
            spriteArrow.SetSprite((!rankingUp) ? "downArrow" : "upArrow");
            // Padding with "00" maps rank 0 to "rank01" and rank 2 to "rank03"; from fourth place
            // on, the sprite object is hidden instead.
            if (rank + 1 < 4)
            {
                spriteRank.SetSprite("rank" + (rank + 1).ToString("00"));
            }
            else
            {
                spriteRank.gameObject.SetActive(false);
            }
        }
        UpdateLabelsAndAvatar();
    }

    public void UpdateLabelsAndAvatar()
    {
        labelUserName.text = Player.Points.Nickname;
        labelLevel.text = Player.UserVars.Level + string.Empty;
        labelPoints.text = Player.Points.FinalPoints + " " + Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupEndGameRound.Points");
        avatar.Init(Player.UserVars.TalsavikId);
        // Cleared after the first draw, so later SetInfo calls update sprites only when the rank
        // changes.
        if (init)
        {
            init = false;
        }
    }
}
