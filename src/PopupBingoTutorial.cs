/*
 * Points an arrow at a scene object and moves that object to the "System popups" sorting layer so
 * it shows above the popup's dim. Close restores the layer saved in Init.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

// Bingo tutorial step: an arrow at a widget of the scene, brought above the dim, with a short text.
public class PopupBingoTutorial : Popup
{
	public enum ArrowPos
	{
		Timer,
		Buttons
	}

	public Vector3 TimerArrowOffset = new Vector3(0f, -1.5f, 0f);
	public Vector3 ButtonsArrowOffset = new Vector3(2f, 0f, 0f);

	public string TutorialTag { get; private set; }

	private GameObject target;
	private string targetSortingLayer;

	protected override void OnAwake()
	{
		base.OnAwake();
		TutorialTag = string.Empty;
		GetChildButton("ButtonClose").OnTouched = b => Close();
	}

	public void Init(GameObject target, ArrowPos arrowPos, string tutorialTag)
	{
		TutorialTag = tutorialTag;
		this.target = target;
		// The layer is saved before the change so that Close can put it back.
		targetSortingLayer = target.GetSortingLayer();
		target.SetSortingLayerRecursively("System popups");

		Transform arrow = GetChildTransform("Arrow");
		bool timer = arrowPos == ArrowPos.Timer;
		// A timer arrow sits below the target, turned 90 degrees. A buttons arrow sits to its
		// right, unrotated. Both offsets come from the inspector fields.
		arrow.position = target.transform.position + (timer ? TimerArrowOffset : ButtonsArrowOffset);
		arrow.localEulerAngles = new Vector3(0f, 0f, timer ? 90f : 0f);

		GetChildLabel("LabelMessage").text = Locales.Instance.Get("PopupBingoTutorial." + tutorialTag);
	}

	public override void Close()
	{
		base.Close();
		if (target != null)
			target.SetSortingLayerRecursively(targetSortingLayer);
		// Clearing target makes a second Close leave the layers alone.
		target = null;
	}
}
