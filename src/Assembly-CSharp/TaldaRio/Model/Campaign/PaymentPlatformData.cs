/*
 * Describes a payment platform by uid, graphic and default currency. Each is read from rawHash on
 * every access, with an empty string passed as the default, and there are no nested objects to
 * build.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class PaymentPlatformData : SFSObjectWrapper<PaymentPlatformData> {

    public string Uid { get { return rawHash.Get<string>("uid", string.Empty); } }

    public string Graphic { get { return rawHash.Get<string>("graphic", string.Empty); } }

    public string DefaultCurrency { get { return rawHash.Get<string>("defaultCurrency", string.Empty); } }
		
    public PaymentPlatformData(Object obj) : base(obj) { }

    public override string ToString() {
      return string.Format("[uid: {0}, graphic: {1}, defaultCurrency: {2}]", Uid, Graphic, DefaultCurrency);
    }
  }
}
