/*
 * Draws the called balls along a spline, updates the ranking and winners on each new ball, and
 * reports which prizes are already won. Each NewBall moves every live ball one step and spawns a
 * new ball at the start of the path, using its index in the list. It also refreshes the ranking
 * and the ball count, and passes any winners to the win manager after one animation time. Finished
 * balls fade out and destroy themselves, and their dead entries are dropped on the next ball.
 * Disabling the widget destroys all balls and resets the win manager.
 */
using TaldaRio.Extensions;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using TaldaRio;
using Assets.Scripts.Bingo.Widgets;

public class BingoPlayWidget : Node {

	private BingoGameClient bingoGameClient;

	private BingoBuyWidget buyWidget;

	private BSpline spline;

    public GameObject BallPrefab;

    tk2dTextMesh labelNumBalls;

    List<BingoBallWidget> activeBalls = new List<BingoBallWidget>();

	BingoWinManager bingoWinManager;

	public float AnimationTime = 0.4f;

	private GameObject ballsMask;

	const string REMOTE_URL_BALLS_COVER = "graphicsResources/mobile/{0}/rooms/{1}/ballspanel-cover";

	public BingoBall CurrentBall { get; private set; }

	protected override void OnAwake() {
		base.OnAwake();

		bingoGameClient = (BingoGameClient)gameClient;
		spline = GetChildWidget<BSpline>("SplineBallPath");
        labelNumBalls = GetChildLabel("LabelNumBalls");
		
		GetChildWidget<BingoRankingWidget>("RankingWidget").Init();
		buyWidget = GetWidget<BingoBuyWidget>("BuyWidget");


		ballsMask = GetChildGameObject ("VirtualBalls");

        bingoWinManager = GetComponent<BingoWinManager>();
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		// Without a game client, the cover URL is built with an empty room key.
		string roomKeyName = !gameClient ? string.Empty : gameClient.GetRoomName();
		string url = string.Format(REMOTE_URL_BALLS_COVER, ProjectSettings.GetParentName(), roomKeyName);

		RemoteSprite remoteSprite = GetChildGameObject("BallsPanel").GetComponent<RemoteSprite>();
		remoteSprite.SetSprite(url);
	}

	protected override void OnActiveChanged (bool bEnable)
	{
		base.OnActiveChanged (bEnable);
		// Only disabling resets the widget; enabling leaves the balls as they are.
		if (!bEnable) {
			if (labelNumBalls != null)
				labelNumBalls.text = "0";

			ResetWidget ();
		}
	}

	public void ResetWidget() {

		for (int i = 0; i < activeBalls.Count; i++) {
			BingoBallWidget ball = activeBalls [i];
			if (ball != null) {

                Utils.Destroy (ball.gameObject);
			}
		}

		activeBalls.Clear ();

        bingoWinManager.ResetManager();
	}

    public void NewBall(BingoBall newBall) {

        if (BallPrefab == null || newBall == null) {
            return;
        }

		CurrentBall = newBall;
		byte[] drum = CurrentBall.GetDrum ();

		// Walks the list backwards so RemoveAt does not skip entries. Destroyed balls compare as
		// null and are removed instead of stepped.
		for (int i = activeBalls.Count - 1; i >= 0; i--) {
			if (activeBalls [i] != null) {
				activeBalls [i].DoStep (AnimationTime);
			} else {
				activeBalls.RemoveAt (i);
			}
		}

		GameObject ball = GameObject.Instantiate (BallPrefab);
		if (ball != null) {

			BingoBallWidget bingoBallWidget = ball.GetComponent<BingoBallWidget>();
			if (bingoBallWidget != null) {
				// The ball's index is the number of balls already on the rails, counted before
				// this one is added.
				bingoBallWidget.Init (spline, CurrentBall.GetCurrentDrum(), AnimationTime, activeBalls.Count);
				bingoBallWidget.SnapToInit ();
				bingoBallWidget.Play();
				ball.transform.parent = ballsMask.transform;
				bingoBallWidget.OnFinished = OnFinished;
				activeBalls.Add (bingoBallWidget);
			}

			GetChildWidget<BingoRankingWidget>("RankingWidget").Map((r) => {
				r.UpdateRanking(CurrentBall.GetRanking());
			});
		}

		// If this is the only ball on the rails but the drum holds more than one entry, the
		// earlier balls are not shown, so a warning is logged.
		if (activeBalls.Count == 1 && drum.Length > 1) {
			Debug.LogWarning ("Place all needed balls on the rails!");
		}
        if (labelNumBalls != null)
            labelNumBalls.text = CurrentBall.GetDrum().Length.ToString();

		if (newBall.HasWinners) {
			StartCoroutine (ShowWinners (newBall.GetWinners (bingoGameClient.GetRoomType())));
		}
	}

	/// <summary>
	/// Resets gift card use, then waits one animation time so the winners appear after the ball has
	/// moved.
	/// </summary>
	IEnumerator ShowWinners(BingoWinners[] winners) {
		buyWidget.ResetUseGiftCards();
		yield return new WaitForSeconds (AnimationTime);

		bingoWinManager.UpdateWinners (winners, CurrentBall, true);
	}

	public void UpdateWinners(BingoWinners[] winners, bool anim)
	{
		bingoWinManager.UpdateWinners (winners, CurrentBall, anim);
	}

	public List<BingoWinners.Type> GetPricesAlreadyWon()
	{
		return bingoWinManager.GetPricesAlreadyWon ();
	}

	/// <summary>
	/// Returns the prize after the last one won, stays on Tombolino once that is reached, and gives
	/// Duplo when nothing has been won yet.
	/// </summary>
	public BingoWinners.Type GetNextPrice()
	{
		List<BingoWinners.Type> priceTypes = bingoWinManager.GetPricesAlreadyWon ();
		if (priceTypes != null && priceTypes.Count > 0) {
			BingoWinners.Type type = priceTypes [priceTypes.Count - 1];
			if (type == BingoWinners.Type.Tombolino) {
				return BingoWinners.Type.Tombolino;
			}
			return type + 1;
		}
		return BingoWinners.Type.Duplo;

	}

	/// <summary>
	/// Returns true only when every live ball is paused, or when there are no balls.
	/// </summary>
	public bool CanTriggerNewBall() {

		for (int i = activeBalls.Count - 1; i >= 0; i--) {
			if (activeBalls[i] != null && !activeBalls[i].IsPaued())
			{
				return false;
			}
		}

		return true;
	}

	void OnFinished(BingoBallWidget Ball)
	{
		// Fades the ball out over 0.4 seconds and then destroys it.
		Ball.RunAction (new NodeActionFadeOut (0.4f).OnFinish (new System.Action<NodeAction> ((a) => { 
             Utils.Destroy(Ball.gameObject);
		})));
	}
}
