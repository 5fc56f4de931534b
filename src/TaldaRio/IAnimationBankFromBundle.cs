namespace TaldaRio
{
	/// <summary>Owner of animation banks (AnimBundle) loaded from bundles, told when a bank goes away.</summary>
	public interface IAnimationBankFromBundle
	{
		void OnBundleDestroyed();
	}
}
