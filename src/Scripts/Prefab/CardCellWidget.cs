using System.Collections.Generic;
using System.Collections;
using TaldaRio.Extensions;
using UnityEngine;

public class CardCellWidget : MonoBehaviour {
	byte cellValue;

	public CardLineWidget Line { get; private set; }
	public tk2dSprite SpriteCell { get; private set; }
	public tk2dTextMesh LabelCell { get; private set; }
	public bool IsMarked { get; private set; }
	public int CellNum { get; private set; }
	public int CellId { get; private set; }
	public byte Value {
		get { return cellValue; }
		set {
			cellValue = (byte) Mathf.Max(0, value);
			UpdateCell();
		}
	}

	private BingoGameScene parentScene;

	Benefit.BenefitDesc cellGift;
	public Benefit.BenefitDesc CellGift {
		get { return cellGift; }
		set {
			cellGift = value;
			UpdateCell();
		}
	}

	public void Init(CardLineWidget line, int cellNum, int cellId) {
		Line = line;
		IsMarked = false;
		Value = 0;
		CellNum = cellNum;
		CellId = cellId;
		SpriteCell = GetComponent<tk2dSprite>();
		LabelCell = transform.GetChild(0).GetComponent<tk2dTextMesh>();
		
		parentScene = GetComponentInParent<BingoGameScene>();

		UpdateCell();
	}

	private void ChangeSprite(string spriteName) {
		SpriteCell.SetSprite(spriteName);
	}

	// Update the visual components
	private void UpdateCell(bool playParticle = true) {
		if (LabelCell == null || SpriteCell == null) {
			return;
		}
		if (Value == 0) {
			ChangeSprite("box-gray");
			LabelCell.SetActive(false);
		} else {
			LabelCell.text = Value + "";
			LabelCell.SetActive(true);
			if (!IsMarked) {
				LabelCell.color = Line.CardBoard.UnmarkedLabel;
				if (parentScene.isCompetitive) {
					switch (CellGift) {
					case Benefit.BenefitDesc.LobbyCoins:
					case Benefit.BenefitDesc.LobbyCredits:
					case Benefit.BenefitDesc.LobbyPoints:
						ChangeSprite("Cofre0001");
						LabelCell.color = Color.white;
						break;
					default:
						ChangeSprite("box-blue");
						break;
					}
				} else {
					ChangeSprite("box-blue");
				}
			} else {
				if (gameObject.activeInHierarchy) {
					if (playParticle) {
						PlayParticle();
					}
				}

				ChangeSprite("box-red");
				LabelCell.color = Line.CardBoard.MarkedLabel;
			}
		}
	}

	// Play the particle effect.
	// Particles are taken from the pool, configured and played, and returned to the pool by code.
	private void PlayParticle() {
		var particle = GetPooledParticle();
		particle.transform.parent = transform;
		particle.transform.localScale = Vector3.one;
		particle.transform.localPosition = Vector3.zero;
		particle.SetActive(true);
		var particleComponent = particle.GetComponent<ParticleSystem>();
		particleComponent.Stop();
		particleComponent.Play();

		// Return the particle to the pool.
		// Use the controller to StartCoroutine attached to no object.
		TaldaRio.GameController.Instance.StartCoroutine(ReturnPooledParticle(particle, 3f));
	}

	private IEnumerator ReturnPooledParticle(GameObject particle, float time) {
		yield return new WaitForSeconds(time);
		
		// The particle will not exist when the scene is destroyed
		if (particle != null) {
			particle.transform.parent = parentScene.transform;
			particle.SetActive(false);
		}
	}

	// Find a particle object inactive in the pool, or create a new one if all are busy.
	private GameObject GetPooledParticle() {
		foreach (GameObject particle in parentScene.cellParticlesPool) {
			if (particle.IsValid() && !particle.IsActive())
				return particle;
		}

		var newParticle = GameObject.Instantiate(parentScene.cellParticlesPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		newParticle.SetActive(false);
		parentScene.cellParticlesPool.Add(newParticle);

		return newParticle;
	}

	// Reset the cell to a pristine state, not checked and without a special gift
	// Used when resetting a card back to nothing (between different rounds)
	public void Reset() {
		cellGift = Benefit.BenefitDesc.Unkown;
		IsMarked = false;
		UpdateCell();
	}

	// Toggle between checked and not, with an optional feedback sound as return value to give priority
	public BingoSFX.CellAudioSFX Mark(bool marked) {
		BingoSFX.CellAudioSFX soundToPlay = BingoSFX.CellAudioSFX.None;
		if (!this.IsMarked) {
			if (marked) {
				soundToPlay = BingoSFX.CellAudioSFX.PopCard;
			}
		}
		IsMarked = marked;
		Line.UpdateRemainingCells();
		UpdateCell();
		return GetFeedbackSound(soundToPlay, Line.RemainingCells == 0 ? BingoSFX.CellAudioSFX.Line : BingoSFX.CellAudioSFX.None);
	}

	// Picks the sound with priority: the first one unless it is none.
	public static BingoSFX.CellAudioSFX GetFeedbackSound(BingoSFX.CellAudioSFX soundToPlay, BingoSFX.CellAudioSFX sound) {
		if (soundToPlay == BingoSFX.CellAudioSFX.None) {
			return sound;
		}

		if (sound == BingoSFX.CellAudioSFX.None) {
			return soundToPlay;
		}

		return soundToPlay;
	}

	void OnEnable() {
		UpdateCell(false);
	}
}
