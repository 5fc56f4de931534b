/*
 * Rules popup with a close button and a report button that leads to the chat-report popup.
 * Reporting opens PopupReportChat and calls its Init only when the scene's chat has queued
 * messages. Otherwise it shows an "empty chat" error.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;


public class PopupRules : Popup
{
    public void Init()
    {
		Button b = GetChildButton ("ButtonClose");
		if (b) {
			b.OnTouched = (Button _) => Close();
		}

        Button bReport = GetChildButton("ButtonReport");
        // Looked up once here and captured by the handler; if no chat existed at Init, every
        // report press shows the empty-chat error.
        WidgetChat chat = FindObjectOfType<WidgetChat>();
        if (bReport)
        {
            bReport.OnTouched = (Button _) =>
            {
                if (chat && chat.queuedMessages.Count > 0)
                {
                    OpenPopup<PopupReportChat>(p => p.Init());
                    Close();
                }
                else
                {
                    OpenPopup<PopupError>(p =>
                        {
                            p.SetText(Locales.Instance.Get("PopupRules.emptyChat"));
                            p.SetFeedback(PopupError.FeedbackType.Neutral);
                        });
                }
            };
        }
    }
}
