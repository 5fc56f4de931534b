/*
 * On touch, toggles the full game chat. GameChat is looked up once at start, and touches do
 * nothing if it was not found.
 */
using TaldaRio;
using UnityEngine;

/// <summary>
/// Widget button chat.
/// </summary>
public class WidgetButtonChat : ChatNotificationButton
{
	protected override void OnStart()
	{
		base.OnStart();
		var chat = GetWidget<WidgetChat>("GameChat");

		OnTouched = (button) => 
        {
			if (chat != null) {
				chat.RequestToggleFullChat();
			}
		};
	}
}
