/*
 * Guides the player through lobby objects one touch at a time. Init moves the first object onto
 * the "System popups" sorting layer and parks the arrow and message on the first anchors for the
 * chosen InfoType. Each touch stores a tutorial step once, and NextStep then restores the previous
 * object's layer, highlights the next object, moves the arrow and message to that index's anchors
 * and loads its text. A touch after the last object closes the popup, which restores the layer and
 * saves user settings.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Settings;
using static TaldaRio.UI.UITypes;
using UnityEngine;

public class PopupLobbyTutorial : Popup
{
    public enum InfoType
    {
        TopBar,
        MiddleButtons,
        BottomButtons
    }

	[Header("Arrow Positions")]
    public GameObject[] ArrowTopBarPositions;
    public GameObject[] ArrowMiddleButtonsPositions;
    public GameObject[] ArrowBottomButtonsPositions;

	[Header("Label Positions")]
    public GameObject[] LabelTopBarPositions;
    public GameObject[] LabelMiddleButtonsPositions;
    public GameObject[] LabelBottomButtonsPositions;

    private GameObject[] objectsToHighlight;
    private GameObject highlightedObject;

    /// <summary>
    /// This layer is read only from the first highlighted object, and every object taken off
    /// highlight goes back to it.
    /// </summary>
    private string       initialSortingLayer = "UI" ;
    private InfoType     type;
    private Transform    arrow;
    private tk2dTextMesh message;

    private bool posted = false; // The tutorial step is stored only once, when the player starts interacting

    /// <summary>
    /// Holds the index of the next object to show. Init displays index 0, so the first touch moves
    /// to index 1.
    /// </summary>
    int step = 1;
    
    public void Init(GameObject[] _objectsToHighlight, InfoType _type)
	{
		Closable = false;
		
		objectsToHighlight = _objectsToHighlight;
		// The array must not be empty, because element zero is highlighted at once.
		highlightedObject  = objectsToHighlight[0];
		initialSortingLayer = highlightedObject.GetSortingLayer();
        type               = _type;

		HighlightObject(highlightedObject);
		
		arrow = GetChildTransform("ArrowSprite");
		message = GetChildLabel("MessageLabel");
		
		tk2dBaseSprite arrowSprite = arrow.GetComponent<tk2dBaseSprite>();
        arrowSprite.GetComponent<tk2dBaseSprite>().SetSprite("arrow");
        arrowSprite.scale = new Vector3(1.5f, 1.5f, 1.5f);
        switch (type)
        {
            case InfoType.TopBar:
                arrow.parent = ArrowTopBarPositions[0].transform;
                // Each key joins a type digit with a 1-based step, so with step 1 the texts come
                // from "PopupLobbyTutorial.Step01", "Step11" and "Step21".
                message.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLobbyTutorial.Step0" + step);
                message.transform.SetParent(LabelTopBarPositions[0].transform);
                break;
            case InfoType.MiddleButtons:
                arrow.parent = ArrowMiddleButtonsPositions[0].transform;
                message.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLobbyTutorial.Step1" + step);
                message.transform.SetParent(LabelMiddleButtonsPositions[0].transform);
                break;
            case InfoType.BottomButtons:
                arrow.parent = ArrowBottomButtonsPositions[0].transform;
                message.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLobbyTutorial.Step2" + step);
                message.transform.SetParent(LabelBottomButtonsPositions[0].transform);
                break;
        }

        // Assigning a parent keeps the world position, so zeroing the local transform is what puts
        // the arrow and message on the anchor.
        arrow.localPosition = Vector3.zero;
		arrow.localEulerAngles = Vector3.zero;

		message.transform.localPosition = Vector2.zero;
	}

	protected override void OnTouchBegan(InputData input)
	{
		base.OnTouchBegan(input);

        // Only the first time
        if (!posted)
        {
            // The types store steps 1, 2 and 3. The posted flag limits this to the first touch,
            // while NextStep runs on every touch.
            switch(type)
            {
                case InfoType.TopBar: 
                    TutorialUserSettings.Step = 1;
                    break;
                case InfoType.MiddleButtons:
                    TutorialUserSettings.Step = 2;
                    break;
                case InfoType.BottomButtons:
                    TutorialUserSettings.Step = 3;
                    break;
            }

			posted = true;
        }

        NextStep();
	}

	void HighlightObject(GameObject _highlightedObj)
	{
        highlightedObject = _highlightedObj;

        if (highlightedObject != null)
        {
            // The change is recursive, so child objects move with it, and NextStep and Close undo
            // it.
            highlightedObject.SetSortingLayerRecursively("System popups");
        }
        else
        {
            Debug.LogError("The object that you want to highlight is null!");
        }
	}

	public override void Close()
	{
		base.Close();

        if (highlightedObject != null)
        {
            highlightedObject.SetSortingLayerRecursively(initialSortingLayer);
        }

		// Settings are saved on close, after any Step value set on the first touch.
		GameClient.SaveUserSettings();
	}

	public override void IntroTween()
	{
		NodeActionFadeIn fadeIn = new NodeActionFadeIn(0.5f, new TaldaRio.Interpolator.Fade());
		RunAction(fadeIn);
	}

	public override void OutroTween()
	{
		NodeActionFadeOut fadeOut      = new NodeActionFadeOut(0.5f, new TaldaRio.Interpolator.Fade());
		// The sequence fades out over 0.5 s, calls OnPreDestroy and then destroys the object. If
		// RunAction rejects it, both happen at once with no fade.
		NodeActionInvoke  invokePre    = new NodeActionInvoke(delegate() 
		{ 
			if(OnPreDestroy != null)
				OnPreDestroy(this); 
		});
		NodeActionInvoke  invokeDesotry = new NodeActionInvoke(delegate() { Destroy(gameObject); });
		NodeActionSequence seq         = new NodeActionSequence(fadeOut, invokePre, invokeDesotry);
		
		if(!RunAction(seq))
		{
			if(OnPreDestroy != null)
				OnPreDestroy(this);
			
			Utils.Destroy(gameObject);
		}
	}

	void NextStep()
    {
		// With three objects, the first two touches show indices 1 and 2 with keys ending in 2 and
		// 3, which brings step to 3, so the third touch closes.
		if (step < objectsToHighlight.Length)
        {
            tk2dBaseSprite arrowSprite = arrow.GetComponent<tk2dBaseSprite>();
            // This resets to the single arrow at 1.5, undoing a double arrow that an earlier step
            // set.
            arrowSprite.GetComponent<tk2dBaseSprite>().SetSprite("arrow");
            arrowSprite.scale = new Vector3(1.5f, 1.5f, 1.5f);

            switch (type)
            {
                case InfoType.TopBar: 
                    // The third top-bar anchor gets a double arrow at twice the usual scale.
                    if(step == 2)
                    {
                        arrowSprite.SetSprite("double_arrow");
                        arrowSprite.scale = new Vector3(3f, 3f, 3f);
                    }
                    arrow.parent = ArrowTopBarPositions[step].transform;
                    message.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLobbyTutorial.Step0" + (step+1));
                    message.transform.SetParent(LabelTopBarPositions[step].transform);
                    break;
                case InfoType.MiddleButtons:
                    arrow.parent = ArrowMiddleButtonsPositions[step].transform;
                    message.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLobbyTutorial.Step1" + (step+1));
                    message.transform.SetParent(LabelMiddleButtonsPositions[step].transform);
                    break;
                case InfoType.BottomButtons:
                    arrow.parent = ArrowBottomButtonsPositions[step].transform;
                    message.text = Singleton<Locales, SingletonNoFeatures>.Instance.Get("PopupLobbyTutorial.Step2" + (step+1));
                    message.transform.SetParent(LabelBottomButtonsPositions[step].transform);
                    break;
            }

            arrow.localPosition = Vector3.zero;
            arrow.localEulerAngles = Vector3.zero;

            message.transform.localPosition = Vector2.zero;

            highlightedObject.SetSortingLayerRecursively(initialSortingLayer);
            highlightedObject = objectsToHighlight[step];
            HighlightObject(highlightedObject);
            step++;
		}
        else
        { 
            Close();
		}
	}
}
