/*
 * Lists up to MaxNominateds nominee rows filled from a voting result, each showing its share of
 * the total vote, along with the cost, title and countdown. The rows are created under Nominated1
 * to NominatedN in OnStart, so OnStart must run before UpdateNominations. The finished flag keeps
 * the last state seen. When voting turns finished, the end popup opens and the widget hides half a
 * second later; when it turns unfinished again, the widget is shown.
 */
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;

public class BingoNominationsWidget : Node {

	public int MaxNominateds = 3;

	public GameObject BingoNominationsNominatedWidget;

	BingoGameClient bingoGameClient;

	tk2dTextMesh labelTitle;

	System.Collections.Generic.List<GameObject> listNominated;

	tk2dTextMesh nominationsCost;

	TimerWidget timerWidget;

	bool finished;

	protected override void OnAwake () {
		base.OnAwake ();

		bingoGameClient = (BingoGameClient)gameClient;
		labelTitle = GetChildLabel ("NominationsTitle");
		listNominated = new System.Collections.Generic.List<GameObject> ();
		nominationsCost = GetChildLabel ("LabelNominationsCost");
		timerWidget = GetChildGameObject ("NominationsTimerWidget").GetComponent<TimerWidget> ();
		// Starting as finished means the first unfinished update shows the widget.
		finished = true;
	}

	protected override void OnStart () {
		base.OnStart ();

		for (int i = 0; i < MaxNominateds; ++i) {
			GameObject nominatedT = GetChildGameObject ("Nominated" + (i + 1).ToString ());
			GameObject nominated = InstantiateObject (BingoNominationsNominatedWidget, nominatedT.transform);
			nominated.transform.localScale = new Vector3 (1f, 1f);
			listNominated.Add (nominated);
		}

		GetChildButton ("ButtonNominationHelp").OnTouched = (_) => {
			OpenPopup<PopupGeneric>((p)=>{
				p.Init(string.Empty, Locales.Instance.Get("BingoGameScene.NominatiosHelp"),1);
			});
		};
	}

	public void UpdateNominationsCost()
	{
		// Uses 100 when the room variables have no nominationsCost.
		nominationsCost.text = gameClient.GetRoomVariables ("r").GetInt ("nominationsCost", 100).ToStringLocale ();
	}

	public void UpdateNominations(BingoNominatedVoting nominations, bool imNominated)
	{
		UpdateNominationsCost();

		labelTitle.text = Locales.Instance.Get (imNominated ? "BingoGameScene.NominationsTitleNominated" : "BingoGameScene.NominationsTitleNoNominated");

		UpdateTimer (nominations.Finish);
		// The total sums all results, including those beyond the visible rows, so each row's share
		// is of the full vote.
		int totalVote = 0;
		for(int j = 0; j < nominations.results.Count; ++j){
			totalVote += nominations.results[j].Votes;
		}

		// Rows beyond the number of results are hidden.
		for (int i = 0; i < listNominated.Count; ++i) {
			if (nominations.results.Count > i) {
				listNominated [i].GetComponent<BingoNominationsNominatedWidget> ().UpdateNomination (nominations.results [i], totalVote);
				listNominated [i].SetActive (true);
			} else {
				listNominated [i].SetActive (false);
			}
		}
		if (finished != nominations.Finished) {
			finished = nominations.Finished;
			if (finished) {
				base.OpenPopup<PopupBingoNominatedEnd>("Bingo/Prefabs/Popups", (PopupBingoNominatedEnd p) => {
					p.Init (nominations);
				});
				// Invoke finds HideNominationsWidget by its name, so renaming that method stops
				// the delayed hide.
				Invoke ("HideNominationsWidget", 0.5f);
			} else {
				gameObject.SetActive (true);
			}
		}
	}

	void HideNominationsWidget()
	{
		gameObject.SetActive (false);
	}

	public void UpdateTimer(long timeInit)
	{
		// Counts down from the current time to the finish time shifted by the client's TimeOffset.
		timerWidget.Init(TimerWidget.TimerMode.CountDown, TimeUtils.CurrentTimeMillis(), timeInit + gameClient.TimeOffset, TimerWidget.ProgressDirection.Right);
	}
}
