/*
 * Describes a payment method by uid, graphic, title and description. Each is read from rawHash on
 * every access, with an empty string passed as the default, and ToString prints all four in that
 * order.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class PaymentMethodData : SFSObjectWrapper<PaymentMethodData> {

    public string Uid { get { return rawHash.Get<string>("uid", string.Empty); } }

    public string Graphic { get { return rawHash.Get<string>("graphic", string.Empty); } }

    public string Title { get { return rawHash.Get<string>("title", string.Empty); } }

    public string Description { get { return rawHash.Get<string>("description", string.Empty); } }

    public PaymentMethodData(Object obj) : base(obj) { }

    public override string ToString() {
      return string.Format("[uid: {0}, graphic: {1}, title: {2}, description: {3}]", Uid, Graphic, Title, Description);
    }
  }
}
