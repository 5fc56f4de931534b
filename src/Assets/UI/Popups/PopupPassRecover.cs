/*
 * Password recovery form. The send button reads the email field and checks it against a pattern. A
 * valid address goes to TalsavikAuthentication.Recover, and an invalid one shows a localized mail
 * error. On success, a neutral message popup opens and this form closes. On failure, an error
 * popup shows the text for the error's locale key and the form closes.
 */
using UnityEngine;
using TaldaRio;

public class PopupPassRecover : Popup
{
    private string email;

    public PopupPassRecover()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();

        GetChildButton("ButtonClose").OnTouched = (widget) =>
        {
            this.Close();

        };

        GetChildButton("ButtonSend").OnTouched = (widget) =>
        {
            this.PassRecover();

        };
    }

    private void PassRecover()
    {
        this.email = this.GetChildWidget<TextField>("TextFieldEmail").GetText();

        if (this.ValidateMail())
        {
            this.RequestPasswordRecoveryMail();
            return;
        } 
        
        this.OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.mail"));
    }

    private void RequestPasswordRecoveryMail()
    {
        TalsavikAuthentication.Recover(this.email, delegate
                {
                    UnityEngine.Debug.Log("Recovery OK");
                    // The form closes inside the message popup's setup callback, so it stays open
                    // until the message is configured.
                    this.OpenPopup<PopupError>((x) => {
                        x.SetText (Locales.GetInstance().Get("PopupPassRecover.message"));
                        x.SetFeedback (PopupError.FeedbackType.Neutral);
                        this.Close ();
                    });
                },
            delegate (TalsavikCredentials.Error error)
                {
                    UnityEngine.Debug.Log("Registration ERROR. <code:" + error + ">");
                    this.OpenErrorPopup(Locales.Instance.Get(error.GetLocaleKey()));

                    this.Close();
                });
    }

    private bool ValidateMail()
    {
        return new System.Text.RegularExpressions.Regex("[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,4}").IsMatch(this.email);
    }

    private void OpenErrorPopup(string errMsg)
    {
        this.OpenPopup<PopupError>(p =>
        {
            p.SetText(errMsg);
        });
    }
}
