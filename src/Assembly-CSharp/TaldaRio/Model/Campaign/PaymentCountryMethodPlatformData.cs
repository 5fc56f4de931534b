/*
 * Ties one country to one payment method and one payment platform. UpdateObject builds the three
 * nested wrappers from their sub-hashes in rawHash, and ToString prints them in that order.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class PaymentCountryMethodPlatformData : SFSObjectWrapper<PaymentCountryMethodPlatformData> {

    public CountryData Country;

    public PaymentMethodData PaymentMethod;

    public PaymentPlatformData PaymentPlatform;
		
    public PaymentCountryMethodPlatformData(Object obj) : base(obj) { }

    public override void UpdateObject() {
      base.UpdateObject();
      // Each lookup passes an empty Hashtable as the default and hands the result to CreateOrNull.
      Country = SFSObjectWrapper<CountryData>.CreateOrNull(rawHash.GetHash("country", new Hashtable()));
      PaymentMethod = SFSObjectWrapper<PaymentMethodData>.CreateOrNull(rawHash.GetHash("paymentMethod", new Hashtable()));
      PaymentPlatform = SFSObjectWrapper<PaymentPlatformData>.CreateOrNull(rawHash.GetHash("paymentPlatform", new Hashtable()));
    }

    public override string ToString() {
      return string.Format("[country: {0}, paymentMethod: {1}, paymentPlatform: {2}]", Country, PaymentMethod, PaymentPlatform);
    }
  }
}
