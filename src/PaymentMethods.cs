// The payment method ids the server names in "currency.packs" ("pm") and in the payment method lists (uid);
// the platform stores match ProjectSettings' PaymentPlatform of each platform.
public static class PaymentMethods
{
	public const string BOACOMPRA = "BOACOMPRA";
	public const string PLAYSTORE = "google";
	public const string ITUNES = "apple";
}
