/*
 * Maps the "popup" number in a push message's data onto the Popup enum and reports the result. Any
 * exception inside is logged with the number and turned into Error.
 */
using System;

using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionOpenPopup : PushAction
    {
		/// <summary>
		/// Numeric values are the ones expected in the message's "popup" field; for example, 2
		/// selects PopupGeneric.
		/// </summary>
		public enum Popup
		{
			PopupError = 0,
            PopupSystem = 1,
			PopupGeneric = 2,
		};

		public PushActionOpenPopup(PushMessage message)
            : base(message)
		{
		}

		public override PushMessage.PushActionResult Execute()
		{
			int popup = message.Data.GetInt("popup", -1);

			try
			{
				Popup enPopup = (Popup)popup;
				switch (enPopup)
				{
					case Popup.PopupError:
						break;
					case Popup.PopupGeneric:
						break;
					case Popup.PopupSystem:
						break;
					default:
						break;
				}

                return PushMessage.PushActionResult.Success;
			}
			catch (Exception x)
			{
				Debug.LogError(string.Format("Can not open unknown popup '{0}': {1}", popup, x));
			}

			return PushMessage.PushActionResult.Error;
		}
    }
}
