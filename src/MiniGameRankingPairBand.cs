/*
 * Draws one team's row in a pairs ranking: two avatars, names and levels, with a single points
 * label. Init looks up its children through the Node child getters, remembers whether the board is
 * a community board, then draws through UpdateWidget. Unlike the single-player band, it resets the
 * arrow and rank sprite on every update and never hides the rank sprite. On a community board only
 * the first member's points are shown; otherwise the two members' points are added.
 */
using TaldaRio;
using UnityEngine;

public class MiniGameRankingPairBand : Node
{
    public Pair<PopupGameRanking.RankingPlayer, PopupGameRanking.RankingPlayer> Players;

    private tk2dSprite spriteArrow;

    private tk2dSprite spriteRank;

    private WidgetUserCircleAvatar avatar0;

    private WidgetUserCircleAvatar avatar1;

    private tk2dTextMesh labelUserName0;

    private tk2dTextMesh labelUserName1;

    private tk2dTextMesh labelLevel0;

    private tk2dTextMesh labelLevel1;

    private tk2dTextMesh labelPoints;

    private bool communityBoard;

    public void Init(Pair<PopupGameRanking.RankingPlayer, PopupGameRanking.RankingPlayer> players, bool isCommunityBoard, int rank)
    {
        communityBoard = isCommunityBoard;
        spriteArrow = GetChildSprite("SpriteArrow");
        spriteRank = GetChildSprite("SpriteRank");
        avatar0 = GetChildWidget<WidgetUserCircleAvatar>("Avatar0");
        avatar1 = GetChildWidget<WidgetUserCircleAvatar>("Avatar1");
        labelUserName0 = GetChildLabel("LabelUserName0");
        labelUserName1 = GetChildLabel("LabelUserName1");
        labelLevel0 = GetChildLabel("LabelLevel0");
        labelLevel1 = GetChildLabel("LabelLevel1");
        labelPoints = GetChildLabel("LabelPoints");
        // Rank 0 starts with the up arrow; any other rank starts with the down arrow.
        UpdateWidget(players, rank, rank == 0);
    }

    public void UpdateWidget(Pair<PopupGameRanking.RankingPlayer, PopupGameRanking.RankingPlayer> players, int rank, bool rankingUp)
    {
        Players = players;
        SetInfo(rank, rankingUp);
    }

    private void SetInfo(int rank, bool rankingUp)
    {
        spriteArrow.SetSprite((!rankingUp) ? "downArrow" : "upArrow");
        // Rank 0 becomes "rank01" and rank 1 becomes "rank02".
        spriteRank.SetSprite("rank" + (rank + 1).ToString("00"));
        UpdateLabelsAndAvatar();
    }

    public void UpdateLabelsAndAvatar()
    {
        labelUserName0.text = Players.First.Points.Nickname;
        labelUserName1.text = Players.Second.Points.Nickname;
        labelLevel0.text = Players.First.UserVars.Level + string.Empty;
        labelLevel1.text = Players.Second.UserVars.Level + string.Empty;
        int points = Players.First.Points.FinalPoints;
        // For example, members with 40 and 25 points show "65" followed by the localized points
        // word; on a community board the row shows only 40.
        if (!communityBoard)
        {
            points += Players.Second.Points.FinalPoints;
        }
        labelPoints.text = points + " " + Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupEndGameRound.Points");
        avatar0.Init(Players.First.UserVars.TalsavikId);
        avatar1.Init(Players.Second.UserVars.TalsavikId);
    }
}
