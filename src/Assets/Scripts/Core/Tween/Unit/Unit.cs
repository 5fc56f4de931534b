/*
 * Unit exposes only the static readonly field U, and its private constructor blocks creating
 * instances outside the class.
 */
namespace TaldaRio
{
	public class Unit
	{
		private Unit() { }
		
		public static readonly Unit U;
	}
}
