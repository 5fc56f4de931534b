/*
 * Always-on-top popup with a robot image and a ready button, tied to the game scene's
 * ManualAbsentActive flag. Awakening it sets that flag to true. Dismiss asks the game client to
 * turn manual absence off, clears the flag and closes the popup, and it runs from the ready button
 * and from OnDie. On start, two tk2d camera anchors are pointed at the "GameCamera" camera. The
 * outro slides the robot out, shrinks the button, then fires OnPreDestroy and destroys the object.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupManualAbsent : Popup
{
	private Transform robot;

	private Transform button;

	public PopupManualAbsent ()
	{
	}

	public override void PreInit ()
	{
		base.PreInit ();

		AlwaysOnTop = true;
	}
	
	protected override void OnAwake ()
	{
		base.OnAwake ();

		robot = GetChildTransform ("Robot");
		button = GetChildTransform ("ButtonReady");

		// The button and OnDie both go through Dismiss, so the server request and the scene flag
		// are reset however the popup goes away.
		button.GetComponent<Button> ().OnTouched = (x) => { Dismiss (); };

		var gameScene = Node.CurrentScene as GameScene;

		if (gameScene) {
			gameScene.ManualAbsentActive = true;
		}
	}

	protected override void OnStart()
	{
		base.OnStart ();

		UpdateAnchorCameras ();
	}

	protected override void OnDie()
	{
		base.OnDie ();

		Dismiss ();
	}

	void UpdateAnchorCameras()
	{
		// The anchors are re-pointed at the scene's camera so the anchored children lay out
		// against the game view.
		var middleAnchor = transform.FindChild ("AnchorMiddleCenter").GetComponent<tk2dCameraAnchor> ();
		var lowerAnchor = transform.FindChild ("AnchorLowerLeft").GetComponent<tk2dCameraAnchor> ();
		var mainCamera = GameObject.Find ("GameCamera").GetComponent<Camera> ();
		middleAnchor.AnchorCamera = mainCamera;
		lowerAnchor.AnchorCamera = mainCamera;
	}

	public void Dismiss()
	{
		if (gameClient) {
			gameClient.RequestManualAbsent (false);
		}

		var gameScene = Node.CurrentScene as GameScene;

		if (gameScene) {
			gameScene.ManualAbsentActive = false;
		}

		Close ();
	}

	public override void IntroTween()
	{
		var pos1 = robot.localPosition;
		var a1 = new NodeActionMoveTo (0.5f, (Vector2)pos1, false, new Interpolator.ElasticOut (2.0f));
		// The robot starts 800 units below its laid-out height and moves back to its saved
		// position with an elastic overshoot.
		robot.localPosition = new Vector3 (pos1.x, -800, pos1.z);
		robot.GetOrAddComponent<Node>().RunAction (a1);
		var scale2 = button.localScale;
		var a2 = new NodeActionScaleTo (0.5f, scale2.x, scale2.y, false);
		a2.Interpolator = new Interpolator.ElasticOut (0.6f);
  		// The button starts at zero scale and grows back to the scale it had in the layout.
  		button.localScale = Vector2.zero;
		button.GetOrAddComponent<Node> ().RunAction (a2);
	}

	public override void OutroTween()
	{
		var pos1 = robot.localPosition;
		var pos2 = new Vector3 (pos1.x, -800, pos1.z);
		var a3 = new NodeActionMoveTo (0.5f, (Vector2)pos2, false, Interpolator.Exp10In);
		robot.GetOrAddComponent<Node> ().RunAction (a3);
		var a2 = new NodeActionScaleTo (0.5f, 0, 0, false);
		a2.Interpolator = new Interpolator.ElasticIn (1.0f);
		button.GetOrAddComponent<Node> ().RunAction (a2);
		// The 0.45 s delay ends just before the 0.5 s robot and button tweens finish, so the
		// object is destroyed as they end.
		var a4 = new NodeActionDelay (0.45f);
		var a5 = new NodeActionInvoke (delegate {
			if (OnPreDestroy != null) {
				OnPreDestroy (this);
			}
		});
		var a6 = new NodeActionInvoke (delegate {
			Utils.Destroy (gameObject);
		});
		var a1 = new NodeActionSequence (new NodeAction[] { a4, a5, a6});
		
		// If the sequence cannot run, OnPreDestroy is still raised and the object is destroyed at
		// once, so listeners always get the callback.
		if (!RunAction (a1)) {
			Debug.LogWarning (string.Format ("Popup {0} failed to play outro so we will just destroy it.", name));
			if (OnPreDestroy != null) {
				OnPreDestroy (this);
			}
			Utils.Destroy (gameObject);
		}
	}
}
