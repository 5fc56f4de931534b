/*
 * Shows a per-turn countdown as a shrinking bar, a tip piece that rides the bar's end, and a
 * whole-second label, placed at one of the table seats. OnStart caches the parts, records the
 * bar's full x scale and hides the timer. StartCountdown then sets the duration, shows everything
 * and moves the timer to the seat. Each active update shrinks the bar continuously and ticks the
 * label once per accumulated second, and StopCountdown hides it and restores the full bar.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TaldaRio;

public class TimerMecha: Node
{
	public List<Transform> TimerPositions;
#region private fields

	tk2dSprite mecha;
	tk2dTextMesh timerLabel;
	Transform timer;
	Transform animatedMecha;
	Bounds animatedMechaBounds;
	
	float mechaSeconds;
	float turnDuration;
	float remainingSeconds;

	float counterTime;
	float originalXScale;

	bool timerActive;
#endregion

	protected override void OnStart()
	{
		base.OnStart();
		timer = GetTransform("TimerMecha");
		mecha = GetChildSprite("Mecha");
		animatedMecha = GetChildTransform("AnimatedMecha");
		timerLabel = GetChildLabel("TimerLabel");

		// The full-length x scale that the bar is scaled against as time runs out.
		originalXScale = mecha.scale.x;

		// The tip piece's mesh size is read once and used for every later tip placement.
		animatedMechaBounds = animatedMecha.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
		MoveAnimatedMechaToMechaTip();
		gameObject.SetActive(false);	

		GameController.RegisterUpdateCallback(this);
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// Once remainingSeconds reaches 0 the update does nothing more, though timerActive stays
		// true until StopCountdown.
		if (timerActive && remainingSeconds > 0)
		{
			counterTime += Time.deltaTime;
			mechaSeconds -= Time.deltaTime;

			// At most one second is ticked per frame; any surplus stays in counterTime and is
			// ticked on following frames.
			if (counterTime >= 1)
			{
				UpdateLabelTimer();
			}
			UpdateMecha();
		}
	}

	public void UpdateLabelTimer()
	{
		counterTime --;
		remainingSeconds --;
		timerLabel.text = remainingSeconds.ToString();
	}

	public void UpdateMecha()
	{
		if(remainingSeconds < 1){
			mecha.gameObject.SetActive(false);
			animatedMecha.gameObject.SetActive(false);
			return;
		}
		// Bar length is the remaining fraction of the turn, e.g. a 20-second turn with 15 seconds
		// left gives 0.75 of the original scale.
		mecha.scale = new Vector3 {x = mechaSeconds * originalXScale / turnDuration, y = 1, z = 1};
		MoveAnimatedMechaToMechaTip();
	}

	public virtual void StartCountdown(float turnDuration, int tablePosition)
	{
		this.turnDuration = turnDuration;
		mechaSeconds = this.turnDuration;
		// Convert.ToInt32 rounds to the nearest whole number, with halves going to the even one,
		// so 20.6 shows 21 and 20.5 shows 20.
		remainingSeconds = Convert.ToInt32(turnDuration);
		counterTime = 0;
		timerActive = true;

		timerLabel.text = remainingSeconds.ToString();

		gameObject.SetActive(true);
		mecha.gameObject.SetActive(true);
		animatedMecha.gameObject.SetActive(true);	

		PrepareTransform(tablePosition);
	}

	public virtual void StopCountdown()
	{
		remainingSeconds = 30;
		counterTime = 0;
		timerActive = false;

		mecha.scale = new Vector3 {x = originalXScale, y = 1, z = 1};
		mecha.gameObject.SetActive(false);
		animatedMecha.gameObject.SetActive(false);	
		gameObject.SetActive(false);
	}

	void MoveAnimatedMechaToMechaTip()
	{
		Bounds bounds = mecha.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
		// The tip sits at the bar mesh's width minus 40% of its own width, e.g. widths 10 and 2
		// give x = 9.2.
		animatedMecha.localPosition = new Vector2 {x = bounds.size.x - animatedMechaBounds.size.x * 0.4f, y = 0};
	}

	void PrepareTransform(int tablePosition)
	{
		// tablePosition must be a valid index into TimerPositions; it is used here before any seat
		// fallback.
		timer.parent = TimerPositions[tablePosition];
		// The world z is read after the reparenting and kept as the local z, while x and y snap to
		// the seat's origin.
		timer.localPosition = new Vector3 {x = 0, y = 0, z = timer.position.z};
		Rotate(GetTimerRotation(tablePosition), GetTimerLabelOffset(tablePosition));
	}

	static Quaternion GetTimerRotation(int tablePosition)
	{
		// Seats 0 to 3 each have their own rotation; any other value gets no rotation.
		switch(tablePosition)
		{
			case 0:
			return Quaternion.Euler(0, 0, 0);

			case 1:
			return Quaternion.Euler(0, 180, 270);

			case 2:
			return Quaternion.Euler(0, 180, 180);

			case 3:
			return Quaternion.Euler(-180, -180, 90);

			default:
			return Quaternion.Euler(0, 0, 0);
		}
	}

	static Vector3 GetTimerLabelOffset(int tablePosition)
	{
		// Per-seat label offsets; unknown seats get no offset.
		switch(tablePosition)
		{
			case 0:
			return new Vector3(0, -3, 0);

			case 1:
			return new Vector3(3, 0.5f, 0);

			case 2:
			return new Vector3(0, 3, 0);

			case 3:
			return new Vector3(3, 0.5f, 0);

			default:
			return new Vector3(0, 0, 0);
		}
	}

	void Rotate(Quaternion rotation, Vector3 labelOffset)
	{
		timer.rotation = rotation;
		// The label's world rotation is reset after the timer turns, so its text keeps the same
		// upright orientation at every seat.
		timerLabel.transform.rotation = Quaternion.Euler(0, 0, 0);
		timerLabel.transform.localPosition = labelOffset;
	}
}
