/*
 * A list entry for one invite provider that turns a touch on its scroll-bar button into an
 * OnTouched event carrying the provider id. OnAwake caches the child icon and label and subscribes
 * to the ButtonScrollBar; Init must then set the id before any touch is forwarded.
 */
using System;
using UnityEngine;
using TaldaRio;

public class SmartInvitesProviderButton : Node
{
	public string ProviderId { get; private set; }

	private Action<string> onTouched;
	private tk2dSprite providerIconSprite;
	private LocalizedLabel providerNameLabel;
	private ButtonScrollBar buttonScrollbar;

	public event Action<string> OnTouched
	{
		add { onTouched += value; }
		remove { onTouched -= value; }
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		this.providerIconSprite = GetChildSprite("ProviderIconSprite");
		this.providerNameLabel = GetChildWidget<LocalizedLabel>("ProviderNameLabel");
		this.buttonScrollbar = GetComponent<ButtonScrollBar>();
		this.buttonScrollbar.OnTouched += this.OnTouchedInternal;
	}

	public void Init(string providerId)
	{
		this.ProviderId = providerId;
		// The one provider id is used as the sprite name, the locale key and the label text.
		this.providerIconSprite.SetSprite(providerId);
		this.providerNameLabel.LocaleKey = providerId;
		this.providerNameLabel.SetLabelText(providerId);
	}

	private void OnTouchedInternal(Button button)
	{
		// With no subscribers the delegate is null, so the touch is dropped.
		if (this.onTouched != null)
		{
			this.onTouched.Invoke(this.ProviderId);
		}
	}
}
