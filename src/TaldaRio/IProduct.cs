namespace TaldaRio
{
	// A product sold by a payment system; products are compared by value (Equals/GetHashCode) to find their callbacks.
	public interface IProduct
	{
	}

	public interface IProduct<TPaymentSystem, TProduct> : IProduct
		where TPaymentSystem : IPaymentSystem<TPaymentSystem, TProduct>
		where TProduct : IProduct<TPaymentSystem, TProduct>
	{
	}
}
