/*
 * A settings popup that slides in from the right edge of the game camera and wires buttons for
 * help pages, audio toggles, push notifications, account linking, logout and switching host. Init
 * must run before IntroTween or OutroTween, because both rotate foldButton, which only InitButtons
 * assigns. OnAwake fills the room picker after the option button has finished its own awake. While
 * the popup is open, a touch that ends left of the fold button's right edge closes it.
 */
using TaldaRio.Extensions;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using PriroVio;
using Facebook.Unity;

public class PopupConfiguration : Popup
{
	/// <summary>
	/// Its right edge is the tap-to-close boundary, and it turns with the slide tweens.
	/// </summary>
	Button foldButton;
	OptionButton optionButton;

	public override void IntroTween()
	{
		// The start and target x differ by exactly one popup width. With a screen width of 800 and
		// a popup width of 300, it starts at x = 400 + 150 = 550 and moves to 400 - 150 = 250.
		tk2dCamera cam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
		transform.position = new Vector3 (
			cam.ScreenExtents.width / 2f + GetComponent<Renderer>().bounds.size.x / 2f,
			0f,
			GetComponent<Renderer>().bounds.size.z
		);

		Vector2 pos = new Vector3 (
			cam.ScreenExtents.width / 2f - GetComponent<Renderer> ().bounds.size.x / 2f,
			0f
		);

		RunAction(new NodeActionMoveTo(0.33f,
			pos
		));

		// Turns from the 90 degrees set in InitButtons to -90, over the same 0.33 s as the slide.
		foldButton.RunAction(new NodeActionRotateTo(0.33f,
			-90f
		));
	}

	public override void OutroTween()
	{
		GameObject cameraObj = GameObject.Find("GameCamera");

		NodeActionSequence outroTween = null;
		// Without the camera no sequence is built, so the else branch destroys the popup at once.
		if(cameraObj != null)
		{
			tk2dCamera cam = cameraObj.GetComponent<tk2dCamera>();

			// The order matters: slide out, then notify OnPreDestroy listeners while the object
			// still exists, then destroy it.
			outroTween = new NodeActionSequence(
				new NodeActionMoveTo(0.33f,
					new Vector3 (
						cam.ScreenExtents.width / 2f + GetComponent<Renderer>().bounds.size.x / 2f,
						0f
					)
				),
				new NodeActionInvoke(() => {
					if (OnPreDestroy != null)
						OnPreDestroy(this);
				}),
				new NodeActionInvoke(() => Object.Destroy (gameObject))
			);
		}

		// The fold button only turns back when RunAction accepted the sequence. The fallback keeps
		// the same notify-then-destroy order.
		if (outroTween != null && RunAction(outroTween))
		{
			foldButton.RunAction(new NodeActionRotateTo(0.33f,
				90f
			));
		}
		else
		{	// If no outro, we just destroy instantly
			Debug.LogWarning(string.Format("Popup {0} failed to play outro so we will just destroy it.", name));
			if (OnPreDestroy != null)
				OnPreDestroy(this);

			Object.Destroy(gameObject);
		}
	}
	
	public void Init()
	{
		InitButtons ();
	}

	void InitButtons()
	{
		GetChildButton("ButtonHelp").OnTouched = x => {
			Utils.OpenInWebView(Locales.Instance.Get("game.url_help"), false, true, true);
		};

		GetChildButton("ButtonHowToPlay").OnTouched = x => {
			Utils.OpenInWebView(Locales.Instance.Get("game.url_howto"), false, true, true);

		};

		// The popup closes before the coin packs are requested.
		GetChildButton("ButtonMoreCoins").OnTouched = x => {
			Close();
			gameClient.RequestCurrencyPacks(CurrencyType.Coins, null, null, null);
		};

		CheckBox buttonMusic = GetChildWidget<CheckBox>("ButtonMusic");
		// Seeded from the current AudioManager state. The handler writes the checkbox's checked
		// state back.
		buttonMusic.SetChecked(AudioManager.Instance.IsMusicEnabled(), true);
		buttonMusic.OnTouched = delegate(Button x) {
			AudioManager.Instance.SetMusicEnabled(buttonMusic.IsChecked());
		};

		CheckBox buttonSound = GetChildWidget<CheckBox>("ButtonSound");
		buttonSound.SetChecked(AudioManager.Instance.IsSfxEnabled(), true);
		buttonSound.OnTouched = delegate(Button x) {
			AudioManager.Instance.SetSfxEnabled(buttonSound.IsChecked());
		};

		// This button is optional. It stays hidden and unwired unless AdminMenu.CanShowMenuButton
		// allows it.
		Button adminMenuButton = GetChildButton("ButtonAdminMenu");
		if(adminMenuButton != null)
		{
			bool showAdminMenu = AdminMenu.CanShowMenuButton();
			adminMenuButton.SetActive(showAdminMenu);
			if(showAdminMenu)
				adminMenuButton.OnTouched = delegate(Button x) {
					AdminMenu.Open();
				};
		}

		// Version label
		GetChildLabel("LabelVersion").NullChain(l => l.text = ProjectSettings.GetGameVersionLabel() );

		// Outside a GameScene, it force-disconnects behind a loading popup, with flags to return
		// to login and clear the token.
		GetChildButton("ButtonLogout").OnTouched = x => {
			gameClient.lastCampaignShowSeconds = 0;
			GameScene gameScene = GameController.GetCurrentScene() as GameScene;
			if (gameScene != null)
			{
				gameScene.ExitGame();
			}
			else
			{
				Traveler.Instance.ShowLoadingPopup(()=>
				{
					GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin | DisconnectionFlag.ClearToken);
				});
			}
		};

		foldButton = GetChildButton ("ButtonFold");
		// Keeps the x and y angles and sets z to 90, the angle that IntroTween rotates away from.
		foldButton.transform.localRotation = Quaternion.Euler (
			foldButton.transform.localRotation.eulerAngles.x,
			foldButton.transform.localRotation.eulerAngles.y,
			90
		);

		Button buttonChangeName = GetChildButton("ButtonChangeName");
		buttonChangeName.gameObject.SetActive(false);

		// initialize notification checkbox
		CheckBox buttonNotifications = GetChildWidget<CheckBox>("ButtonNotifications");
		if (buttonNotifications != null)
		{
			if (PSPluginController.Instance.PushController.NotificationsAlwaysEnbaled)
			{	// these games always have push notifications and therefore do not use checkbox
				buttonNotifications.SetActive(false);
			}
			else
			{	// other get notification checkbox button
				buttonNotifications.SetChecked(PSPluginController.Instance.PushController.NotificationsEnabled, true);
				// Flips the PushController setting directly instead of reading the checkbox.
				buttonNotifications.OnTouched = delegate (Button x) {
					PSPluginController.Instance.PushController.NotificationsEnabled = !PSPluginController.Instance.PushController.NotificationsEnabled;
				};
			}
		}

		Button buttonFbMatch = GetChildButton("ButtonFbMatch");
		// Uses +=, so this adds to any existing handler. Each link button is hidden when its login
		// type is the one already in use.
		buttonFbMatch.OnTouched += _ => {
			GameController.Instance.Connection.MatchFacebookAccount();
			Close();
		};
		if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.Facebook)
			buttonFbMatch.SetActive(false);

		Button buttonGPlusMatch = GetChildButton("ButtonGPlusMatch");
		buttonGPlusMatch.OnTouched += _ => {
			GameController.Instance.Connection.MatchGPlusAccount();
			Close();
		};
		if (GameController.Instance.Connection.CurrentLoginType == TalsavikConnection.LoginType.GooglePlus)
			buttonGPlusMatch.SetActive(false);

	}

	protected override void OnAwake ()
	{
		base.OnAwake ();

		optionButton = GetChildWidget<OptionButton> ("OptionButtonChangeRoom");
		// The picker stays visible only when gameClient exists and more than one host is
		// available.
		optionButton.OnPostAwake += delegate (Node n) {
			if (gameClient != null)
			{
				List<HostItem> populatedHosts = gameClient.GetAvailableHosts();
				if (populatedHosts != null && populatedHosts.Count > 1)
				{
					// Choosing the current host only shows a neutral message. Any other host
					// starts a migration, and the popup closes when the callback runs, whatever ok
					// is.
					optionButton.OnSubmit += delegate (int index, OptionButton.IOptionItem item) {

						RoomOptionItem roomOptItem = item as RoomOptionItem;

						if (roomOptItem != null)
						{
							HostItem hostItem = roomOptItem.GetValue () as HostItem;
							if(hostItem != null)
							{
								if(hostItem.IsCurrentHost())
								{
									ShowErrorMessage(
										Locales.Instance.Get ("PopupConfiguration.MigrateSameServer", hostItem.Name),
										PopupError.FeedbackType.Neutral,
										false);
								}
								else
								{
									GameController.Instance.Connection.MigrateHost(hostItem, ok => Close());
								}
							}
						}
					};

					for (int i = 0; i < populatedHosts.Count; ++i) {
						// Each entry wraps its HostItem and passes whether it is the current host.
						optionButton.Add (new RoomOptionItem() { Label = populatedHosts[i].Name, Value = populatedHosts[i] },populatedHosts[i].IsCurrentHost());
					}
				}
				else
				{
					optionButton.SetActive(false);
				}
			}
			else
			{
				optionButton.SetActive(false);
			}
		};
	}

	protected override void OnUpdate ()
	{
		base.OnUpdate ();

		// Touches are ignored whenever CheckInputs returns false.
		if (!CheckInputs ())
			return;

		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);

			if(touch.phase == TouchPhase.Ended)
			{
				// Only the first touch counts, and only when it is released; it is mapped through
				// Camera.main.
				Vector3 coords = Camera.main.ScreenToWorldPoint(touch.position);
				ConditionalClose(new Vector2(coords.x, coords.y));
			}
		}
	}

	void ConditionalClose(Vector2 point)
	{
		if (foldButton != null)
		{
			Bounds foldButtonBounds = foldButton.GetBounds();
			if (point.x < foldButtonBounds.max.x)
			{
				CheckInputs();
				Close();
			}
		}
	}

	public override void Close ()
	{
		base.Close ();
	}

	protected bool ContainsPoint(Vector2 pos)
	{
		// Only up to four overlapping colliders are collected. The result is true if this popup's
		// own Collider2D is among them.
		Collider2D[] hits = new Collider2D[4];
		Physics2D.OverlapPointNonAlloc(pos, hits);

		return hits.Any(d => GetComponent<Collider2D>() == d);
	}

	private void OnMigrationFinished(bool success)
	{
		Close ();
		if (!success)
		{
			// The localisation key itself is passed as the message text.
			ShowErrorMessage("PopupConfiguration.RoomNotAvailable", PopupError.FeedbackType.Error, true);
		}
	}

	/// <summary>
	/// Wraps a HostItem for OptionButton. GetValue returns it as object, and OnSubmit casts it
	/// back.
	/// </summary>
	private class RoomOptionItem : OptionButton.IOptionItem
	{
		public string	Label;
		public HostItem	Value;

		public string GetLabel ()
		{
			return Label;
		}

		public object GetValue ()
		{
			return Value;
		}
	}
}
