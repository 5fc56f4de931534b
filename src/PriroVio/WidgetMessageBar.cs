using System;
using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
	// One inbox message row: title, text and an unread mark; touching the row views the message, "ButtonDelete" deletes it
	// (removed first, so that what its OnDelete removes in turn, e.g. a rejected gift, is not removed twice).
	public class WidgetMessageBar : Button
	{
		public Action<WidgetMessageBar> OnMessageViewed;

		private InboxController.InboxMessage message;

		public void SetMessage(InboxController.InboxMessage message)
		{
			if (this.message != null && this.message.MsgWidget == this)
			{
				this.message.MsgWidget = null;
			}
			this.message = message;
			message.MsgWidget = this;

			GetChildLabel("LabelTitle").Map(l => l.text = message.MessageData.GetTitle());
			GetChildLabel("LabelMessage").Map(l => l.text = message.MessageData.GetMessage());
			GetChildButton("ButtonDelete").Map(b =>
			{
				b.gameObject.SetActive(message.MessageData.CanBeDeleted());
				b.OnTouched = _ =>
				{
					if (PSPluginController.Instance.InboxController.RemoveMessage(message.MessageData.GetId()))
						message.MessageData.OnDelete();
				};
			});
			OnTouched = _ => View();
			UpdateUnread();
		}

		public void UpdateUnread()
		{
			GetChildGameObject("SpriteUnread").Map(go => go.SetActive(message != null && message.Unread));
		}

		private void View()
		{
			message.ViewMessage();
			if (OnMessageViewed != null)
			{
				OnMessageViewed(this);
			}
		}

		protected override void OnDie()
		{
			if (message != null && message.MsgWidget == this)
			{
				message.MsgWidget = null;
			}
			base.OnDie();
		}
	}
}
