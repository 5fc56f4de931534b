/*
 * Shows a room's prize pot and the winners' avatars for each prize, in a Bingo or a Tombola layout
 * chosen at Init. Init must run first: it sizes the label and avatar arrays, switches the matching
 * pot objects on, and starts the cover and offer image downloads. The update and clear methods
 * return early until Init has set isInitialized. UpdatePot writes the amounts into both the buy
 * and play labels and tells the current scene whether the pot reaches the card prize.
 * UpdateWinners maps each winner's price type to a slot and cycles that slot's avatars, and
 * ActivateBuyWidget swaps between the buy and play views.
 */
using TaldaRio.Extensions;
using System;

using UnityEngine;
using TaldaRio;

namespace Assets.Scripts.Bingo.Widgets {
	class BingoInfoWidget : Node {

		public int NumberOfPrizesBingo = 3;
		public int NumberOfPrizesTombola = 6;

		private int numberOfPrizes;


        private GameObject coverQuad;

        private GameObject coverQuadOffer;

		private tk2dTextMesh[] prizeLabelsBuy;
		private tk2dTextMesh[] prizeLabelsPlay;

		private Avatar[] avatars;

		private bool isInitialized;

		private BingoRoom.RoomType roomType;

		private GameObject activePotBuy;
		private GameObject activePotPlay;

		const string REMOTE_URL_COVER = "graphicsResources/mobile/{0}/rooms/{1}/game-covers";
        const string REMOTE_URL_OFFERS = "graphicsResources/{0}/offers/{1}";


		public void Init(String roomName, BingoRoom.RoomType roomType, string sticker) {

			this.roomType = roomType;
			// The slot count sizes every array below and sets the Prize0 to PrizeN-1 child paths,
			// so the prefab needs that many prize children.
			numberOfPrizes = roomType == BingoRoom.RoomType.Bingo ? NumberOfPrizesBingo : NumberOfPrizesTombola;

			prizeLabelsBuy = new tk2dTextMesh[numberOfPrizes];
			prizeLabelsPlay = new tk2dTextMesh[numberOfPrizes];
			avatars = new Avatar[numberOfPrizes];

			GameObject potBingoBuy = GetChildGameObject("PotBingoBuy");
			potBingoBuy.SetActive(roomType == BingoRoom.RoomType.Bingo);
			GameObject potTombolaBuy = GetChildGameObject("PotTombolaBuy");
			potTombolaBuy.SetActive(roomType != BingoRoom.RoomType.Bingo);

			GameObject potBingoPlay = GetChildGameObject("PotBingoPlay");
			// Both play pots start hidden, and only the buy pot for the room's type is shown.
			potBingoPlay.SetActive(false);
			GameObject potTombolaPlay = GetChildGameObject("PotTombolaPlay");
			potTombolaPlay.SetActive(false);

			activePotBuy = roomType == BingoRoom.RoomType.Bingo ? potBingoBuy : potTombolaBuy;
			activePotPlay = roomType == BingoRoom.RoomType.Bingo ? potBingoPlay : potTombolaPlay;

			string prefix = roomType == BingoRoom.RoomType.Bingo ? "PotBingo" : "PotTombola";

            // The room name "rookie" is replaced by a cover key that depends on the locale; any
            // other name is used as it is.
            string roomNameKey = roomName.Equals("rookie") ? (Locales.Instance.LocaleCode == "pt" ? "salvadordabahia" : "madrid") : roomName;

            coverQuad = GetChildGameObject("CoverQuad");
            string url = string.Format(REMOTE_URL_COVER, ProjectSettings.GetParentName(), roomNameKey);
            coverQuad.GetComponent<RemoteSprite>().SetSprite(url, success => UpdateImageSortingOrder(success, coverQuad));

            coverQuadOffer = GetChildGameObject("CoverQuadOffer");
            // Without a sticker the offer overlay stays hidden. With one, the overlay is shown
            // while its image downloads and is hidden again if the download fails.
            if (sticker != string.Empty)
            {
                coverQuadOffer.SetActive(true);
                string urlOffer = string.Format(REMOTE_URL_OFFERS, ProjectSettings.GetParentName(), sticker);
                coverQuadOffer.GetComponent<RemoteSprite>().SetSprite(urlOffer, success => OnOfferImageDownloadCompleted(success, coverQuadOffer));
            }
            else
            {
                coverQuadOffer.SetActive(false);
            }
            
			for (int i = 0; i < numberOfPrizes; ++i) {

                prizeLabelsBuy[i] = GetChildLabel(prefix + "Buy/Prizes/Prize" + i + "/CoinsPrize/LabelPrizeCoinsAmount");
				prizeLabelsBuy[i].text = "0";

				prizeLabelsPlay[i] = GetChildLabel(prefix + "Play/Prizes/Prize" + i + "/CoinsPrize/LabelPrizeCoinsAmount");
				prizeLabelsPlay[i].text = "0";

				avatars[i] = GetChildAvatar(prefix + "Play/Prizes/Prize" + i + "/Avatar");
			}

			isInitialized = true;
		}

		public void UpdatePot(long[] prizes) {

			// When there are more prizes than slots, the whole update is dropped rather than drawn
			// in part.
			if (!isInitialized || prizes.Length > prizeLabelsBuy.Length) {
				return;
			}

			string prizeString;
			for (int i = 0; i < prizes.Length; ++i) {
				tk2dTextMesh prizePlayLabel = prizeLabelsPlay[i];
				prizeString = prizes[i].ToStringLocale();
				prizeLabelsBuy[i].text = prizeString;
				prizePlayLabel.text = prizeString;
			}

			BingoGameClient gameClient = (BingoGameClient)this.gameClient;
			BingoGameScene scene = (BingoGameScene)GameController.Instance.CurrentScene;
			// The prize checked against the card price is the last entry when there are up to
			// three prizes, and the second to last otherwise. For example, prizes[2] is used for
			// three Bingo prizes and prizes[4] for six Tombola prizes.
			long myPrize = prizes.Length <= 3 ? prizes[prizes.Length-1] : prizes[prizes.Length - 2];
			// The scene gets true when that prize is at least the room's card prize, and false
			// when it is below.
			if (myPrize < gameClient.GetRoomCardPrize())
			{
				scene.OnPotUpdateDelegate(false);
			}
			else
			{
				scene.OnPotUpdateDelegate(true);
			}
		}

		public void UpdateWinners(BingoWinners[] winners) {

			if (!isInitialized) {
				return;
			}

			for (int i = 0; i < winners.Length; i++) {
				int winnerIndex = (int)winners[i].PriceType;
				if (winners[i].RoomType != BingoRoom.RoomType.Bingo)
				{
					// Non-Bingo price types are shifted down by three, so they index into the
					// Tombola avatar slots.
					winnerIndex = winnerIndex - 3;
				}
				UpdateWinners(winnerIndex, winners[i]);
			}
		}

		private void UpdateWinners(int prizeIndex, BingoWinners winners) {

			// A winner entry with no ids leaves that slot's avatar unchanged.
			if (!isInitialized || winners == null || winners.IdWinners == null || winners.IdWinners.Length < 1) {
				return;
			}

			BingoGameScene scene = (BingoGameScene)GameController.Instance.CurrentScene;
			// Every accepted winner report sends the scene false, the same signal UpdatePot gives
			// for a pot below the card prize.
			scene.OnPotUpdateDelegate(false);

			LoopQueue<long> loop = LoopQueue<long>.FromArray(winners.IdWinners);
			Avatar avatar = avatars[prizeIndex];


			InitAvatar(avatar, loop.Next());

			NodeActionBlock blockAction = new NodeActionBlock();
			
			// One winner fades in once. Several winners repeat fade in, fade out, and a load of
			// the next avatar, with the block waiting until the image callback unblocks it.
			NodeAction action = loop.Count <= 1 ? (NodeAction)new NodeActionFadeIn(1) : new NodeActionSequence(
				new NodeActionFadeIn(1.3f),
				new NodeActionFadeOut(1.3f),
				new NodeActionInvoke(() => {
					blockAction.Block = true;
					InitAvatar(avatar, loop.Next(), (bool s, GameObject a) => {
						blockAction.Unblock();
					});
				}),
				blockAction
			).Repeat(); 

			avatar.StopAllActions();
			avatar.RunAction(action);

		}

		void InitAvatar(Avatar avatar, long talsavikId, System.Action<bool, GameObject> onCompleted = null) {
			
			avatar.InitImage(talsavikId, 0.34f, 1f, 0f, Vector2.zero, "UI", 4, onCompleted);

		}

		private void UpdateImageSortingOrder(bool success, GameObject image)
		{
			if (!success)
			{
				Debug.LogWarning("Download error with " + image.name, image);
				return;
			}
		}

        private void OnOfferImageDownloadCompleted(bool successful, GameObject image)
        {
            if (successful)
            {
                // Draws the offer image one sorting order above the cover.
                image.SetSortingOrder(coverQuad.GetSortingOrder() + 1);
            }
            else
            {
                coverQuadOffer.SetActive(false);
                Debug.LogWarning("Download error with " + this.name, image);
            }
        }

		/// <summary>
		/// Sets every slot back to "0" and stops and resets its avatar.
		/// </summary>
		public void ClearState() { 
			if (!isInitialized) {
				return;
			}
				
			for (int i = 0; i < numberOfPrizes; i++) {
				prizeLabelsBuy[i].text = "0";
				prizeLabelsPlay[i].text = "0";
				avatars[i].StopAllActions();
				avatars[i].ResetState();
			}
		}

		public void ActivateBuyWidget(bool activate) {
			// After this call, exactly one of the buy and play views of the active pot type is
			// visible.
			activePotBuy.SetActive(activate);
			activePotPlay.SetActive(!activate);
		}
	}
}
