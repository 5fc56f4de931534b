/*
 * Runs a non-closable loading popup that keeps the scene's IsLoadingPopupOpen flag in step with
 * its lifetime and lets callers change its main and optional text.
 */
using TaldaRio;
using UnityEngine;

public class PopupLoading : Popup
{
	tk2dTextMesh labelText;
	tk2dTextMesh labelOptionalMessage;
	
	protected override void OnAwake()
	{
		base.OnAwake();

		labelText            = GetChildLabel("LabelText");
		labelOptionalMessage = GetChildLabel("LabelOptionalMessage");

		Closable = false;

		if(Node.CurrentScene != null)
			Node.CurrentScene.IsLoadingPopupOpen = true;
	}

	protected override void OnDie()
	{
		base.OnDie();

		// Rather than simply clearing the flag, this recomputes it, so it stays true while another
		// loading popup is still open.
		if(Node.CurrentScene != null)
			Node.CurrentScene.IsLoadingPopupOpen = this.IsPopupOpen<PopupLoading>();
	}

	public void SetText(string text, string optionalMessage = "")
	{
		labelText.text = text;
		SetOptionalMessage(optionalMessage);
	}

	public void SetDim(bool applyDim)
	{
		this.applyDim = applyDim;
	}

	public void SetOptionalMessage(string text)
	{
		labelOptionalMessage.text = text;
	}
}
