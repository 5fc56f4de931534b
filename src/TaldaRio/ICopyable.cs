/*
 * Implementers return a copy of themselves through GenerateCopy.
 */
namespace TaldaRio
{
	public interface ICopyable<T>
	{
		T GenerateCopy();
	}
}
