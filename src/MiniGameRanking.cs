/*
 * Shows a ranking panel of mini-game players, either one band per player or two bands for
 * two-player pairs, and slides it on and off screen when its button is touched. Init builds the
 * player list from the player box widgets and creates the bands. UpdateData then writes incoming
 * points into the shared PlayerPoints objects and stores each player's rank in Position.
 * UpdatePlayerBoxesData refreshes one player and adds bands as more players become valid. The
 * players list and the playerBoxes list are parallel: index i of one matches index i of the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using UnityEngine;

public class MiniGameRanking : Node
{
    /// <summary>
    /// One ranked entry; Position starts as the player's box index and is overwritten with the rank
    /// index by the update methods.
    /// </summary>
    public class RankingPlayer
    {
        public UserVariables UserVars;

        /// <summary>
        /// Copies of a RankingPlayer share this same PlayerPoints object, so points set through a
        /// copy are seen by the original.
        /// </summary>
        public PlayerPoints Points;

        public int Position;

        public RankingPlayer(UserVariables vars, PlayerPoints pps, int pos)
        {
            UserVars = vars;
            Points = pps;
            Position = pos;
        }
    }

    public GameObject RankingBandWidget;

    public GameObject RankingPairBandWidget;

    private GameObject versusIcon;

    private List<RankingPlayer> players;

    private List<GameObject> playerBoxes;

    private List<MiniGameRankingBand> rankingBands;

    private List<MiniGameRankingPairBand> rankingPairBands;

    private bool visible;

    private bool descendent;

    private bool pairsGame;

    private bool communityBoard;

    /// <summary>
    /// Local position recorded in OnStart; ToggleWidget slides back here when hiding the panel.
    /// </summary>
    private Vector3 originalPosition;

    protected override void OnAwake()
    {
        // The lists are created before base.OnAwake so they exist before any later call into Init
        // or Clear.
        versusIcon = GetChildSprite("VersusSprite").gameObject;
        players = new List<RankingPlayer>();
        playerBoxes = new List<GameObject>();
        rankingBands = new List<MiniGameRankingBand>();
        rankingPairBands = new List<MiniGameRankingPairBand>();
        base.OnAwake();
    }

    protected override void OnStart()
    {
        // Taken in OnStart, before any toggle has moved the node, so it holds the resting
        // position.
        originalPosition = base.transform.localPosition;
        GetButton("ButtonMiniGameRanking").OnTouched = delegate
        {
            ToggleWidget();
        };
    }

    public void Init(List<GameObject> boxes, bool descendentSort, bool isCommunityBoard, bool isPairsGame)
    {
        // Clear destroys bands from any earlier Init, so calling Init again does not stack
        // duplicate bands.
        Clear();
        playerBoxes = boxes;
        descendent = descendentSort;
        communityBoard = isCommunityBoard;
        pairsGame = isPairsGame;
        versusIcon.SetActive(pairsGame);
        if (pairsGame)
        {
            // Pairs mode reads exactly the first four boxes, so it needs at least four; box
            // indices 0 and 2 form one pair and 1 and 3 the other.
            for (int j = 0; j < 4; j++)
            {
                UserVariables userVars = playerBoxes[j].GetComponent<WidgetSmallPlayerBox>().UserVars;
                RankingPlayer item = CreatePlayerFromUserVars(userVars, j);
                players.Add(item);
            }
            Pair<RankingPlayer, RankingPlayer> firstPair = new Pair<RankingPlayer, RankingPlayer>(players[0], players[2]);
            Pair<RankingPlayer, RankingPlayer> secondPair = new Pair<RankingPlayer, RankingPlayer>(players[1], players[3]);
            AddPairBand(firstPair);
            AddPairBand(secondPair);
            return;
        }
        for (int i = 0; i < playerBoxes.Count; i++)
        {
            UserVariables userVars2 = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().UserVars;
            RankingPlayer rankingPlayer = CreatePlayerFromUserVars(userVars2, i);
            players.Add(rankingPlayer);
            // A TalsavikId of 0 is treated as no player: the entry is still kept in players to
            // stay aligned with its box, but it gets no band.
            if (userVars2.TalsavikId != 0)
            {
                AddBand(rankingPlayer);
            }
        }
    }

    /// <summary>
    /// Returns only the players with a nonzero TalsavikId, in players order; for ids [5, 0, 7] it
    /// yields [5, 7].
    /// </summary>
    private List<RankingPlayer> CollapsePlayers()
    {
        List<RankingPlayer> list = new List<RankingPlayer>();
        for (int i = 0; i < players.Count; i++)
        {
            RankingPlayer rankingPlayer = players[i];
            if (rankingPlayer.UserVars.TalsavikId != 0)
            {
                list.Add(rankingPlayer);
            }
        }
        return list;
    }

    private static RankingPlayer CreatePlayerFromUserVars(UserVariables userVars, int i)
    {
        PlayerPoints pps = new PlayerPoints(userVars.TalsavikId, PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().Client.GetNickname(userVars.PlayerId), new int[0], 0);
        return new RankingPlayer(userVars, pps, i);
    }

    private void AddBand(RankingPlayer player)
    {
        // Each band goes under the next numbered anchor, so the third band looks for
        // "RVirtualBand2"; if that anchor is missing, no band is added.
        Transform childTransform = GetChildTransform("RVirtualBand" + rankingBands.Count);
        if (childTransform == null)
        {
            return;
        }
        GameObject gameObject = UnityEngine.Object.Instantiate(RankingBandWidget);
        gameObject.transform.parent = childTransform;
        UpdateSortingOrder();
        gameObject.transform.localPosition = Vector2.zero;
        gameObject.transform.localScale = childTransform.localScale;
        MiniGameRankingBand component = gameObject.GetComponent<MiniGameRankingBand>();
        rankingBands.Add(component);
    }

    private void AddPairBand(Pair<RankingPlayer, RankingPlayer> bandPlayers)
    {
        // Unlike AddBand, this does not check for a missing anchor, so "RVirtualBandPair0" and
        // "RVirtualBandPair1" must exist for the two pairs.
        Transform childTransform = GetChildTransform("RVirtualBandPair" + rankingPairBands.Count);
        GameObject gameObject = UnityEngine.Object.Instantiate(RankingPairBandWidget);
        gameObject.transform.parent = childTransform;
        UpdateSortingOrder();
        gameObject.transform.localPosition = Vector2.zero;
        gameObject.transform.localScale = childTransform.localScale;
        MiniGameRankingPairBand component = gameObject.GetComponent<MiniGameRankingPairBand>();
        rankingPairBands.Add(component);
    }

    public void UpdateData(int[] playerPoints)
    {
        if (pairsGame)
        {
            UpdatePairsGameData(playerPoints);
            return;
        }
        List<RankingPlayer> collapsedPlayers = CollapsePlayers();
        // Points are indexed by valid player, not by box: with ids [5, 0, 7] and points [10, 20],
        // player 5 gets 10 and player 7 gets 20.
        for (int i = 0; i < collapsedPlayers.Count; i++)
        {
            if (i < players.Count && i < playerPoints.Count())
            {
                collapsedPlayers[i].Points.FinalPoints = playerPoints[i];
            }
        }
        List<RankingPlayer> ordered = new List<RankingPlayer>();
        for (int j = 0; j < collapsedPlayers.Count; j++)
        {
            RankingPlayer rankingPlayer = collapsedPlayers[j];
            if (rankingPlayer == null)
            {
                Debug.LogError("UpdateData MiniGameRanking, null player!");
                break;
            }
            // The sort works on new wrapper objects, so the players list keeps its box order while
            // the shared Points are compared.
            ordered.Add(new RankingPlayer(rankingPlayer.UserVars, rankingPlayer.Points, rankingPlayer.Position));
        }
        if (descendent)
        {
            ordered.Sort((RankingPlayer x, RankingPlayer y) => x.Points.CompareTo(y.Points));
        }
        else
        {
            ordered.Sort((RankingPlayer x, RankingPlayer y) => x.Points.ReverseCompareTo(y.Points));
        }
        for (int position = 0; position < ordered.Count; position++)
        {
            // Writes each player's rank back into the matching players entry, looked up by
            // TalsavikId; the rank is 0 for the first entry after sorting.
            players.Find((RankingPlayer player) => player.UserVars.TalsavikId == ordered[position].UserVars.TalsavikId).Position = position;
        }
    }

    private void UpdatePairsGameData(int[] playerPoints)
    {
        // Pairs are built from table positions 0 with 2 and 1 with 3, which can differ from the
        // box-index pairing used for the bands in Init.
        List<Pair<RankingPlayer, RankingPlayer>> orderedPairs = new List<Pair<RankingPlayer, RankingPlayer>>(2)
        {
            new Pair<RankingPlayer, RankingPlayer>(GetPlayerAtTablePosition(0), GetPlayerAtTablePosition(2)),
            new Pair<RankingPlayer, RankingPlayer>(GetPlayerAtTablePosition(1), GetPlayerAtTablePosition(3))
        };
        // playerPoints[0] and [1] go to the first member of each pair, and [2] and [3] to the
        // second members; on a community board only the first two are used.
        orderedPairs[0].First.Points.FinalPoints = playerPoints[0];
        orderedPairs[1].First.Points.FinalPoints = playerPoints[1];
        if (!communityBoard)
        {
            orderedPairs[0].Second.Points.FinalPoints = playerPoints[2];
            orderedPairs[1].Second.Points.FinalPoints = playerPoints[3];
        }
        List<Pair<RankingPlayer, RankingPlayer>> collapsedPairs = (from pair in orderedPairs
            select new Pair<RankingPlayer, RankingPlayer>(new RankingPlayer(pair.First.UserVars, pair.First.Points, pair.First.Position), new RankingPlayer(pair.Second.UserVars, pair.Second.Points, pair.Second.Position))).ToList();
        // A normal board ranks pairs using all four members' points; a community board compares
        // only the first members.
        if (!communityBoard)
        {
            if (descendent)
            {
                collapsedPairs.Sort((Pair<RankingPlayer, RankingPlayer> x, Pair<RankingPlayer, RankingPlayer> y) => x.First.Points.CompareTo(x.Second.Points, y.First.Points, y.Second.Points));
            }
            else
            {
                collapsedPairs.Sort((Pair<RankingPlayer, RankingPlayer> x, Pair<RankingPlayer, RankingPlayer> y) => x.First.Points.ReverseCompareTo(x.Second.Points, y.First.Points, y.Second.Points));
            }
        }
        else if (descendent)
        {
            collapsedPairs.Sort((Pair<RankingPlayer, RankingPlayer> x, Pair<RankingPlayer, RankingPlayer> y) => x.First.Points.CompareTo(y.First.Points));
        }
        else
        {
            collapsedPairs.Sort((Pair<RankingPlayer, RankingPlayer> x, Pair<RankingPlayer, RankingPlayer> y) => x.First.Points.ReverseCompareTo(y.First.Points));
        }
        for (int position = 0; position < collapsedPairs.Count; position++)
        {
            // A pair is matched back by its first member's TalsavikId, and both members receive
            // the same rank.
            Pair<RankingPlayer, RankingPlayer> rankedPair = orderedPairs.Find((Pair<RankingPlayer, RankingPlayer> p) => p.First.UserVars.TalsavikId == collapsedPairs[position].First.UserVars.TalsavikId);
            rankedPair.First.Position = position;
            rankedPair.Second.Position = position;
        }
    }

    /// <summary>
    /// Finds the box whose TablePosition equals index and returns the player at that box's list
    /// index; if no box matches, it falls back to players[index].
    /// </summary>
    private RankingPlayer GetPlayerAtTablePosition(int index)
    {
        int i = 0;
        foreach (GameObject playerBox in playerBoxes)
        {
            if (playerBox.GetComponent<WidgetSmallPlayerBox>().TablePosition == index)
            {
                return players[i];
            }
            i++;
        }
        return players[index];
    }

    private void ToggleWidget()
    {
        // When hidden, the panel moves to the local position of the scene object
        // "MiniGameRankingPosition"; otherwise it moves back to originalPosition.
        Vector3 vector = ((!visible) ? GameObject.Find("MiniGameRankingPosition").transform.localPosition : originalPosition);
        RunAction(new NodeActionMoveTo(0.3f, vector, false, null)
        {
            Interpolator = new Interpolator.Fade()
        });
        // The flag flips as soon as the move starts, so a second touch during the 0.3 second move
        // reverses direction from the panel's current place.
        visible = !visible;
    }

    /// <summary>
    /// Counts boxes with a nonzero TalsavikId; both band-adding paths compare against this count.
    /// </summary>
    private int NumValidPlayers()
    {
        int res = 0;
        for (int i = 0; i < playerBoxes.Count; i++)
        {
            UserVariables userVars = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().UserVars;
            if (userVars.TalsavikId != 0)
            {
                res++;
            }
        }
        return res;
    }

    public void UpdatePlayerBoxesData(WidgetSmallPlayerBox playerBox, int pos)
    {
        // Positions beyond the list and boxes with no player are ignored, so the players list
        // never grows here.
        if (pos >= players.Count || playerBox.UserVars.TalsavikId == 0)
        {
            return;
        }
        // The entry is replaced with a new PlayerPoints object, so any points set earlier for this
        // position are not carried over.
        players[pos] = CreatePlayerFromUserVars(playerBox.UserVars, pos);
        if (!pairsGame)
        {
            // Adds at most one band per call, and only while there are fewer bands than valid
            // players.
            if (rankingBands.Count < NumValidPlayers())
            {
                AddBand(players[pos]);
            }
            return;
        }
        // Pair bands are rebuilt only once all four boxes hold a player, and the old pair bands
        // are destroyed first so only two remain.
        if (NumValidPlayers() == 4)
        {
            ClearPairRankings();
            Pair<RankingPlayer, RankingPlayer> firstPair = new Pair<RankingPlayer, RankingPlayer>(players[0], players[2]);
            Pair<RankingPlayer, RankingPlayer> secondPair = new Pair<RankingPlayer, RankingPlayer>(players[1], players[3]);
            AddPairBand(firstPair);
            AddPairBand(secondPair);
        }
    }

    public void ClearGameState()
    {
        Clear();
    }

    private void ClearPairRankings()
    {
        if (rankingPairBands != null && rankingPairBands.Count > 0)
        {
            // Destroys each band's GameObject from last to first, then empties the list so later
            // bands are numbered from anchor 0 again.
            for (int i = rankingPairBands.Count - 1; i >= 0; i--)
            {
                Utils.Destroy(rankingPairBands[i].gameObject, 0f);
            }
            rankingPairBands.Clear();
        }
    }

    private void Clear()
    {
        if (rankingBands != null && rankingBands.Count > 0)
        {
            for (int i = rankingBands.Count - 1; i >= 0; i--)
            {
                Utils.Destroy(rankingBands[i].gameObject, 0f);
            }
            rankingBands.Clear();
        }
        ClearPairRankings();
        // New lists are assigned rather than cleared in place, so a boxes list passed to an
        // earlier Init is not emptied.
        players = new List<RankingPlayer>();
        playerBoxes = new List<GameObject>();
    }
}
