/*
 * Exposes one purchasable currency pack as read-only properties. Each property looks up its key in
 * rawHash on every access instead of caching, so values track whatever rawHash holds at that
 * moment. Integer properties pass -1 and string properties pass an empty string as their default.
 * There is no UpdateObject override, so no nested objects are built.
 */
using System;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign {
  public class CurrencyPackData : SFSObjectWrapper<CurrencyPackData> {

    public int IdCurrencyPack { get { return rawHash.Get<int>("idCurrencyPack", -1); } }

    public int IdCurrencyPackFilter { get { return rawHash.Get<int>("idCurrencyPackFilter", -1); } }

    public string PaymentUid { get { return rawHash.Get<string>("paymentUid", string.Empty); } }
		
    public string PaymentPlatform { get { return rawHash.Get<string>("paymentPlatform", string.Empty); } }
		
    public int Currency { get { return rawHash.Get<int>("currency", -1); } }
		
    public int CurrencyType { get { return rawHash.Get<int>("currencyType", -1); } }
		
    public int CurrencyTypeName { get { return rawHash.Get<int>("currencyTypeName", -1); } }
		
    public string Title { get { return rawHash.Get<string>("title", string.Empty); } }
		
    public string Description { get { return rawHash.Get<string>("description", string.Empty); } }
		
    public string FormatPrice { get { return rawHash.Get<string>("formatPrice", string.Empty); } }
		
    public string FormatOldPrice { get { return rawHash.Get<string>("formatOldPrice", string.Empty); } }
		
    public int Value { get { return rawHash.Get<int>("value", -1); } }
		
    public int Discount { get { return rawHash.Get<int>("discount", -1); } }

    public string Hash { get { return rawHash.Get<string>("hash", string.Empty); } }
		
    public CurrencyPackData(Object obj) : base(obj) { }

    public override string ToString() {
      // Prints all fourteen properties in declaration order, with placeholders 0 through 13. A new
      // property needs both a placeholder and a matching argument added here.
      return string.Format("[idCurrencyPack: {0}, idCurrencyPackFilter: {1}, paymentUid: {2}, paymentPlatform: {3}, currency: {4}, currencyType: {5}, currencyTypeName: {6}, title: {7}, description: {8}, formatPrice: {9}, formatOldPrice: {10}, value: {11}, discount: {12}, hash: {13}]", IdCurrencyPack, IdCurrencyPackFilter, PaymentUid, PaymentPlatform, Currency, CurrencyType, CurrencyTypeName, Title, Description, FormatPrice, FormatOldPrice, Value, Discount, Hash);
    }
  }
}
