/*
 * Pairs a currency pack with a country-method-platform entry, building both from the "pack" and
 * "cmp" sub-hashes when UpdateObject runs.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class PaymentData : SFSObjectWrapper<PaymentData> {

    public CurrencyPackData Pack;

    public PaymentCountryMethodPlatformData Cmp;
		
    public PaymentData (Object obj) : base(obj) { }

    public override void UpdateObject() {
      base.UpdateObject();
      // An empty Hashtable is passed as the default for each missing key.
      Pack = SFSObjectWrapper<CurrencyPackData>.CreateOrNull(rawHash.GetHash("pack", new Hashtable()));
      Cmp = SFSObjectWrapper<PaymentCountryMethodPlatformData>.CreateOrNull(rawHash.GetHash("cmp", new Hashtable()));
    }

    public override string ToString() {
      return string.Format("[pack: {0}, cmp: {1}]", Pack, Cmp);
    }
  }
}
