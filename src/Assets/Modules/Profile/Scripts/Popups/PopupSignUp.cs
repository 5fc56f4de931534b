/*
 * Sign-up form that accepts either an email or a digits-only phone number plus a username and a
 * gender. OnStart wires the buttons and makes the two gender boxes act as a pair. It fills the
 * name from the part of the email before '@' and hides the gender boxes when
 * GameController.ExludeFromReview is true. SignUp copies the fields into this object's state, and
 * Validate decides whether the contact is a phone or an email. For a phone, the country code is
 * fetched asynchronously and prefixed before RegisterPlayer saves the values to PlayerPrefs and
 * retries the connection with the AccountKit login type.
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class PopupSignUp : Popup
{
    /// <summary>
    /// Holds an email or a digits-only phone; for a phone it is rewritten as "country-number"
    /// before being saved.
    /// </summary>
    private string emailOrPhone = string.Empty;
    private string username = string.Empty;
    private bool male;
    private bool isPhone = false;

    protected override void OnStart()
    {
        base.OnStart();

        GetChildButton("ButtonClose").OnTouched = x => Close();
        GetChildButton("ButtonCreate").OnTouched = x => SignUp();
        GetChildButton("ButtonEula").OnTouched = x => Application.OpenURL(Locales.Instance.Get("PopupSignUp.legalUrl"));
        Debug.Log(Locales.Instance.Get("PopupSignUp.legalUrl"));

        GetChildWidget<TextField>("TextFieldMail").OnDoneDelegate = x =>
        {
            var email = GetChildWidget<TextField>("TextFieldMail").GetText();
            GetChildWidget<TextField>("TextFieldName").SetText(ParseNameFromMail(email));
        };

        CheckBox cBoxFemale = GetChildWidget<CheckBox>("CheckBoxFemale");
        // Female is checked by default; each handler below unchecks the other box and checks its
        // own.
        cBoxFemale.SetChecked(true);

        CheckBox cBoxMale = GetChildWidget<CheckBox>("CheckBoxMale");

        cBoxFemale.OnTouched = x =>
        {
            cBoxMale.SetChecked(false);
            cBoxFemale.SetChecked(true);
        };

        cBoxMale.OnTouched = x =>
        {
            cBoxFemale.SetChecked(false);
            cBoxMale.SetChecked(true);
        };

        // Hidden boxes are still read in SignUp, so the value saved for gender comes from the male
        // box's current state.
        if (!ShouldShowGender())
        {
            cBoxFemale.SetActive(false);
            cBoxMale.SetActive(false);
        }
    }

    private bool ShouldShowGender()
    {
        return !(GameController.ExludeFromReview());
    }

    private void SignUp()
    {
        emailOrPhone = GetChildWidget<TextField>("TextFieldMail").GetText();
        username = GetChildWidget<TextField>("TextFieldName").GetText();
        male = GetChildWidget<CheckBox>("CheckBoxMale").IsChecked();

        if (Validate())
        {
            BeforeRegisterPlayer();
        }
    }

    private bool Validate()
    {
        // Reset on every attempt so a phone result from an earlier try does not carry over.
        isPhone = false;

        // Digits-only input skips the email check entirely; "5551234" counts as a phone, while
        // "+5551234" does not (the plus is not a digit) and must pass the email pattern instead.
        if (LooksLikePhone())
        {
            isPhone = true;
        }
        else if (!ValidateMail())
        {
            OpenErrorPopup(Locales.Instance.Get("SignUpErrors.mail"));
            return false;
        }

        // Reached only when the contact is accepted, so the contact error takes priority over the
        // name error.
        if (!ValidateUsername())
        {
            OpenErrorPopup(Locales.Instance.Get("SignUpErrors.name"));
            return false;
        }

        return true;
    }

    private bool LooksLikePhone()
    {
        // Empty input is not a phone; Char.IsDigit also accepts non-ASCII decimal digits.
        return emailOrPhone.Length > 0 && emailOrPhone.All(c => Char.IsDigit(c));
    }

    private void BeforeRegisterPlayer()
    {
        // The popup is opened under the name "PopupSignupLoading" so that CloseLoadingPopup can
        // close this exact instance later.
        OpenPopup<PopupLoading>((PopupLoading popup) =>
        {
            popup.SetText(Locales.Instance.Get("PopupSignUp.feedback"), String.Empty);
        }, null, "PopupSignupLoading");

        if (isPhone)
        {
            Debug.Log("################## isPhone!");
            PhoneUtils.GetUsersCountryCode((string error, string countryCode) =>
            {
                // On failure an error is shown and the loading popup is closed; nothing is saved
                // and no retry starts.
                if (!String.IsNullOrEmpty(error))
                {
                    OpenErrorPopup(Locales.Instance.Get("PopupLoading.connecting"));
                    CloseLoadingPopup();
                    return;
                }

                Debug.Log("################## emailOrPhone: " + emailOrPhone);
                // E.g. country code "34" and input "600111222" become "34-600111222".
                emailOrPhone = string.Format("{0}-{1}", countryCode, emailOrPhone);
                Debug.Log("################## emailOrPhone: " + emailOrPhone);

                RegisterPlayer();
                return;
            });
        }
        else
        {
            RegisterPlayer();
            
        }
                
    }


	private void RegisterPlayer(){
		// All four values are stored before the connection retry is started.
		PlayerPrefs.SetString("savedEmailOrPhone", emailOrPhone);
        Debug.Log("################## saved emailOrPhone: " + emailOrPhone);
		PlayerPrefs.SetInt("savedMale", male ? 1 : 0);
		PlayerPrefs.SetInt("savedIsPhone", isPhone ? 1 : 0);
		PlayerPrefs.SetString("savedUsername", username);
        GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.AccountKit);
        // Closed as soon as Retry returns; this method does not wait for the login result.
        CloseLoadingPopup();
	}

    private void CloseLoadingPopup()
    {
        ClosePopup<PopupLoading>("PopupSignupLoading");
    }

    private bool ValidateMail()
    {
        // The pattern is not anchored, so it only has to occur somewhere inside the input for the
        // whole input to pass.
        Regex regex = new Regex(@"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}");
        return regex.IsMatch(emailOrPhone);
    }

    private bool ValidateUsername()
    {
        // Requires at least two characters.
        return username.Length > 1;
    }

    private static string ParseNameFromMail(string email)
    {
        if (!email.Contains('@')) return string.Empty;

        return email.Substring(0, email.IndexOf('@'));
    }

    private static void ClearFields(params TextField[] fields)
    {
        foreach (var field in fields)
        {
            field.Clear();
        }
    }

    private void OpenErrorPopup(string errMsg)
    {
        // No feedback type is set here, unlike the other error popups in this document.
        OpenPopup<PopupError>(p =>
        {
            p.SetText(errMsg);
        });
    }

}
