/*
 * Maps stored integers to currencies and back, swaps coins with credits, and builds locale keys
 * from the enum names. The numeric values are what FromInt and ToInt exchange.
 */
using System;

namespace TaldaRio
{
	public enum CurrencyType
	{
		Coins = 0,
		Credits = 1,
		Exp = 2,
		Points = 3
	}

	public static class CurrencyTypeConv
	{
		public static CurrencyType? FromInt(int value)
		{
			// Undefined numbers such as 4 or -1 give null rather than an unnamed enum value.
			return Enum.IsDefined(typeof(CurrencyType), value) ? (CurrencyType)value : (CurrencyType?)null;
		}

		// Coins and credits stand in for each other; other currencies have no counterpart.
		public static CurrencyType Inverse(CurrencyType currency)
		{
			switch (currency)
			{
				case CurrencyType.Coins: return CurrencyType.Credits;
				case CurrencyType.Credits: return CurrencyType.Coins;
				default: return currency;
			}
		}
	}

	public static class CurrencyTypeExt
	{
		public static int ToInt(this CurrencyType currency)
		{
			return (int)currency;
		}

		// "Generic.Currency.Coins" (plural) or "Generic.Currency.Coins.Singular".
		public static string ToStringLocale(this CurrencyType currency, bool singular)
		{
			string key = "Generic.Currency." + currency;
			// A missing singular key falls back to the plural text.
			return singular ? Locales.Instance.GetDefault(key + ".Singular", Locales.Instance.Get(key)) : Locales.Instance.Get(key);
		}
	}
}
