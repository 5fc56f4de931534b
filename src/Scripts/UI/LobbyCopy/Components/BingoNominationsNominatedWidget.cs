/*
 * Shows one nominee's nickname, avatar and share of the vote, and moves a mask so its height
 * follows that share. Touching the save button sends a vote for the user currently shown.
 */
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;

public class BingoNominationsNominatedWidget : Node {

	tk2dTextMesh labelNickname;
	Avatar avatar;
	Button buttonSave;

	GameObject maskRate;
	tk2dTextMesh labelRate;

	float heightMask;

	long idUSer = 0;

	BingoGameClient bingoGameClient;

	protected override void OnAwake () {
		base.OnAwake ();

		bingoGameClient = (BingoGameClient)gameClient;

		labelNickname = GetChildLabel ("LabelNickname");
		avatar = GetChildAvatar ("Avatar");
		buttonSave =  GetChildButton ("ButtonSave");
		maskRate = GetChildGameObject ("MaskRate");
		labelRate = GetChildLabel ("LabelRate");
		GameObject childGameObject = GetChildGameObject ("SpriteRateUp");
		// Dividing the sprite's size by its world y scale gives its unscaled height, which is the
		// mask's full travel.
		heightMask = (childGameObject.GetSize ().y) / childGameObject.transform.lossyScale.y;
	}

	protected override void OnStart () {
		base.OnStart ();

		buttonSave.OnTouched = (_) => { SaveUser(); };
	}


	public void UpdateNomination(BingoNominatedVotingResult result, int totalVotes)
	{
		if(labelNickname != null){
			labelNickname.text = result.Nickname;
		}

		// The avatar is reloaded only when the nominee changes, not on every vote update.
		if(idUSer != result.Id){

			avatar.InitImage (result.Id, 0.55f, 0.55f, 0f, Vector3.zero, avatar.GetSortingLayer(), avatar.GetSortingOrder() - 1);
			idUSer = result.Id;
		}

		float rate = 0f;
		if(totalVotes > 0)
		{
			rate = result.Votes * 100f / totalVotes;
		}
		labelRate.text = Mathf.Round(rate).ToString() + "%";
		// The mask sits at 0 for 100% and at minus heightMask for 0%. For example, heightMask 50
		// and a 40% share give -30.
		float height = (rate - 100f) * heightMask / 100f;
		maskRate.transform.localPosition = new Vector2(maskRate.transform.localPosition.x, height);
	}

	void SaveUser()
	{
		// Votes for the last id set by UpdateNomination, which stays 0 until the first update.
		bingoGameClient.RequestUtilsVoteNominated (idUSer);
	}

}
