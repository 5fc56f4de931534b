/*
 * Lays out a game's top bar: up to four player boxes, duel badges and pair point labels, placed at
 * marker transforms chosen by player count and pairs mode. OnAwake caches the children and records
 * box 0's starting spot as the parking position. Init stores the room mode and calls
 * ShowPlayerBoxes, which parks everything and then moves each active box and badge to its marker.
 * UpdatePlayerBoxes and ClearGameState route through the same layout. Points go to the ranking
 * and, in pairs rooms, to the two pair labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

using Object = UnityEngine.Object;
using Rnd = UnityEngine.Random;

public class NewTopMenu : Node
{
    /// <summary>
    /// Box 0's position as placed in the scene, read before any layout; ResetPositions parks every
    /// box and duel icon here.
    /// </summary>
    private Vector3 avatarOffScreenPosition;

    private int numPlayersGame;
    private bool roomPairs;
    private bool communityBoard;

    private MiniGameRanking ranking;
    private MiniGameInfo info;

    private readonly WidgetSmallPlayerBox[] playerBoxes = new WidgetSmallPlayerBox[4];
    private readonly tk2dSprite[]           duelIcons   = new tk2dSprite[3];

    protected override void OnAwake()
    {
        base.OnAwake();

        ranking = GetChildTransform("MiniGameRanking").GetComponent<MiniGameRanking>();
        info = GetChildTransform("MiniGameInfo").GetComponent<MiniGameInfo>();

        // Init player boxes
        for (int i = 0; i < Enumerable.Count(playerBoxes); i++)
        {
            WidgetSmallPlayerBox aBox = GetChildTransform("PlayerBox" + i).GetComponent<WidgetSmallPlayerBox>();
            // Each box is given the current scene cast to GameScene; the cast yields null if the
            // scene is of another type.
            aBox.Init(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as GameScene);

            // Turn markers start hidden; ShowTurnFeedback turns one on.
            aBox.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);

            playerBoxes[i] = aBox;
        }
        
        avatarOffScreenPosition = playerBoxes[0].transform.localPosition;

        // hide points pairs
        for (int n = 0; n < 2; n++)
        {
            GetChildLabel("LabelNumPointsPair" + n).gameObject.SetActive(false);
        }

        //  init duels
        for (int i = 0; i < duelIcons.Length; i++)
        {
            duelIcons[i] = GetSprite("VS" + i);
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Raises the sorting order of this object and its children by the scene's
        // TopMenuBaseSortingLayer.
        this.gameObject.IncSortingOrderRecursively(CurrentScene.TopMenuBaseSortingLayer);
    }

    public void Init(int numPlayersGame, bool rankingDescendantOrder, bool communityBoard, bool roomFast, bool roomPairs, long roomBagCoins)
    {        
        this.numPlayersGame = numPlayersGame;
        this.communityBoard = communityBoard;
        this.roomPairs = roomPairs;
        InitRanking(rankingDescendantOrder);
        // InitInfo reads the roomPairs field, so that field must be set before this call, as it is
        // here.
        InitInfo(roomFast, roomBagCoins);

        ShowPlayerBoxes();
    }

    /// <summary>
    /// Empty: the order flag is accepted but not applied.
    /// </summary>
    public void InitRanking(bool descendantOrder)
    {
    }

    public void InitInfo(bool roomFast, long roomBagCoins)
    {
        info.GetComponent<MiniGameInfo>().Map(i => i.UpdateLabels(roomFast, roomPairs, roomBagCoins));
    }

    public void UpdatePoints(int[] finalPoints)
    {
        ranking.Map(r => r.UpdateData(finalPoints));

        // Outside pairs rooms only the ranking receives the points.
        if (!roomPairs)
        {
            return;
        }

        if (!communityBoard)
        {
            // Teams are seats 0+2 and 1+3, so points [10, 5, 7, 3] show 17 and 8; this needs at
            // least four entries.
            GetChildLabel("LabelNumPointsPair0").text = (finalPoints[0] + finalPoints[2]) + string.Empty;
            GetChildLabel("LabelNumPointsPair1").text = (finalPoints[1] + finalPoints[3]) + string.Empty;
        }
        else
        {
            // With a community board each entry goes to the pair label of the same index.
            for (int i = 0; i < finalPoints.Length; i++)
            {
                GetChildLabel("LabelNumPointsPair" + i).Map(l => l.text = finalPoints[i] + string.Empty);
            }
        }
    }

    public void ShowPlayerBoxes()
    {
        // Parking first keeps inactive boxes and unused VS icons off the markers.
        ResetPositions();
        for (int i = 0; i < 2; i++)
        {
            GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(roomPairs);
        }

        // The layout root is named by player count, such as "3P", or is "4PPair" in pairs rooms.
        Transform target = !roomPairs ? GetChildTransform(numPlayersGame + "P") : GetChildTransform("4PPair");

        WidgetSmallPlayerBox[] activeBoxes = GetActiveBoxes();
        for (int i = 0; i < activeBoxes.Length; i++)
        {
            WidgetSmallPlayerBox   box      = activeBoxes[i];
            // Without pairs, boxes fill markers in list order, so active boxes 0 and 2 take
            // PositionP0 and PositionP1; in pairs rooms each box goes to the marker of its
            // TablePosition.
            int       index    = !roomPairs ? i : box.TablePosition;
            Transform position = target.transform.Find("PositionP" + index);
            position.Map(vp =>
            {
                Vector3 localPosition = vp.localPosition;
                box.transform.localPosition = localPosition;
                return localPosition;
            });

            // Per-box points are hidden in pairs rooms, where the pair labels show totals.
            box.GetChildLabel("LabelNumPoints").SetActive(!roomPairs);
        }
                
        ShowVSBadges();
    }

    /// <summary>
    /// Keeps boxes whose own active flag is set, in array order; the activity of parent objects is
    /// ignored.
    /// </summary>
    private WidgetSmallPlayerBox[] GetActiveBoxes()
    {
        List<WidgetSmallPlayerBox> boxes = new List<WidgetSmallPlayerBox>();
        for (int i = 0; i < playerBoxes.Length; i++)
        {
            WidgetSmallPlayerBox box = playerBoxes[i];

            if (!box.gameObject.activeSelf)
            {
                continue;
            }

            boxes.Add(box);
        }

        return boxes.ToArray();
    }

    private void ShowVSBadges()
    {
        Transform target = !roomPairs ? GetChildTransform(numPlayersGame + "P") : GetChildTransform("4PPair");
        // Places one badge fewer than there are players, so 3 players place VS0 and VS1, and pairs
        // rooms place only VS0; numPlayersGame above 4 would run past the three icons.
        for (int i = 0; i < numPlayersGame - 1; i++)
        {
            duelIcons[i].transform.localPosition = target.transform.Find("PositionVS" + i).localPosition;

            if (roomPairs)
            {
                break;
            }
        }
    }

    private void ResetPositions()
    {
        for (int i = 0; i < playerBoxes.Length; i++)
        {
            playerBoxes[i].transform.localPosition = avatarOffScreenPosition;
        }
        
        for (int j = 0; j < duelIcons.Length; j++)
        {
            duelIcons[j].transform.localPosition = avatarOffScreenPosition;
        }
    }

    public void ShowTurnFeedback(int boxTurn)
    {
        for (int i = 0; i < playerBoxes.Length; i++)
        {
            // A boxTurn outside 0..3 hides every marker.
            playerBoxes[i].GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);
        }
    }

    public void UpdatePlayerBoxes(UserVariables userVars, int pos)
    {
        // Out-of-range positions are ignored.
        if (pos < 0 || pos >= playerBoxes.Length)
        {
            return;
        }

        WidgetSmallPlayerBox playerBox = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
        
        // This local roomPairs, read from the client, shadows the field and is false when there is
        // no client.
        var roomPairs = gameClient != null && gameClient.GetRoomPairs();
        // The order is one below the top menu's base order, or -1 without a scene.
        int newOrder = CurrentScene == null ? -1 : CurrentScene.TopMenuBaseSortingLayer - 1;
        playerBox.UpdateUserVariables(userVars, roomPairs, newOrder);

        OnPlayerBoxesUpdated(pos);
    }

    private void OnPlayerBoxesUpdated(int pos)
    {
        // Re-runs the full layout for every box, then passes only the updated box to the ranking.
        ShowPlayerBoxes();
        ranking.Map(r => r.UpdatePlayerBoxesData(playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>(), pos));
    }

    public void ClearGameState()
    {
        ranking.ClearGameState();

        for (int i = 0; i < playerBoxes.Length; i++)
        {
            playerBoxes[i].ClearGameState();
        }

        // Parks boxes and icons after their state is cleared.
        ResetPositions();
    }
}
