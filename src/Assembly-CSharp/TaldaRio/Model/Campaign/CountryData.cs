/*
 * Represents a country and its currency. Iso and Name are read from rawHash on each access, while
 * the nested CurrencyData is rebuilt from the "currency" sub-hash each time UpdateObject runs.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class CountryData : SFSObjectWrapper<CountryData> {

    public string Iso { get { return rawHash.Get<string>("iso", string.Empty); } }

    public string Name { get { return rawHash.Get<string>("name", string.Empty); } }

    public CurrencyData Currency;
		
    public CountryData(Object obj) : base(obj) { }

    public override void UpdateObject() {
      base.UpdateObject();
      // An empty Hashtable is passed as the default for a missing "currency" key.
      Currency = SFSObjectWrapper<CurrencyData>.CreateOrNull(rawHash.GetHash("currency", new Hashtable()));
    }

    public override string ToString() {
      return string.Format("[iso: {0}, name: {1}, currencyData: {2}]", Iso, Name, Currency);
    }

    /// <summary>
    /// This nested wrapper has no UpdateObject override, so both of its values come straight from
    /// rawHash.
    /// </summary>
    public class CurrencyData : SFSObjectWrapper<CurrencyData> {

      public string Iso { get { return rawHash.Get<string>("iso", string.Empty); } }

      public string Name { get { return rawHash.Get<string>("name", string.Empty); } }
			
      public CurrencyData(Object obj) : base(obj) { }

      public override string ToString() {
        return string.Format("[iso: {0}, name: {1}]", Iso, Name);
      }
    }
  }
}
