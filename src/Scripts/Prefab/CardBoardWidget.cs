/*
 * Drives one bingo card on screen. It splits a data block into three lines of five numbers, hands
 * each line to a CardLineWidget, and recomputes its title whenever a line reports changed marks.
 * Lines call back into UpdateRemainingCells, which picks bingo or tombola counting by the room
 * type stored in Init, so Init must run before any marks arrive. A card with at most one cell left
 * is registered as hot in the current BingoGameScene and shows an animated background instead of
 * its static sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class CardBoardWidget : TaldaRio.Button {
	public Color UnmarkedLabel;
	public Color MarkedLabel;
	public const int CELLS_PER_LINE = 5;
	public const int LINES_PER_CARD = 3;

	private tk2dTextMesh labelTitle;
	public byte CardId { get; private set; }
	public bool IsBought { get; private set; }
	public bool IsInitialized { get; private set; }
	public int CardPos { get; set; }

	private int remainingCells = 9;
	public int RemainingCells {
		get { return remainingCells; }
		private set {
			remainingCells = value;
		}
	}

	[NonSerialized]
	public CardLineWidget[] CardLines = new CardLineWidget[] {
	};

	private BingoRoom.RoomType roomType;
	private List<BingoWinners.Type> listPrices;

	public static BingoGameScene BingoScene {
		get { return (GameController.Instance.CurrentScene as BingoGameScene); }
	}

	[NonSerialized]
	public CardCellWidget[] CellPool = new CardCellWidget[] {
	};

	private tk2dBaseSprite cardSprite;
	private tk2dSpriteAnimator animatedSprite;

	protected override GameObject GetScaleGameObject() { return cardSprite.gameObject; }
	protected override Vector2 GetDefaultScale() { return Vector2.one; }

	protected override void OnAwake()
	{
		base.OnAwake();

		labelTitle = GetChildLabel("LabelTitle");
		RemainingCells = 0;
		Array.Resize(ref CellPool, 15);
		Array.Resize(ref CardLines, 3);

		// CardLineWidget.Init reads CellPool at line*9+column, so the children must list nine
		// cells per line, in line order.
		CellPool = GetComponentsInChildren<CardCellWidget>();
		CardLines = GetComponentsInChildren<CardLineWidget>();

		cardSprite = GetChildWidget<tk2dBaseSprite>("MainPanel");
		animatedSprite = GetChildWidget<tk2dSpriteAnimator>("AnimatedBackground");
		DebugUtils.Assert(animatedSprite != null, "CardBoardWidget is missing it's AnimatedBackground child");
	}

	// This function receives the data box of a card as follows; 
	// - 1st byte is the ID of the card, use it to initialize the title
	// - next 15 bytes are the cell values, 5 for each line
	public void Init(byte[] data, bool bought, List<BingoWinners.Type> listPrices, BingoRoom.RoomType roomType) {
		this.listPrices = listPrices;
		this.roomType = roomType;

		IsInitialized = true;
		// Shorter blocks leave the lines and title untouched, but the card is still flagged
		// initialized and its bought state is applied.
		if (data.Length >= 16) {
			CardId = data[0];
			labelTitle.text = CardId.ToString();
			for (int i = 0; i < CardLines.Length; i++) {
				byte[] data2 = Utils.CopyOfRange(data, i * CELLS_PER_LINE + 1, (i + 1) * CELLS_PER_LINE + 1);
				CardLines[i].Init(this, i, data2, listPrices);
			}
		}

		SetBought(bought);
	}

	public void SetBought(bool bought) {
		IsBought = bought;
		// Cards not bought are deactivated and so hidden.
		gameObject.SetActive(IsBought);
	}

	// Reset all lines to their prices and pristine visuals
	// To be called when opening the playfield on game start creating a pristine card
	public void ResetWidget() {
		RemainingCells = 9;

		// Lines are reset only when the current scene is a BingoGameScene.
		if (BingoScene != null) {
			for (int i = 0; i < CardLines.Length; i++) {
				CardLines[i].Reset(listPrices);
			}
		}
	}

	// Mark the last win(s) of benefits
	// To be called when receiving a price, use the same array as the BingoScene uses of won benefits and sent by the server
	public void UpdatePricesWon(BingoWinners[] pricesAlreadyWon) {
		for (int i = 0; i < CardLines.Length; i++) {
			CardLines[i].UpdatePricesWon(pricesAlreadyWon, CELLS_PER_LINE);
		}
	}

	/// <summary>
	/// Sums the remaining cells of the closest lines, as many lines as the next price needs. With
	/// remaining counts 3, 1 and 4 and NextPrice 2, the sorted list is 1, 3, 4 and the title shows
	/// 1+3=4. A NextPrice below 1 counts as 1, and if it exceeds the number of lines,
	/// RemainingCells keeps its previous value.
	/// </summary>
	private void UpdateTitleBingo() {
		List<int> listRemainingCells = new List<int>();
		int i;

		for(i = 0; i < CardLines.Length; i++) {
			listRemainingCells.Add(CardLines[i].RemainingCells);
		}

		listRemainingCells.Sort();

		int priceRemaining = Mathf.Max(1, (int)BingoScene.NextPrice);

		if (priceRemaining <= listRemainingCells.Count) {
			RemainingCells = 0;
			for (i = 0; i < priceRemaining; i++) {
				RemainingCells += listRemainingCells[i];
			}
		}

		// A count of 1 selects the line title, 2 the double title, and anything higher the bingo
		// title.
		labelTitle.text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(priceRemaining == 1 ? "CardBoardWidget.Title.Line" : (priceRemaining == 2) ? "CardBoardWidget.Title.Double" : "CardBoardWidget.Title.Bingo", RemainingCells);
	}

	private void UpdateTitleTombola() {
		// Starts from Tombolino and keeps the lowest next price found among the lines. Lines tied
		// on that price contribute their smallest adjusted count.
		BingoWinners.Type priceType = BingoWinners.Type.Tombolino;
		RemainingCells = 0;

		for (int i = 0; i < CardLines.Length; i++) {
			if (CardLines[i].GetMinPrice() < priceType) {
				priceType = CardLines[i].GetMinPrice();
				RemainingCells = CardLines[i].GetRemainingCellsForPrice(CELLS_PER_LINE);
			} else if (CardLines[i].GetMinPrice() == priceType){
				RemainingCells = Mathf.Min(CardLines[i].GetRemainingCellsForPrice(CELLS_PER_LINE), RemainingCells);
			}
		}

		// From Tombola upward, the count is the sum over all lines rather than a single line's
		// count.
		if (priceType >= BingoWinners.Type.Tombola) {
			RemainingCells = 0;
			for (int i = 0; i < CardLines.Length; i++) {
				RemainingCells += CardLines[i].GetRemainingCellsForPrice(CELLS_PER_LINE);
			}
		}
		labelTitle.text = Singleton<Locales, SingletonNoFeatures>.GetInstance().Get(
			priceType == BingoWinners.Type.Duplo ? "CardBoardWidget.Title.Duplo" :
			priceType == BingoWinners.Type.Terna ? "CardBoardWidget.Title.Terna" :
			priceType == BingoWinners.Type.Cuarta ? "CardBoardWidget.Title.Cuarta" :
			priceType == BingoWinners.Type.Quinta ? "CardBoardWidget.Title.Quinta" :
			priceType == BingoWinners.Type.Tombola ? "CardBoardWidget.Title.Tombola" :
			"CardBoardWidget.Title.Tombolino",
			RemainingCells
		);
	}

	// Called internally by its CardLineWidgets to refresh the title and the hot state of the card
	public void UpdateRemainingCells() {
		if (roomType == BingoRoom.RoomType.Bingo) {
			UpdateTitleBingo();
		} else {
			UpdateTitleTombola();
		}

		// With one cell or fewer left, the card becomes hot: it is registered with the scene by
		// its ID and gets the fire animation. Otherwise it is removed from the scene's hot cards.
		if (RemainingCells <= 1) {
			ActivateAnimateSprite(true);
			if (BingoScene != null) {
				BingoScene.AddHotCard(CardId);
			}
		} else {
			ActivateAnimateSprite(false);
			if (BingoScene != null) {
				BingoScene.RemoveHotCard(CardId);
			}
		}
	}

	private void ActivateAnimateSprite(bool animate) {
		// The static card sprite and the animated background are shown in turn, never both at
		// once.
		cardSprite.SetVisible(!animate);
		if (animate) {
			animatedSprite.SetVisible(true);
			animatedSprite.Play("FireCardBoard");
		} else {
			animatedSprite.Stop();
			animatedSprite.SetVisible(false);
		}
	}
}
