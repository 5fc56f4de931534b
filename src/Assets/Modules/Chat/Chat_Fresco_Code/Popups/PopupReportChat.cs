/*
 * Builds a chat-report popup from the scene's chat log and sends it as a lobby report. Init copies
 * every queued WidgetChat message into the transcript label and collects each distinct sender. It
 * then sizes the scroll range from the text height. Pressing Yes checks that the user's message
 * has 1 to 180 characters, appends a name=id list of the senders to the transcript and sends both
 * through gameClient.SendLobbyReport. A feedback popup then opens and this one closes. OnUpdate
 * refreshes the character counter every frame.
 */
using System;
using UnityEngine;
using TaldaRio;
using System.Collections.Generic;
using TaldaRio.Extensions;

public class PopupReportChat : Popup
{
    /// <summary>
    /// Holds the transcript shown to the user; on a successful Yes the sender list is appended to
    /// this same text, and the whole text is what gets sent.
    /// </summary>
    private tk2dTextMesh chatBoxText;
    private tk2dTextMesh userMessage;
    private ScrollZone scrollZone;
    private tk2dTextMesh maxChars;

    public void Init()
    {
        chatBoxText = GetChildLabel("LabelMessages");
        userMessage = GetChildLabel("LabelUserMessage");
        maxChars = GetChildLabel("LabelMaxCharacters");

        Button b = GetChildButton("ButtonClose");
        if (b)
        {
            b.OnTouched = (Button _) => Close();
        }

        Button b2 = GetChildButton("ButtonNo");
        if (b2)
        {
            b2.OnTouched = (Button _) => Close();
        }

        // If no WidgetChat exists in the scene, the transcript and the sender lists stay empty.
        WidgetChat chat = FindObjectOfType<WidgetChat>();
        List<long> conversationUserIds = new List<long>();
        List<string> conversationUserNames = new List<string>();
        if (chat)
        {
            foreach (WidgetChat.LoggedChatMessage m in chat.queuedMessages)
            {
                chatBoxText.text += m.SenderName + ":" + m.Message + "\n";
                // Senders are deduplicated by ID, and names are added in step with IDs, so index i
                // in both lists describes the same sender; the first name seen for an ID is the
                // one kept.
                if (!conversationUserIds.Contains(m.SenderID))
                {
                    conversationUserIds.Add(m.SenderID);
                    conversationUserNames.Add(m.SenderName);
                }
            }
        }

        // Must run after the transcript is filled, because the scroll limits are computed from the
        // finished text's height.
        InitScroll();

        Button bYes = GetChildButton("ButtonYes");
        if (bYes)
        {
            bYes.OnTouched = (Button _) =>
            {
                if (userMessage.text.Length > 0)
                {
                    // The same 180 limit is shown by the counter in OnUpdate; a 181-character
                    // message opens an error and leaves this popup open for editing.
                    if (userMessage.text.Length > 180)
                    {
                        OpenPopup<PopupError>(p =>
                        {
                            p.SetText(Locales.Instance.Get("PopupReportChat.messageTooLarge"));
                            p.SetFeedback(PopupError.FeedbackType.Neutral);
                        });
                        return;
                    }

                    // Appended only after validation passes, so a rejected attempt does not add
                    // the sender list twice.
                    chatBoxText.text += "\n----------------------------\n\n";
                    for (int i = 0; i < conversationUserIds.Count; i++)
                    {
                        chatBoxText.text += conversationUserNames[i] + "=" + conversationUserIds[i] + "\n";
                    }

                    gameClient.SendLobbyReport(userMessage.text, chatBoxText.text);

                    OpenPopup<PopupError>(p =>
                    {
                        p.SetText(Locales.Instance.Get("PopupReportChat.success"));
                        p.SetFeedback(PopupError.FeedbackType.Ok);
                    });
                    Close();
                }
                else
                {
                    OpenPopup<PopupError>(p =>
                    {
                        p.SetText(Locales.Instance.Get("PopupReportChat.messageEmpty"));
                        p.SetFeedback(PopupError.FeedbackType.Neutral);
                    });
                }
            };
        }
    }

    /// <summary>
    /// Starts 1000 units below and springs to the origin over one second.
    /// </summary>
    public override void IntroTween()
    {
        transform.position = new Vector3(0, -1000, 0);

        var actionMove = new NodeActionMoveTo(1f, Vector2.zero, false, new Interpolator.ElasticOut(0.6f));
        RunAction(actionMove);
    }

    public override void OutroTween()
    {
        // The move runs first and the destroy runs after it in sequence, so the object stays alive
        // until the slide-out finishes.
        var action1 = new NodeActionMoveTo(0.5f, new Vector2(0, -1000), false, new Interpolator.ElasticIn(0.6f));
        var action2 = new NodeActionInvoke(() => Destroy(gameObject));

        var actionSequence = new NodeActionSequence(action1, action2);
        RunAction(actionSequence);
    }

    private void InitScroll()
    {
        scrollZone = GetChildWidget<ScrollZone>("ScrollZone");
        scrollZone.OnScrolled += OnScrollVertical;

        float chatBoxTextScrollSize;
        Bounds estimatedTextBounds = chatBoxText.GetEstimatedMeshBoundsForString(chatBoxText.text);
        chatBoxTextScrollSize = estimatedTextBounds.size.y;

        float chatBoxYScrollSize = GetChildGameObject("ChatBox").GetBounds().size.y;

        scrollZone.UseMaxBounds = true;
        scrollZone.ScrollLimitsY.x = 0;
        scrollZone.ScrollLimitsY.y = chatBoxTextScrollSize;
        scrollZone.ScrollLimitsSpringDistance = new Vector2(0, 5);

        // With text shorter than the box nothing scrolls; otherwise the range is the overflow,
        // e.g. text 300 high in a 200-high box allows 100 units of scrolling.
        if (chatBoxTextScrollSize < chatBoxYScrollSize)
        {
            scrollZone.ScrollLimitsY.x = 0;
            scrollZone.ScrollLimitsY.y = 0;
            scrollZone.ScrollLimitsSpringDistance = new Vector2(0, 0);
        }
        else
        {
            scrollZone.ScrollLimitsY.x = 0;
            scrollZone.ScrollLimitsY.y = chatBoxTextScrollSize - chatBoxYScrollSize;
            scrollZone.ScrollLimitsSpringDistance = new Vector2(0, 5);
        }

        scrollZone.ScrollPosition = scrollZone.InitialPosition;
    }

    private void OnScrollVertical(ScrollZone scroll)
    {
        // Moves the scroll zone's own transform so its vertical position follows the scroll
        // offset.
        var position = scrollZone.transform.localPosition;
        position.y = scroll.ScrollPosition.y;

        scrollZone.transform.localPosition = position;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Shows the current length against the limit, e.g. "42/180".
        maxChars.text = userMessage.text.Length + "/" + 180;
    }
}
