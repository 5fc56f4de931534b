/*
 * Fills an end-of-game column with the winning ball and its winners. When several players share
 * the prize, it cycles their avatar, nickname and coin amount on a repeating fade loop. The three
 * loop queues are advanced together, so the avatar on screen stays matched with its nickname and
 * card count.
 */
using TaldaRio.Extensions;
using UnityEngine;
using TaldaRio;

public class BingoGameEndColumnWidget : Node {

	public void Init(BingoWinners winners) {


		GetChildSprite("SpriteBall");
		GetChildLabel("LabelBallValue").text = winners.Ball.ToString();

		tk2dTextMesh labelNick = GetChildLabel("LabelNick");

		tk2dTextMesh labelCoins = GetChildLabel("LabelCoins");

		Avatar avatar = GetChildAvatar("Avatar");


		LoopQueue<long> loopIds = LoopQueue<long>.FromArray(winners.IdWinners);
		LoopQueue<string> loopNick = LoopQueue<string>.FromArray(winners.NickWinners);
		LoopQueue<byte> loopCards = LoopQueue<byte>.FromArray(winners.NumCardsWinners);



		InitAvatar(avatar, loopIds.Next());
		labelNick.text = loopNick.Next();
		if (labelCoins != null)
		{
			// Coins are the per-card prize times this winner's card count. For example, 50 per
			// card and 3 cards gives 150.
			labelCoins.text = (winners.CoinsPerCard * loopCards.Next()).ToString();
		}

		NodeActionBlock blockAction = new NodeActionBlock();
		
		// With one winner the avatar fades in once. With more, the loop fades in, fades out, then
		// loads the next avatar, and the block holds the sequence until the image callback
		// unblocks it. The labels therefore change only once the new picture is ready.
		NodeAction action = loopIds.Count <= 1 ? (NodeAction)new NodeActionFadeIn(1) : new NodeActionSequence(
			new NodeActionFadeIn(1.3f),
			new NodeActionFadeOut(1.3f),
			new NodeActionInvoke(() => {
				blockAction.Block = true;
				InitAvatar(avatar, loopIds.Next(), (bool s, GameObject a) => {
					labelNick.text = loopNick.Next();
					if (labelCoins != null)
					{
						labelCoins.text = (winners.CoinsPerCard * loopCards.Next()).ToString();
					}
					blockAction.Unblock();
				});
			}),
			blockAction
		).Repeat(); 

		
		// Stops any earlier loop on this avatar so it does not run alongside the new one.
		avatar.StopAllActions();
		avatar.RunAction(action);
	}

	void InitAvatar(Avatar avatar, long talsavikId, System.Action<bool, GameObject> onCompleted = null) {
		// Sorts the image one below the avatar object's own sorting order.
		avatar.InitImage(talsavikId, 1.35f, 1.35f, 0f, Vector2.zero, "Game popups", avatar.gameObject.GetSortingOrder() - 1, onCompleted);
	}
}
