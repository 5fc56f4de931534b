using System.Collections;
using TaldaRio;

namespace PriroVio
{
	// Inbox message of a pending gift: viewing it asks to accept the gift, processing it accepts it.
	public class GiftMessage : InboxController.IInboxMessageData
	{
		public Gift Gift { get; private set; }
		private InboxController.InboxMessage message;

		public GiftMessage(Gift gift)
		{
			Gift = gift;
		}

		public GiftMessage(Hashtable hash) : this(new Gift(hash))
		{
		}

		public void Init(InboxController.InboxMessage message)
		{
			this.message = message;
		}

		public string GetMessage() { return Gift.GetLocalDescription(); }
		public string GetTitle() { return Gift.GetLocalTitle(); }
		public bool ProcessOnNotifation() { return false; }
		public InboxController.MessageType GetMessageType() { return InboxController.MessageType.Gift; }
		public string GetId() { return "GIFT:" + Gift.GetId(); }

		public bool Expired()
		{
			long expiration = Gift.GetExpirationDate();
			return expiration > 0 && expiration < TimeUtils.CurrentTimeMillis();
		}

		public void OnNotify()
		{
			if (message != null)
				message.ShowNotification = !Gift.IsAutoAccept();
		}

		// A gift left in the inbox is declined when its message is deleted.
		public void OnDelete()
		{
			if (!Gift.IsUsed)
				Gift.Reject();
		}

		public bool CanBeDeleted() { return true; }

		public bool ViewMessage()
		{
			if (Gift.IsUsed || Expired())
				return false;
			Gift.AcceptWithDialog();
			return true;
		}

		public bool ProcessMessage()
		{
			if (!CanBeProcessed())
				return false;
			Gift.Accept();
			return true;
		}

		public bool CanBeProcessed() { return !Gift.IsUsed && !Expired(); }
		public bool IsValid() { return Gift.GetId() >= 0 && !Expired(); }
		public bool IsPersistent() { return true; }
		// Pending gifts come again from the server on every login.
		public bool ShouldSerializeToDisk() { return false; }
		public Hashtable ToHash() { return Gift.ToHash(); }
	}
}
