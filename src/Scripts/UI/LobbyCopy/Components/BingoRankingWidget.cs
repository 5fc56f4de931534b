/*
 * Shows the top ranked players for the current ball in a fixed number of position slots, each with
 * a nickname, ball score and avatar. Init must run first: it collects the Position0 to PositionN-1
 * children and hides them all. UpdateRanking then shows one slot per ranking entry, up to
 * visiblePlayers, and hides the remaining slots.
 */
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;

namespace Assets.Scripts.Bingo.Widgets {
	class BingoRankingWidget : Node {

		public int visiblePlayers = 7;

		private Transform[] positions;
		private tk2dTextMesh[] nicknameLabels;
		private tk2dTextMesh[] scoreLabels;
		private Avatar[] avatars;

		private bool isInitialized;

		public void Init() {

			positions = new Transform[visiblePlayers];
			nicknameLabels = new tk2dTextMesh[visiblePlayers];
			scoreLabels = new tk2dTextMesh[visiblePlayers];
			avatars = new Avatar[visiblePlayers];

			for (int i = 0; i < visiblePlayers; i++) {
				positions[i] = GetChildTransform("Position" + i);
				nicknameLabels[i] = GetChildLabel("Position" + i + "/LabelNickname");
				scoreLabels[i] = GetChildLabel("Position" + i + "/LabelScore");
				avatars[i] = GetChildAvatar("Position" + i + "/Avatar");
				positions[i].gameObject.SetActive(false);
			}

			isInitialized = true;
		}

		public void UpdateRanking(BingoBall.BingoBallRanking[] ranking) {

			for (int i = 0; i < visiblePlayers; i++) {
				// Entries beyond visiblePlayers are not shown.
				if (i < ranking.Length) {
					UpdateRankingPlayer(i, ranking[i]);
				}
				else {
					positions[i].gameObject.SetActive(false);
				}
			}
		}

		private void UpdateRankingPlayer(int index, BingoBall.BingoBallRanking rankingPlayer) {
			if (!isInitialized) {
				return;
			}

			positions[index].gameObject.SetActive(true);
			nicknameLabels[index].text = rankingPlayer.UserNickName;
			// The plural label is used only for counts above 1, so 0 and 1 take the singular. For
			// example, a count of 1 shows "1 " followed by the Number text.
			if (rankingPlayer.Balls[0] > 1) {
				scoreLabels[index].text = rankingPlayer.Balls[0] + " " + Locales.Instance.Get("BingoGameScene.Numbers");
			}
			else {
				scoreLabels[index].text = rankingPlayer.Balls[0] + " " + Locales.Instance.Get("BingoGameScene.Number");
			}
			InitAvatar(avatars[index], rankingPlayer.TalsavikId);
		}

		void InitAvatar(Avatar avatar, long talsavikId) {
			
			// Places the avatar image one sorting order below its object.
			avatar.InitImage(talsavikId, 0.34f, 0.34f, 0f, Vector3.zero, "UI", avatar.gameObject.GetSortingOrder() - 1);
		}
			
	}
}
