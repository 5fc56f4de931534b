/*
 * Holds one row of nine columns on a card. Init takes the row's five numbers, places each in the
 * column for its tens, and registers the cell in the scene's value lookup. Marks flow from the
 * cells into UpdateRemainingCells, which recounts them and passes the change up to the owning
 * card. Each line keeps its own list of prices still open, trimmed as prices are won, and in
 * tombola rooms the first entry decides which count the card title shows.
 */
using System.Collections.Generic;

using UnityEngine;

public class CardLineWidget : MonoBehaviour {
	public const int TOTAL_CELLS_PER_LINE = 9;

	bool lineCompleted;

	public tk2dSpriteAnimator animationLineCompleted;
	public CardBoardWidget CardBoard { get; private set; }
	public int CellId { get; private set; }

	public int RemainingCells { get; private set; }

	public CardCellWidget[] Cells = new CardCellWidget[TOTAL_CELLS_PER_LINE];

	private List<BingoWinners.Type> listPrices = new List<BingoWinners.Type>();

	public void Init(CardBoardWidget cardBoard, int cellId, byte[] data, List<BingoWinners.Type> listPrices) {

		this.CardBoard = cardBoard;
		this.listPrices = new List<BingoWinners.Type>(listPrices);
		this.RemainingCells = 0;
		this.CellId = cellId;
		for (var j = 0; j < TOTAL_CELLS_PER_LINE; j++) {
			int cellIndex = j + cellId * TOTAL_CELLS_PER_LINE;
			Cells[j] = CardBoard.CellPool[cellIndex];
			Cells[j].Init(this, cellIndex, cellId);
		}
		for (var i = 0; i < data.Length; i++) {
			byte cellValue = data[i];
			// Numbers go in the column of their tens: 5 goes in column 0 and 47 in column 4. 90
			// would give 9, past the last column, so it joins column 8 with 80 to 89.
			int cellNum = cellValue / 10;
			if (cellValue == 90) {
				cellNum = 8;
			}
			Cells[cellNum].Value = cellValue;
			// The scene's lookup maps each number to every cell that shows it, across all cards.
			if (!CardBoardWidget.BingoScene.CardContainerLUT.ContainsKey(cellValue)) {
				CardBoardWidget.BingoScene.CardContainerLUT.Add(cellValue, new List<CardCellWidget>());
			}
			CardBoardWidget.BingoScene.CardContainerLUT[cellValue].Add(Cells[cellNum]);
		}

		if (animationLineCompleted != null) {
			animationLineCompleted.gameObject.SetActive(false);
		}
		UpdateRemainingCells();
	}

	// Reset all cells and prices to a pristine state
	public void Reset(List<BingoWinners.Type> listPrices) {
		if (CardBoard != null) {
			for (var i = 0; i < Cells.Length; i++) {
				Cells[i].Reset();
			}
			UpdateRemainingCells();
		}
		// The price list is replaced by a copy, so later removals do not change the caller's list.
		this.listPrices = new List<BingoWinners.Type>();
		if (listPrices != null && listPrices.Count > 0) {
			this.listPrices.AddRange(listPrices);
		}

		lineCompleted = false;
	}

	// Sends the remaining cells to its owning card
	public void UpdateRemainingCells() {
		// Getting the data
		if (CardBoard != null) {
			// Only cells that hold a number and are not yet marked count.
			RemainingCells = 0;
			for (var i = 0; i < Cells.Length; i++) {
				var cell = Cells[i];
				if (!cell.IsMarked && cell.Value != 0)
					RemainingCells++;
			}
			CardBoard.UpdateRemainingCells();
		}
		// The completion animation plays once per round, and Reset clears the flag for the next
		// round.
		if (!lineCompleted && RemainingCells == 0) {
			if (animationLineCompleted != null) {
				animationLineCompleted.gameObject.SetActive(true);
				animationLineCompleted.Stop();
				animationLineCompleted.Play();
			}
			// Only complete the line once.
			lineCompleted = true;
		}
	}

	// Remove the prices already won from this line
	public void UpdatePricesWon(BingoWinners[] pricesAlreadyWon, int cellsPerLine){
		for(int i = 0; i < pricesAlreadyWon.Length; i++){
			for(int j = 0; j < listPrices.Count; j++){
				if(listPrices[j] == pricesAlreadyWon[i].PriceType){
					if (pricesAlreadyWon[i].PriceType < BingoWinners.Type.Quinta) {
						UpdateLinePriced(pricesAlreadyWon[i].PriceType, cellsPerLine);
					}
					// Only the first matching entry is removed per won price, and the break keeps
					// j valid after the removal.
					listPrices.Remove(listPrices[j]);
					break;
				}
			}
		}
	}
	
	// Updates the lines to reflect the price just given
	// Only called from UpdatePricesWon
	private void UpdateLinePriced(BingoWinners.Type price, int cellsPerLine) {
		// Uses the same threshold that GetRemainingCellsForPrice subtracts. With five cells per
		// line, a price whose value is 2 matches when 4 cells remain, and then the entry after
		// that price is dropped.
		if (RemainingCells == cellsPerLine - (int)price + 1) {
			for (int i = 0; i < listPrices.Count; i++) {
				if (listPrices[i] == price) {
					listPrices.RemoveAt(i + 1);
					break;
				}
			}
		}
	}

	// Used for the visual remaining cells compensation for how the calculation is made internally
	public int GetRemainingCellsForPrice(int cellsPerLine) {
		int minPriceType = (int)GetMinPrice();
		if (minPriceType < (int)BingoWinners.Type.Tombola) {
			// Tombola and higher use the raw count, while lower prices subtract the threshold that
			// UpdateLinePriced compares against.
			return RemainingCells - (cellsPerLine - minPriceType + 1);
		} else {
			return RemainingCells;
		}
	}

	// Getter for the next price a line can win
	public BingoWinners.Type GetMinPrice() {
		if (listPrices.Count > 0) {
			return listPrices[0];
		}
		// A line with no prices left reports Duplo.
		return BingoWinners.Type.Duplo;
	}

	void OnEnable() {
		if (animationLineCompleted != null) {
			animationLineCompleted.gameObject.SetActive(false);
		}
	}
}
