/*
 * Shows a popup with a title, a description, and one or two buttons, and can relabel the accept
 * and cancel buttons from locale keys. OnAwake must run first. It finds the three child buttons
 * and makes each one close the popup. Init relies on those fields, fills in the labels, and passes
 * the button count to ShowButtons.
 */
using System;
using UnityEngine;

public class PopupGeneric : TaldaRio.Popup
{
    public enum ResultCode
    {
        Accept,
        Cancel,
        Close,
    }

    [NonSerialized]
    public TaldaRio.Button buttonClose = null;
    [NonSerialized]
    public TaldaRio.Button buttonAccept = null;
    [NonSerialized]
    public TaldaRio.Button buttonCancel = null;

    protected override void OnAwake()
    {
        base.OnAwake();

        // Sets the base popup's Closable flag to false. Each of the three buttons wired below
        // still calls Close, whichever one is pressed.
        this.Closable = false;

        this.buttonClose = this.GetChildButton("ButtonClose");
        this.buttonClose.OnTouched += (TaldaRio.Button Button) =>
        {
            this.Close();
        };
        this.buttonAccept = this.GetChildButton("ButtonAccept");
        this.buttonAccept.OnTouched += (TaldaRio.Button Button) =>
        {
            this.Close();
        };
        this.buttonCancel = this.GetChildButton("ButtonCancel");
        this.buttonCancel.OnTouched += (TaldaRio.Button Button) =>
        {
            this.Close();
        };
    }

    public void Init(string title, string desc, int numButtons, string acceptKey = null, string cancelKey = null)
    {
        this.GetChildLabel("LabelTitle").text = title;
        this.GetChildLabel("LabelDesc").text = desc;

        if (!String.IsNullOrEmpty(acceptKey))
        {
            var label = this.buttonAccept.GetChildLabel("LabelAccept");
            label.text = TaldaRio.Locales.GetInstance().Get(acceptKey, new object[0]);

            // When custom text is set, any LocalizedLabel on that label is destroyed with no
            // delay. The cancel label below gets the same handling.
            var localizedLabel = label.GetComponent<LocalizedLabel>();
            if (localizedLabel != null)
                TaldaRio.Utils.DestroyObj(localizedLabel, 0f);
        }

        if (!String.IsNullOrEmpty(cancelKey))
        {
            var label = this.buttonCancel.GetChildLabel("LabelCancel");
            label.text = TaldaRio.Locales.GetInstance().Get(cancelKey, new object[0]);

            var localizedLabel = label.GetComponent<LocalizedLabel>();
            if (localizedLabel != null)
                TaldaRio.Utils.DestroyObj(localizedLabel, 0f);
        }

        this.ShowButtons(numButtons);
    }

    private void ShowButtons(int numButtons)
    {
        // With 1, the close and accept buttons are shown and cancel is hidden. With 2, all three
        // are shown. Any negative count hides all three.
        this.buttonClose.gameObject.SetActive(numButtons >= 0);
        this.buttonAccept.gameObject.SetActive(numButtons >= 0);
        this.buttonCancel.gameObject.SetActive(numButtons > 1);

        if (numButtons > 1)
        {
            // Find looks up an object by this name among active scene objects. The accept button
            // takes on that object's localPosition.
            GameObject newPos = GameObject.Find("VirtualButtonAcceptPosition");
            this.buttonAccept.transform.localPosition = newPos.transform.localPosition;
        }
    }
}
