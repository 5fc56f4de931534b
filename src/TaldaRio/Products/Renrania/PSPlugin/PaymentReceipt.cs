namespace TaldaRio
{
	/// <summary>
	/// Payment system result delegate.
	/// </summary>
	public delegate void OnPurchaseFinishedDelegate( string result, PaymentReceipt receipt );
	public delegate void PaymentProcessedHandler( string result );
}
