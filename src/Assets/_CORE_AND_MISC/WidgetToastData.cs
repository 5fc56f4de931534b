/*
 * Holds the data classes for toasts. The base class carries a display delay (3 by default) and an
 * optional dismiss callback. Subclasses add an achievement, a typed message with an icon name and
 * scale, or a friend's id and nickname. WidgetToast chooses its layout by which exact subclass it
 * receives.
 */
using TaldaRio;
using UnityEngine;

public class WidgetToastData
{
    public WidgetToast.OnManualDismissDelegate OnManualDismiss;
    public float Delay = 3f;

    public WidgetToastData(float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null)
    {
        Delay = delay;
        OnManualDismiss = onManualDismiss;
    }
}

public class AchievementToastData : WidgetToastData
{
    public Achievement Achievement;

    public AchievementToastData(Achievement achievement, float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) :
        base(delay, onManualDismiss)
    {
        Achievement = achievement;
    }
}

public class MessageToastData : WidgetToastData
{
    public enum MessageType
    {
        Chat,
        Info,
        Warning,
        Error,
        Gift
    };

    public MessageType Type;
    public string Title;
    public string Message;
    /// <summary>
    /// Prefix that the constructor completes per message type; for example, Warning yields
    /// "ico-cuidado".
    /// </summary>
    public string IconName = "ico-";
    /// <summary>
    /// Stays at one except for Warning and Error, which double it to 2.
    /// </summary>
    public Vector2 IconScale = Vector2.one;

    public MessageToastData(MessageType messageType, string title, string message, float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss =  null) : 
        base (delay, onManualDismiss)
    {
        Type = messageType;
        Title = title;
        Message = message;

        // Each of the five message types appends its own suffix to the "ico-" prefix.
        switch (Type)
        {
            case MessageType.Chat:
                IconName += "chat";
                break;
            case MessageType.Info:
                IconName += "info";
                break;
            case MessageType.Warning:
                IconName += "cuidado";
                IconScale = new Vector2(2f, 2f);
                break;
            case MessageType.Error:
                IconName += "peligro";
                IconScale = new Vector2(2f, 2f);
                break;
            case MessageType.Gift:
                IconName += "regalo";
                break;
        }
    }
};

public class FriendToastData : WidgetToastData
{
    public long friendId;
    public string friendNickname;

    public FriendToastData(long id, string name, float delay = 3f, WidgetToast.OnManualDismissDelegate onManualDismiss = null) :
        base(delay, onManualDismiss)
    {
        friendId = id;
        friendNickname = name;

        OnManualDismiss = onManualDismiss;
    }
}
