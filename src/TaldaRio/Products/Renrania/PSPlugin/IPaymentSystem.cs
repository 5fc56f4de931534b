namespace TaldaRio
{
	/// <summary>
	/// Payment system. Abstraction over Google IAP, Amazon GameCircle.
	/// </summary>
	public interface IPaymentSystem<TPaymentSystem, TProduct>
		where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
		where TProduct : IProduct<TPaymentSystem, TProduct>
	{
		/// <summary>
		/// Starts the purchase.
		/// </summary>
		/// <param name="product">Product.</param>
		/// <param name="callback">Callback.</param>
		void BeginPurchase( TProduct product, OnPurchaseFinishedDelegate callback );
	}
}
