/*
 * Lets the player log in with an email address or a phone number and remembers the last one used.
 * On start the field is filled from PlayerPrefs, with a saved phone shown without its country
 * prefix. On login the input is checked as a phone number first, then as an email, and anything
 * else shows an error popup. Valid input opens a loading popup. A phone number first gets the
 * user's country code through an asynchronous lookup. LoginPlayer then saves the value and asks
 * the connection to retry with the AccountKit login type.
 */
using UnityEngine;
using System.Linq;
using TaldaRio;
using System;

public class PopupLogin : Popup
{
	private bool isPhone = false;

	private string emailOrPhone = string.Empty;

	protected override void OnStart()
	{
		base.OnStart();

		this.SetInitialFieldValue();

		GetChildButton("ButtonClose").OnTouched = (widget) => {
			this.Close();
		};

		GetChildButton("ButtonLogin").OnTouched = (widget) => {
			this.Login();
		};

		Closable = false;
	}

	private void SetInitialFieldValue()
	{
		this.MakeInitialFieldValue();
		this.GetChildWidget<TextField>("TextFieldMail").SetText(this.emailOrPhone);
	}

	private void MakeInitialFieldValue()
	{
		this.emailOrPhone = PlayerPrefs.GetString("savedEmailOrPhone", string.Empty);

		// Saved phones have the form "code-number", so "34-600123456" fails the mail check and
		// becomes "600123456"; an email containing a dash passes ValidateMail and is kept whole.
		if (this.IsNotEmpty() && this.emailOrPhone.Contains("-") && !this.ValidateMail())
		{
			this.emailOrPhone = this.emailOrPhone.Split('-')[1];
		}
	}

	private bool IsNotEmpty()
	{
		return !string.IsNullOrEmpty(this.emailOrPhone);
	}

	private void Login()
	{
		emailOrPhone = this.GetChildWidget<TextField>("TextFieldMail").GetText(); 
		this.isPhone = false;
		// Only an all-digit string counts as a phone, so "+34600123456" falls through to the mail
		// check and fails.
		if (this.LooksLikePhone())
		{
			this.isPhone = true;
			this.BeforeLoginPlayer();
			return;
		} 

		if (this.ValidateMail())
		{
			this.BeforeLoginPlayer();
			return;
		}
		
		this.OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.badLogin"));
	}

	private bool LooksLikePhone()
	{
		// The length check is needed because All returns true on an empty sequence.
		return this.emailOrPhone.Length > 0 && this.emailOrPhone.All(c => Char.IsDigit(c));
	}

	private void BeforeLoginPlayer()
	{
		this.OpenPopupUnique<PopupLoading>((popup) => 
        {
			popup.SetText(Locales.GetInstance().Get("PopupLoading.connecting"), string.Empty);
		}, null, "PopupLoginLoading");
		if (this.isPhone)
		{
			// The loading popup stays open until this callback runs; both branches close it, the
			// success branch through LoginPlayer.
			PhoneUtils.GetUsersCountryCode((string error, string countryCode) =>
			{
				if (!string.IsNullOrEmpty(error))
				{
					this.OpenErrorPopup(Locales.GetInstance().Get("PopupLoading.connecting"));
					this.CloseLoadingPopup();
				}
				else
				{
					// With countryCode "34" and input "600123456" this stores "34-600123456",
					// which MakeInitialFieldValue later splits back.
					this.emailOrPhone = string.Format("{0}-{1}", countryCode, this.emailOrPhone);

					this.LoginPlayer();
				}
			});
		}
		else
		{
			this.LoginPlayer();
		}
	}

	private void LoginPlayer()
	{
		// Both prefs are written before Retry is called.
		PlayerPrefs.SetString("savedEmailOrPhone", this.emailOrPhone);
		PlayerPrefs.SetInt("savedIsPhone", this.isPhone ? 1 : 0);
		GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.AccountKit);

        this.CloseLoadingPopup();
	}

	private bool ValidateMail()
	{
		// The pattern is unanchored, so any substring that looks like an address makes the whole
		// input pass.
		return new System.Text.RegularExpressions.Regex("[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,4}").IsMatch(this.emailOrPhone);
	}

    private void CloseLoadingPopup()
    {
        this.ClosePopup<PopupLoading>("PopupLoginLoading");
    }

	private void OpenErrorPopup(string errMsg)
	{
		this.OpenPopup<PopupError>((p) => {
			p.SetText(errMsg);
		});
	}

	private void OpenPasswordErrorPopup(string errMsg)
	{
		this.OpenPopup<PopupPasswordError>((p) => {
			p.SetText(errMsg);
		});
	}
}
