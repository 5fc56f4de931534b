/*
 * Builds and refreshes a ranking popup for the players at the current table, shown either as one
 * band per seated player or, in a pairs game, as two bands of two partners each. Init must run
 * first: it clears earlier bands, stores the player boxes and sort flags, makes a RankingPlayer
 * per box, spawns bands under named anchor children, then feeds the scene's FinalPoints to
 * UpdateData. UpdateData writes each score into the players' PlayerPoints objects, sorts copies
 * and pushes the order into the bands. UpdatePlayerBoxesData adds or rebuilds bands as seats fill
 * in later, and Clear resets the shared lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PopupGameRanking : TaldaRio.Popup
{
    /// <summary>
    /// Position starts as the player's box index and, outside pairs games, is overwritten by
    /// UpdateData with the player's last ranked place.
    /// </summary>
    public class RankingPlayer
    {
        public UserVariables UserVars;
        public PlayerPoints Points;
        public int Position;

        public RankingPlayer(UserVariables vars, PlayerPoints pps, int pos)
        {
            this.UserVars = vars;
            this.Points = pps;
            this.Position = pos;
        }
    }

    public GameObject RankingBandWidget;
    public GameObject RankingPairBandWidget;

    /// <summary>
    /// Only active in pairs games.
    /// </summary>
    private GameObject versusIcon;

    /// <summary>
    /// In pairs games this holds exactly the first four boxes' players in box order. Otherwise
    /// empty seats are skipped, so list index and Position can differ.
    /// </summary>
    private List<RankingPlayer> players;
    private List<GameObject> playerBoxes;
    private List<MiniGameRankingBand> rankingBands;
    private List<MiniGameRankingPairBand> rankingPairBands;

    private bool visible;
    private bool descendent;
    private bool pairsGame;
    private bool communityBoard;

    protected override void OnAwake()
    {
        // The icon is looked up once here, so Init relies on OnAwake having run.
        this.versusIcon = this.GetChildSprite("VersusSprite").gameObject;
        this.players = new List<RankingPlayer>();
        this.playerBoxes = new List<GameObject>();
        this.rankingBands = new List<MiniGameRankingBand>();
        this.rankingPairBands = new List<MiniGameRankingPairBand>();

        base.OnAwake();
    }

    public void Init(List<GameObject> boxes, bool descendentSort, bool isCommunityBoard, bool isPairsGame)
    {
        // Clear runs first so reopening the popup does not stack new bands on old ones; it also
        // resets playerBoxes, which is then replaced by the given list.
        this.Clear();

        this.playerBoxes = boxes;
        this.descendent = descendentSort;
        this.communityBoard = isCommunityBoard;
        this.pairsGame = isPairsGame;

        TaldaRio.Button ButtonClose = this.GetChildButton("ButtonClose");

        if (ButtonClose)
        {
            ButtonClose.OnTouched = delegate (TaldaRio.Button obj)
            {
                this.Close();
            };
        }

        this.versusIcon.SetActive(isPairsGame);

        if (isPairsGame)
        {
            // Pairs mode reads the first four boxes whether or not the seats are filled, so the
            // list must hold at least four boxes.
            for (int i = 0; i < 4; ++i)
            {
                WidgetPlayerBox playerBox = this.playerBoxes[i].GetComponent(typeof(WidgetPlayerBox)) as WidgetPlayerBox;
                UserVariables userVars = playerBox.UserVars;

                RankingPlayer player = PopupGameRanking.CreatePlayerFromUserVars(userVars, i);
                this.players.Add(player);
            }

            // Players 0 and 2 make one pair and 1 and 3 the other.
            TaldaRio.Pair<RankingPlayer, RankingPlayer> firstPair = new TaldaRio.Pair<RankingPlayer, RankingPlayer>(this.players[0], this.players[2]);
            TaldaRio.Pair<RankingPlayer, RankingPlayer> secondPair = new TaldaRio.Pair<RankingPlayer, RankingPlayer>(this.players[1], this.players[3]);

            this.AddPairBand(firstPair);
            this.AddPairBand(secondPair);
        }
        else
        {
            for (int i = 0; i < this.playerBoxes.Count; ++i)
            {
                WidgetPlayerBox playerBox = this.playerBoxes[i].GetComponent(typeof(WidgetPlayerBox)) as WidgetPlayerBox;
                UserVariables userVars = playerBox.UserVars;

                // Empty seats (TalsavikId 0) get no player or band. With ids 5, 0, 7, players with
                // Position 0 and 2 fill bands 0 and 1.
                if (userVars.TalsavikId != 0)
                {
                    RankingPlayer player = PopupGameRanking.CreatePlayerFromUserVars(userVars, i);
                    this.players.Add(player);

                    this.AddBand(player);
                }
            }
        }

        // The current scene is cast to GameScene, so this expects Init to be called during a game
        // scene.
        TaldaRio.GameScene scene = (TaldaRio.GameController.Instance.CurrentScene as TaldaRio.GameScene);
        this.UpdateData(scene.FinalPoints);
    }

    private List<RankingPlayer> CollapsePlayers()
    {
        // Returns a new list that holds the same RankingPlayer objects, so point writes through it
        // reach the players list.
        List<RankingPlayer> collapsedPlayers = new List<RankingPlayer>();

        for (int i = 0; i < this.players.Count; ++i)
        {
            RankingPlayer player = this.players[i];
            if (player.UserVars.TalsavikId != 0)
            {
                collapsedPlayers.Add(player);
            }
        }

        return collapsedPlayers;
    }

    private static RankingPlayer CreatePlayerFromUserVars(UserVariables userVars, int i)
    {
        // Points start from the player's TalsavikId and the nickname looked up by PlayerId, with
        // an empty array and zero.
        PlayerPoints points = new PlayerPoints(
            userVars.TalsavikId, TaldaRio.GameController.GetInstance().Client.GetNickname(userVars.PlayerId), new int[] { }, 0);

        RankingPlayer player = new RankingPlayer(userVars, points, i);

        return player;
    }

    private void AddBand(RankingPlayer player)
    {
        // Anchors are named RVirtualBand0, RVirtualBand1 and so on. When the next one is missing
        // no band is made, so the anchors cap the band count.
        Transform bandTransform = this.GetChildTransform("RVirtualBand" + this.rankingBands.Count);

        if (bandTransform == null)
        {
            return;
        }

        GameObject rankingBand = GameObject.Instantiate(this.RankingBandWidget);
        rankingBand.transform.parent = bandTransform;
        // Called after reparenting, so it runs with the new band already under the popup.
        this.UpdateSortingOrder();
        rankingBand.transform.localPosition = Vector2.zero;
        // The band copies the anchor's local scale.
        rankingBand.transform.localScale = bandTransform.localScale;

        MiniGameRankingBand band = rankingBand.GetComponent<MiniGameRankingBand>();
        band.Init(player, this.rankingBands.Count);

        this.rankingBands.Add(band);
    }

    private void AddPairBand(TaldaRio.Pair<RankingPlayer, RankingPlayer> bandPlayers)
    {
        // Pair bands go under RVirtualBandPair0 and RVirtualBandPair1, indexed by how many pair
        // bands exist.
        Transform bandTransform = this.GetChildTransform("RVirtualBandPair" + this.rankingPairBands.Count);

        GameObject rankingBand = GameObject.Instantiate(this.RankingPairBandWidget);
        rankingBand.transform.parent = bandTransform;
        this.UpdateSortingOrder();
        rankingBand.transform.localPosition = Vector2.zero;
        rankingBand.transform.localScale = bandTransform.localScale;

        MiniGameRankingPairBand band = rankingBand.GetComponent<MiniGameRankingPairBand>();
        band.Init(bandPlayers, this.communityBoard, this.rankingPairBands.Count);

        this.rankingPairBands.Add(band);
    }

    public void UpdateData(int[] playerPoints)
    {
        if (this.pairsGame)
        {
            this.UpdatePairsGameData(playerPoints);
            return;
        }

        // playerPoints is read in collapsed order: entry i belongs to the i-th player with a
        // nonzero TalsavikId.
        List<RankingPlayer> collapsedPlayers = this.CollapsePlayers();

        // this updates the current players points so that the FinalPoints can be sorted against each other
        for (int i = 0; i < collapsedPlayers.Count; ++i)
        {
            // When playerPoints is shorter, the remaining players keep their earlier FinalPoints.
            if (i >= this.players.Count || i >= playerPoints.Count())
            {
                continue;
            }

            // The PlayerPoints object is shared with the players list, so this write is seen there
            // too.
            collapsedPlayers[i].Points.FinalPoints = playerPoints[i];
        }

        List<RankingPlayer> ordered = new List<RankingPlayer>();

        for (int i = 0; i < collapsedPlayers.Count; ++i)
        {
            RankingPlayer player = collapsedPlayers[i];
            if (player == null)
            {
                UnityEngine.Debug.LogError("UpdateData GameRanking, null player!");
                break;
            }

            // Copies the wrapper but keeps the same Points, so sorting ordered leaves the players
            // list unchanged.
            ordered.Add(new RankingPlayer(player.UserVars, player.Points, player.Position));
        }

        if (descendent)
        {
            // this sorts all the players, having the Winner Value be at the top of the sort
            ordered.Sort((x, y) =>
            {
                return x.Points.CompareTo(y.Points); // this uses the (Move Sort - Final Points) sort
            });
        }
        else
        {
            // this sorts all the players, having the Loser Value be at the top of the sort
            ordered.Sort((x, y) =>
            {
                return x.Points.ReverseCompareTo(y.Points);
            });
        }

        // this displays the top Placement first, down to the last placement
        for (int i = 0; i < this.rankingBands.Count; ++i)
        {
            // The third argument is true when the new place is above the stored Position. A player
            // stored at 2 who is now ranked 0 gets true. This indexes ordered by band, so there
            // must be at least as many ordered players as bands.
            this.rankingBands[i].UpdateWidget(ordered[i], i, (i < ordered[i].Position));

            // we update the Position attribute when we have detected all the sorting
            this.players.Find((RankingPlayer player) =>
            {
                return player.UserVars.TalsavikId == ordered[i].UserVars.TalsavikId;
            }).Position = i;
        }
    }

    private void UpdatePairsGameData(int[] playerPoints)
    {
        // Pairs are built by table position (0 with 2, 1 with 3), not by box order.
        List<TaldaRio.Pair<RankingPlayer, RankingPlayer>> orderedPairs = new List<TaldaRio.Pair<RankingPlayer, RankingPlayer>>(2);
        orderedPairs.Add(
            new TaldaRio.Pair<RankingPlayer, RankingPlayer>(this.GetPlayerAtTablePosition(0), this.GetPlayerAtTablePosition(2)));
        orderedPairs.Add(
            new TaldaRio.Pair<RankingPlayer, RankingPlayer>(this.GetPlayerAtTablePosition(1), this.GetPlayerAtTablePosition(3)));

        // The first two scores always go to the first member of each pair.
        orderedPairs[0].First.Points.FinalPoints = playerPoints[0];
        orderedPairs[1].First.Points.FinalPoints = playerPoints[1];

        // On a community board the partners get no score here and sorting below uses only the
        // first members.
        if (!this.communityBoard)
        {
            orderedPairs[0].Second.Points.FinalPoints = playerPoints[2];
            orderedPairs[1].Second.Points.FinalPoints = playerPoints[3];
        }

        // Wrapper copies share the same Points objects as the players.
        List<TaldaRio.Pair<RankingPlayer, RankingPlayer>> collapsedPairs =
            orderedPairs.Select(pair =>
            {
                return new TaldaRio.Pair<RankingPlayer, RankingPlayer>(
                    new RankingPlayer(pair.First.UserVars, pair.First.Points, pair.First.Position),
                    new RankingPlayer(pair.Second.UserVars, pair.Second.Points, pair.Second.Position));
            }).ToList();

        // sorting the two pairs of players stats
        if (!this.communityBoard)
        {
            if (this.descendent)
            {
                collapsedPairs.Sort((x, y) =>
                {
                    // This compare overload takes both partners' points of each pair.
                    return x.First.Points.CompareTo(x.Second.Points, y.First.Points, y.Second.Points);
                });
            }
            else
            {
                collapsedPairs.Sort((x, y) =>
                {
                    return x.First.Points.ReverseCompareTo(x.Second.Points, y.First.Points, y.Second.Points);
                });
            }
        }
        else
        {
            if (this.descendent)
            {
                collapsedPairs.Sort((x, y) =>
                {
                    return x.First.Points.CompareTo(y.First.Points);
                });
            }
            else
            {
                collapsedPairs.Sort((x, y) =>
                {
                    return x.First.Points.ReverseCompareTo(y.First.Points);
                });
            }
        }

        // updating the visual bands
        for (int i = 0; i < this.rankingPairBands.Count; ++i)
        {
            // Only the top band gets true as its third argument.
            this.rankingPairBands[i].UpdateWidget(collapsedPairs[i], i, i == 0);
        }
    }

    /// <summary>
    /// Scans the boxes for the given TablePosition and returns the player at the same index. This
    /// relies on players matching playerBoxes by index, as in pairs mode. With no match it falls
    /// back to players[index].
    /// </summary>
    private RankingPlayer GetPlayerAtTablePosition(int index)
    {
        int i = 0;
        foreach (GameObject obj in this.playerBoxes)
        {
            WidgetPlayerBox playerBox = this.playerBoxes[i].GetComponent(typeof(WidgetPlayerBox)) as WidgetPlayerBox;
            if (playerBox.TablePosition == index)
            {
                return this.players[i];
            }

            ++i;
        }

        return this.players[index];
    }

    /// <summary>
    /// returns the amount of valid players in the layout
    /// </summary>
    private int NumValidPlayers()
    {
        // Counts from the boxes themselves, not from the players list.
        int res = 0;
        for (int i = 0; i < this.playerBoxes.Count; ++i)
        {
            WidgetPlayerBox playerBox = this.playerBoxes[i].GetComponent(typeof(WidgetPlayerBox)) as WidgetPlayerBox;
            UserVariables userVars = playerBox.UserVars;

            if (userVars.TalsavikId != 0)
            {
                ++res;
            }
        }
        return res;
    }

    /// <summary>
    /// called when a PlayerBox updates, so this will add the PlayerBox's information to visuals.
    /// </summary>
    public void UpdatePlayerBoxesData(WidgetPlayerBox playerBox, int pos)
    {
        // Positions beyond the current players list and empty seats are ignored.
        if (pos >= this.players.Count || playerBox.UserVars.TalsavikId == 0)
        {
            return;
        }

        // A fresh PlayerPoints is made, so scores written earlier for this seat are dropped.
        this.players[pos] = CreatePlayerFromUserVars(playerBox.UserVars, pos);

        if (!this.pairsGame)
        {
            // A band is added only while there are fewer bands than players.
            if (this.rankingBands.Count < this.players.Count)
            {
                this.AddBand(this.players[pos]);
            }
        }
        else
        {
            // Pair bands are rebuilt only once all four seats are filled. Clearing first lets the
            // rebuilt bands reuse anchors 0 and 1.
            if (this.NumValidPlayers() == 4)
            {
                this.ClearPairRankings();

                TaldaRio.Pair<RankingPlayer, RankingPlayer> firstPair = new TaldaRio.Pair<RankingPlayer, RankingPlayer>(this.players[0], this.players[2]);
                TaldaRio.Pair<RankingPlayer, RankingPlayer> secondPair = new TaldaRio.Pair<RankingPlayer, RankingPlayer>(this.players[1], this.players[3]);

                this.AddPairBand(firstPair);
                this.AddPairBand(secondPair);
            }
        }
    }

    public void ClearGameState()
    {
        this.Clear();
    }

    private void ClearPairRankings()
    {
        // Bands are destroyed last to first with zero delay, then the list is emptied so new pair
        // bands start again at anchor 0.
        if (this.rankingPairBands != null)
        {
            if (this.rankingPairBands.Count > 0)
            {
                for (int i = this.rankingPairBands.Count - 1; i >= 0; --i)
                {
                    TaldaRio.Utils.Destroy(this.rankingPairBands[i].gameObject, 0f);
                }

                this.rankingPairBands.Clear();
            }
        }
    }

    private void Clear()
    {
        if (this.rankingBands != null)
        {
            if (this.rankingBands.Count > 0)
            {
                for (int i = this.rankingBands.Count - 1; i >= 0; --i)
                {
                    TaldaRio.Utils.Destroy(this.rankingBands[i].gameObject, 0f);
                }

                this.rankingBands.Clear();
            }
        }

        this.ClearPairRankings();

        // New lists replace the old ones, so outside holders of the previous lists keep their
        // contents.
        this.players = new List<RankingPlayer>();
        this.playerBoxes = new List<GameObject>();
    }
}
