/*
 * Ask passes its arguments to Init once the current scene opens the popup. Each option button
 * closes the popup and then runs its stored action. Child widgets that are missing are skipped
 * through Map or null checks.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;

// Lets the player choose between two payment methods: "ButtonOption1"/"ButtonOption2" run their action and close;
// "LabelInfo" shows the info text and "ButtonMoreInfo" toggles the longer one in "LabelMoreInfo".
public class PopupPaymentMethod : Popup
{
	private Action onOption1;
	private Action onOption2;

	public static void Ask(string title, string option1, string option2, Action onOption1, Action onOption2, string info, string moreInfo)
	{
		Node.CurrentScene.OpenPopup<PopupPaymentMethod>(p => p.Init(title, option1, option2, onOption1, onOption2, info, moreInfo));
	}

	public void Init(string title, string option1, string option2, Action onOption1, Action onOption2, string info, string moreInfo)
	{
		this.onOption1 = onOption1;
		this.onOption2 = onOption2;
		GetChildLabel("LabelTitle").Map(l => l.text = title);
		// The handlers read the fields, not the parameters, so they run whatever action is stored
		// when touched.
		GetChildButton("ButtonOption1").Map(b => { b.SetLabel(option1); b.OnTouched = _ => Choose(this.onOption1); });
		GetChildButton("ButtonOption2").Map(b => { b.SetLabel(option2); b.OnTouched = _ => Choose(this.onOption2); });
		GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());

		tk2dTextMesh labelInfo = GetChildLabel("LabelInfo");
		if (labelInfo != null)
		{
			labelInfo.text = info;
			// A null or empty info hides the label.
			labelInfo.gameObject.SetActive(!string.IsNullOrEmpty(info));
		}
		tk2dTextMesh labelMoreInfo = GetChildLabel("LabelMoreInfo");
		if (labelMoreInfo != null)
		{
			labelMoreInfo.text = moreInfo;
			// The longer text starts hidden, and the more-info button shows only when there is
			// longer text. Each touch flips that text's visibility.
			labelMoreInfo.gameObject.SetActive(false);
			GetChildButton("ButtonMoreInfo").Map(b =>
			{
				b.gameObject.SetActive(!string.IsNullOrEmpty(moreInfo));
				b.OnTouched = _ => labelMoreInfo.gameObject.SetActive(!labelMoreInfo.gameObject.activeSelf);
			});
		}
	}

	private void Choose(Action action)
	{
		// The popup is closed before the action runs. A null action only closes it.
		Close();
		if (action != null)
		{
			action();
		}
	}
}
