/*
 * Init sets Closable to false and wires two buttons: retry runs the supplied callback and then
 * closes the popup, and exit quits through GameController.AppExit.
 */
using System;
using TaldaRio;
using UnityEngine;

public class PopupMaintenance : Popup
{
    public PopupMaintenance()
    {
    }

    public void Init(Action retry)
    {
        Closable = false;

        var buttonRetry = GetChildButton("ButtonRetry");

        buttonRetry.OnTouched = (x) =>
        {
            retry();
            Close();
        };

        var buttonExit = GetChildButton("ButtonExit");

        buttonExit.OnTouched = (x) =>
        {
            GameController.AppExit();
        };
    }
}
