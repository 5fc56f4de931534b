/*
 * Lays out the in-game top bar: four player boxes and up to three versus icons, placed on anchor
 * transforms under a "Settings" child. OnStart gathers the boxes and icons, hides the turn arrows
 * and team score labels, and records the off-screen spot. Init stores the room flags and then runs
 * the layout. ShowTurnFeedback, UpdatePoints, UpdatePlayerBoxes and UpdatePotPlayer refresh the
 * bar during play. ClearGameState parks everything off screen again. Every method here indexes
 * lists that OnStart fills, so OnStart must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class TopMenu : Node {
    public bool PlayerBoxesInited;

    /// <summary>
    /// Room flags copied by Init. pairs switches to the fixed 4PPair layout and to team score
    /// labels. inverse swaps which team each pair label shows.
    /// </summary>
    private bool pairs;
    private bool desdentOrder;
    private bool communityBoard;
    private bool inverse;

    private List<GameObject> playerBoxes;
    private List<tk2dSprite> duelIcons;

    /// <summary>
    /// Box 0's scene position, read in OnStart before any layout moves it. ResetPositions parks
    /// every box and VS icon here.
    /// </summary>
    private Vector3 originalOffScreenPosition;

    protected override void OnAwake() {
        playerBoxes = new List<GameObject>();
        duelIcons = new List<tk2dSprite>();
    }

    protected override void OnStart() {
        base.OnStart();
        // Box stuff
        for (var i = 0; i < 4; i++) {
            // The children must be named PlayerBox0 to PlayerBox3. List index i is the box index
            // that ShowTurnFeedback, UpdatePlayerBoxes and UpdatePotPlayer take. The GameScene
            // cast below throws if the current scene is another type.
            playerBoxes.Add(GetChildGameObject("PlayerBox" + i));
            playerBoxes[i].GetComponent<WidgetSmallPlayerBox>().Init(
                (GameScene) PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene);
        }

        originalOffScreenPosition = playerBoxes[0].transform.localPosition;

        // Feedback Arrows stuff
        foreach (var box in playerBoxes) {
            var boxScript = box.GetComponent<WidgetSmallPlayerBox>();
            boxScript.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(false);
        }

        for (var i = 0; i < 2; i++) {
            GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(false);
        }

        // Versus stuff
        for (var i = 0; i < 3; i++) {
            duelIcons.Add(GetSprite("VS" + i));
        }

        gameObject.IncSortingOrderRecursively(CurrentScene.TopMenuBaseSortingLayer);
    }

    /// <summary>
    /// The fields must be set before the layout call, because InitTopMenuPlayerBoxesPositions reads
    /// the pairs field, not its roomPairs argument, to pick the pivot and the labels. roomFast and
    /// roomBagCoins are not stored.
    /// </summary>
    public void Init(int numPlayersGame, bool rankingDesdendentOrder,
        bool isCommunityBoard, bool roomFast, bool roomPairs, long roomBagCoins, bool roomInverse=false) {

        communityBoard = isCommunityBoard;
        desdentOrder = rankingDesdendentOrder;
        pairs = roomPairs;
        inverse = roomInverse;

        InitTopMenuPlayerBoxesPositions(numPlayersGame, roomPairs);
    }

    /// <summary>
    /// Team totals appear only in pair rooms. Example without a community board: {10,5,7,3} gives
    /// label0 = 10+7 = 17 and label1 = 5+3 = 8; with inverse the two labels swap. With a community
    /// board, only the first two entries are read.
    /// </summary>
    public void UpdatePoints(int[] finalPoints) {
        var pairsPoints0 = GetChildLabel("LabelNumPointsPair0");
        var pairsPoints1 = GetChildLabel("LabelNumPointsPair1");

        // Returns without change when either pair label is missing.
        if (pairsPoints0 == null || pairsPoints1 == null) return;

        if (pairs) {
            if (!communityBoard) {
                pairsPoints0.text = (!inverse ? finalPoints[0] + finalPoints[2] : finalPoints[1] + finalPoints[3]).ToString();
                pairsPoints1.text = (!inverse ? finalPoints[1] + finalPoints[3] : finalPoints[0] + finalPoints[2]).ToString();
            } else {
                pairsPoints0.text = (!inverse ? finalPoints[0] : finalPoints[1]).ToString();
                pairsPoints1.text = (!inverse ? finalPoints[1] : finalPoints[0]).ToString();
            }
        }

        var finalPointsCopy = new int[finalPoints.Length];
        Array.Copy(finalPoints, finalPointsCopy, finalPoints.Length);

        if (pairs && inverse) {
            Array.Reverse(finalPointsCopy);
        }
    }

    /// <summary>
    /// Only the box whose index equals boxTurn shows its arrow. A value outside 0 to 3, such as -1,
    /// hides every arrow.
    /// </summary>
    public void ShowTurnFeedback(int boxTurn) {
        for (var i = 0; i < playerBoxes.Count; i++) {
            var boxScript = playerBoxes[i].GetComponent<WidgetSmallPlayerBox>();
            boxScript.GetChildSprite("SpriteTurnFeedback").gameObject.SetActive(i == boxTurn);
        }
    }

    /// <summary>
    /// Sends every box and VS icon to the off-screen spot, so slots that the layout skips stay
    /// hidden.
    /// </summary>
    private void ResetPositions() {
        foreach (var box in playerBoxes) {
            box.transform.localPosition = originalOffScreenPosition;
        }

        for (int i = 0; i < duelIcons.Count(); i++) {
            duelIcons[i].transform.localPosition = originalOffScreenPosition;
        }
    }

    public void InitTopMenuPlayerBoxesPositions(int numPlayersGame, bool roomPairs) {
        ResetPositions();

        for (int i = 0; i < 2; i++) {
            GetChildLabel("LabelNumPointsPair" + i).gameObject.SetActive(pairs);
        }

        // select pivot
        var pivot = !pairs
            ? GetTransform("Settings").transform.Find(numPlayersGame + "P")
            : GetTransform("Settings").transform.Find("4PPair");

        // adjust player boxes positions
        var c = 0;
        // Without pairs, the active boxes fill PositionP0, P1 and so on in list order, using
        // counter c, so an inactive box leaves no gap. For example, 3 players use
        // Settings/3P/PositionP0..2. With pairs, each box uses its own TablePosition under 4PPair.
        // PlayerBoxesInited turns true once any active box is placed.
        foreach (var box in playerBoxes.Where(box => box.gameObject.activeSelf)) {
            PlayerBoxesInited = true;
            var boxScript = box.GetComponent<WidgetSmallPlayerBox>();

            var pos = !pairs ? c : boxScript.TablePosition;
            var positionPoint = pivot.transform.Find("PositionP" + pos);
            box.transform.localPosition = positionPoint.transform.localPosition;
            // In pair mode the per-box points are hidden, because the team labels show the totals.
            boxScript.GetChildLabel("LabelNumPoints").gameObject.SetActive(!pairs);
            c++;
        }

        // adjust VS positions
        for (var i=0; i < numPlayersGame-1; i++) {
            // Places one VS icon between neighbours, numPlayersGame-1 in all; for example, 4
            // players use PositionVS0..2. duelIcons holds three icons, which covers up to four
            // players. In pair rooms the loop stops after the first icon, leaving one VS between
            // the teams.
            duelIcons[i].transform.localPosition = pivot.transform.Find("PositionVS" + i).transform.localPosition;
            if(roomPairs) { break; }
        }
    }

    public void UpdatePlayerBoxes(UserVariables userVars, int pos) {
        // A pos outside the list is ignored.
        if (pos < 0 || pos >= playerBoxes.Count) return;

        var boxScript = playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>();
        // Treated as not pairs when there is no client. The sorting order sits one below the
        // menu's base layer, or is -1 when there is no scene.
        var bPairs = gameClient != null && gameClient.GetRoomPairs();
        var sortingOrder = CurrentScene == null ? -1 : CurrentScene.TopMenuBaseSortingLayer-1;
        boxScript.UpdateUserVariables(userVars, bPairs, sortingOrder);
    }

    public void UpdatePotPlayer(int pos, bool hasPot) {
        // pos indexes the list directly, so it must be 0 to 3.
        playerBoxes[pos].GetComponent<WidgetSmallPlayerBox>().UpdatePot(hasPot);
    }

    /// <summary>
    /// Clears each box, then parks all boxes and icons. A later Init call lays them out again.
    /// </summary>
    public void ClearGameState() {
        foreach (var box in playerBoxes) {
            box.GetComponent<WidgetSmallPlayerBox>().ClearGameState();
        }

        ResetPositions();
    }
}
