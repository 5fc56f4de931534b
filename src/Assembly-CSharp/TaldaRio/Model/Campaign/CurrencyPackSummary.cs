/*
 * Bundles currency packs, country-method-platform combinations and countries into one object.
 * UpdateObject turns each list in rawHash into typed wrappers. ToString iterates those lists, so
 * it needs UpdateObject to have run first. The two UID strings are read from rawHash on each
 * access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class CurrencyPackSummary : SFSObjectWrapper<CurrencyPackSummary> {

    /// <summary>
    /// The keys end in upper-case UID while the property names end in Uid, so a rename must keep
    /// the key spelling.
    /// </summary>
    public string PaymentMethodUid { get { return rawHash.Get<string>("paymentMethodUID", string.Empty); } }

    public string PaymentPlatformUid { get { return rawHash.Get<string>("paymentPlatformUID", string.Empty); } }

    public List<CurrencyPackData> CurrencyPacks;

    public List<PaymentCountryMethodPlatformData> PaymentCountryMethodPlatforms;

    public List<CountryData> Countries;

    public CurrencyPackSummary(Object obj) : base(obj) { }

    public override void UpdateObject() {
      base.UpdateObject();
      // An empty ArrayList is passed as the default for each missing list key.
      CurrencyPacks = SFSObjectWrapper<CurrencyPackData>.CreateFromArray(rawHash.GetList("currencyPacks", new ArrayList()));
      PaymentCountryMethodPlatforms = SFSObjectWrapper<PaymentCountryMethodPlatformData>.CreateFromArray(rawHash.GetList("paymentCountryMethodPlatforms", new ArrayList()));
      Countries = SFSObjectWrapper<CountryData>.CreateFromArray(rawHash.GetList("countries", new ArrayList()));
    }

    public override string ToString() {
      StringBuilder sb1 = new StringBuilder();
      // All three sections are built the same way, with a trailing comma after every bracketed
      // entry.
      foreach (CurrencyPackData data in CurrencyPacks) {
        sb1.Append(string.Format("[{0}],", data));
      }

      StringBuilder sb2 = new StringBuilder();
      foreach (PaymentCountryMethodPlatformData data in PaymentCountryMethodPlatforms) {
        sb2.Append(string.Format("[{0}],", data));
      }

      StringBuilder sb3 = new StringBuilder();
      foreach (CountryData data in Countries) {
        sb3.Append(string.Format("[{0}],", data));
      }
      return string.Format("[paymentMethodUID: {0}, paymentPlatformUID: {1}, currencyPacks: {2}, paymentCountryMethodPlatforms: {3}, Countries: {4}]", PaymentMethodUid, PaymentPlatformUid, sb1, sb2, sb3);
    }
  }
}
