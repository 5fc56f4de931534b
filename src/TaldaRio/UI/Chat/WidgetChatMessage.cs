using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Chat
{
	/// <summary>
	/// Widget chat message.
	/// </summary>
	public class WidgetChatMessage: Node, GameObjectPool.IPooledGameObject
	{
		/// <summary>
		/// The avatar's remote sprite.
		/// </summary>
		private URLRemoteSprite chatMessageAvatar;
		/// <summary>
		/// The order of the chatAvatar's sorting layer.
		/// </summary>
		private int chatMessageAvatarOrder;
		/// <summary>
		/// The layer of the chatAvatar's sorting layer.
		/// </summary>
		private string chatMessageAvatarOrderLayer;

		/// <summary>
		/// The tk2d base sprite of the avatar's border.
		/// </summary>
		private tk2dBaseSprite chatAvatarBorderSprite;
		/// <summary>
		/// The order of the chatAvatarBorder's sorting layer.
		/// </summary>
		private int chatAvatarBorderSpriteOrder;
		/// <summary>
		/// The layer of the chatAvatarBorder's sorting layer.
		/// </summary>
		private string chatAvatarBorderSpriteLayer;

		/// <summary>
		/// The tk2d base sprite of the message's background.
		/// </summary>
		private tk2dBaseSprite chatMessageBackground;
		/// <summary>
		/// The order of the chatMessageBackground's sorting layer.
		/// </summary>
		private int chatMessageBackgroundOrder;
		/// <summary>
		/// The layer of the chatMessageBackground's sorting layer.
		/// </summary>
		private string chatMessageBackgroundOrderLayer;
		private Color chatMessageBackgroundColor;
	
		/// <summary>
		/// The tk2d text mesh of the message to be displayed.
		/// </summary>
		private tk2dTextMesh chatMessageLabel;
		/// <summary>
		/// The order of the chatMessageLabel's sorting layer.
		/// </summary>
		private int chatMessageLabelOrder;
		/// <summary>
		/// The layer of the chatMessageLabel's sorting layer.
		/// </summary>
		private string chatMessageLabelOrderLayer;
		/// <summary>
		/// The chatMessageLabel's original text.
		/// </summary>
		private string chatMessageLabelText;
		/// <summary>
		/// The chatMessageLabel's original color.
		/// </summary>
		private Color chatMessageLabelColor;


		/// <summary>
		/// The tk2d text mesh of the username label.
		/// </summary>
		private tk2dTextMesh chatUsernameLabel;
		/// <summary>
		/// The order of the chatUsernameLabel's sorting layer.
		/// </summary>
		private int chatUsernameLabelOrder;
		/// <summary>
		/// The layer of the chatUsernameLabel's sorting layer.
		/// </summary>
		private string chatUsernameLabelOrderLayer;
		/// <summary>
		/// The chatUsernameLabel's original text.
		/// </summary>
		private string chatUsernameLabelText;
		/// <summary>
		/// The chatUsernameLabel's original color.
		/// </summary>
		private Color chatUsernameLabelColor;

		/// <summary>
		/// The tk2d text mesh of the server message label (greeting etc).
		/// </summary>
		private tk2dTextMesh chatServerMessageLabel;
		/// <summary>
		/// The order of the chatServerMessageLabel's sorting layer.
		/// </summary>
		private int chatServerMessageLabelOrder;
		/// <summary>
		/// The layer of the chatServerMessageLabel's sorting layer.
		/// </summary>
		private string chatServerMessageLabelOrderLayer;
		/// <summary>
		/// The chatServerMessageLabel's original text.
		/// </summary>
		private string chatServerMessageLabelText;
		/// <summary>
		/// The chatServerMessageLabel's original color.
		/// </summary>
		private Color chatServerMessageLabelColor;

		/// <summary>
		/// The URL remote sprite for use in sprite messages.
		/// </summary>
		private URLRemoteSprite chatURLRemoteSprite;
		/// <summary>
		/// The order of the chatURLRemoteSprite's sorting layer.
		/// </summary>
		private int chatURLRemoteSpriteOrder;
		/// <summary>
		/// The layer of the chatURLRemoteSprite's sorting layer.
		/// </summary>
		private string chatURLRemoteSpriteOrderLayer;

		/// <summary>
		/// Guards SetupReferences so child lookups and default captures run once per instance.
		/// </summary>
		private bool IsSetup;

		public WidgetChatMessage()
		{
		}

		/// <summary>
		/// Captures the prefab's sorting orders, layers, texts and colors the first time the
		/// instance is requested, so OnRequested can restore them on every reuse.
		/// </summary>
		private void SetupReferences()
		{
			if(!this.IsSetup)
			{
				// The flag is set before the lookups, so the references are resolved at most once,
				// even if one of them fails.
				IsSetup = true;
				// Set the avatar data
				chatMessageAvatar = this.GetChildWidget<URLRemoteSprite>("ChatMessageAvatar");
				chatMessageAvatarOrder = this.chatMessageAvatar.GetSortingOrder();
				chatMessageAvatarOrderLayer = this.chatMessageAvatar.GetSortingLayer();

				// Set the avatar border
				chatAvatarBorderSprite = this.GetChildWidget<tk2dBaseSprite>("ChatAvatarBorderSprite");
				chatAvatarBorderSpriteOrder = this.chatAvatarBorderSprite.GetSortingOrder();
				chatAvatarBorderSpriteLayer = this.chatAvatarBorderSprite.GetSortingLayer();

				// Set the message background
				chatMessageBackground = this.GetChildWidget<tk2dBaseSprite>("ChatMessageBackground");
				chatMessageBackgroundOrder = this.chatMessageBackground.GetSortingOrder();
				chatMessageBackgroundOrderLayer = this.chatMessageBackground.GetSortingLayer();
				chatMessageBackgroundColor = chatMessageBackground.color;
				
				// Set the chat message label
				chatMessageLabel = this.GetChildWidget<tk2dTextMesh>("ChatMessageLabel");
				chatMessageLabelOrder = this.chatMessageLabel.GetSortingOrder();
				chatMessageLabelOrderLayer = this.chatMessageLabel.GetSortingLayer();
				// Original label texts are kept so a reused message starts with the prefab text,
				// not the previous message's content.
				chatMessageLabelText = chatMessageLabel.text;
				chatMessageLabelColor = chatMessageLabel.color;
				
				// Set the chat username label
				chatUsernameLabel = this.GetChildWidget<tk2dTextMesh>("ChatUsernameLabel");
				chatUsernameLabelOrder = this.chatUsernameLabel.GetSortingOrder();
				chatUsernameLabelOrderLayer = this.chatUsernameLabel.GetSortingLayer();
				chatUsernameLabelText = chatUsernameLabel.text;
				chatUsernameLabelColor = chatUsernameLabel.color;

				// Set the server message label
				chatServerMessageLabel = this.GetChildWidget<tk2dTextMesh>("ChatServerMessageLabel");
				chatServerMessageLabelOrder = this.chatServerMessageLabel.GetSortingOrder();
				chatServerMessageLabelOrderLayer = this.chatServerMessageLabel.GetSortingLayer();
				chatServerMessageLabelText = chatServerMessageLabel.text;
				chatServerMessageLabelColor = chatServerMessageLabel.color;

				//Set the URLRemoteSprite for use with sprite messages
				chatURLRemoteSprite = this.GetChildWidget<URLRemoteSprite>("ChatURLRemoteSprite");
				chatURLRemoteSpriteOrder = this.chatURLRemoteSprite.GetSortingOrder();
				chatURLRemoteSpriteOrderLayer = this.chatURLRemoteSprite.GetSortingLayer();
			}
		}

		/// <summary>
		/// Called when an instance of a WidgetChatMessage is requested from a GameObject pool.
		/// </summary>
		public virtual void OnRequested()
		{
			PSLog.L(CommonLogCategories.GameObjectPool, true)(PSLog.Format(CommonLogCategories.GameObjectPool, "Requestring new WidgetChatMessage from pool"));
			// Generate the references to the needed children objects.
			this.SetupReferences();

			//Clearing the chat avatar RemoteSprite in order to stop old queued load calls from completing to a reused chat message
			chatMessageAvatar.Clear(false, false);
			// Clears the nonce as well as the image, so a load queued for the previous owner
			// cannot land on this reused widget.
			chatMessageAvatar.ClearNounce();

			// Initialize the gameObjects.
			chatMessageAvatar.gameObject.SetSortingOrder(chatMessageAvatarOrder);
			chatMessageAvatar.gameObject.SetSortingLayer(chatMessageAvatarOrderLayer);
			chatAvatarBorderSprite.gameObject.SetSortingOrder(chatAvatarBorderSpriteOrder);
			chatAvatarBorderSprite.gameObject.SetSortingLayer(chatAvatarBorderSpriteLayer);
			chatMessageBackground.gameObject.SetSortingOrder(chatMessageBackgroundOrder);
			chatMessageBackground.gameObject.SetSortingLayer(chatMessageBackgroundOrderLayer);
			chatMessageBackground.color = chatMessageBackgroundColor;
			chatMessageLabel.gameObject.SetSortingOrder(chatMessageLabelOrder);
			chatMessageLabel.gameObject.SetSortingLayer(chatMessageLabelOrderLayer);
			chatMessageLabel.text = chatMessageLabelText;
			chatMessageLabel.color = chatMessageLabelColor;
			chatUsernameLabel.gameObject.SetSortingOrder(chatUsernameLabelOrder);
			chatUsernameLabel.gameObject.SetSortingLayer(chatUsernameLabelOrderLayer);
			chatUsernameLabel.text = chatUsernameLabelText;
			chatUsernameLabel.color = chatUsernameLabelColor;
			chatServerMessageLabel.gameObject.SetSortingOrder(chatServerMessageLabelOrder);
			chatServerMessageLabel.gameObject.SetSortingLayer(chatServerMessageLabelOrderLayer);
			chatServerMessageLabel.text = chatServerMessageLabelText;
			chatServerMessageLabel.color = chatServerMessageLabelColor;
			//Clearing the chat URL RemoteSprite in order to stop old queued load calls from completing to a reused chat message
			chatURLRemoteSprite.Clear(false, false);
			// Same reset as for the avatar, for the sprite used by image messages.
			chatURLRemoteSprite.ClearNounce();
			chatURLRemoteSprite.gameObject.SetSortingOrder(chatURLRemoteSpriteOrder);
			chatURLRemoteSprite.gameObject.SetSortingLayer(chatURLRemoteSpriteOrderLayer);

			//Make sure all children are set active true
			this.chatMessageAvatar.SetActive( true );
			this.chatMessageAvatar.SetVisible( true );
			this.chatAvatarBorderSprite.SetActive( true );
			this.chatMessageBackground.SetActive( true );
			this.chatMessageLabel.SetActive( true );
			this.chatUsernameLabel.SetActive( true );
			this.chatServerMessageLabel.SetActive( true );
			this.chatURLRemoteSprite.SetActive( true );
			this.chatURLRemoteSprite.SetVisible( true );
		}

		/// <summary>
		/// Called when returning the instance of a WidgetChatMessage to the pool.
		/// </summary>
		public virtual void OnReturned()
		{
			PSLog.L(CommonLogCategories.GameObjectPool, true)(PSLog.Format(CommonLogCategories.GameObjectPool, "Returning WidgetChatMessage to pool"));
			// Buttons attached to the avatar and background during use are removed so a reused
			// message starts with no handlers; DestroyImmediate takes effect now rather than at
			// the end of the frame.
			this.chatMessageAvatar.GetComponent<Button>().Map(DestroyImmediate);
			this.chatMessageBackground.GetComponent<Button>().Map(DestroyImmediate);
			
		}
	}
}
