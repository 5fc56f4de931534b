/*
 * Contract for shouter banks that are notified when their source bundle is destroyed.
 */
namespace TaldaRio
{
	public interface IShouterBankFromBundle
	{
		void OnBundleDestroyed();

	}
}
