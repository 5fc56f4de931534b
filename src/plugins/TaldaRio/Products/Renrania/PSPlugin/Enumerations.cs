/*
 * Declares interval bound kinds and common screen aspect ratio values.
 */
namespace TaldaRio
{
	public enum IntervalBounds
	{
		Open,
		Closed
	}

	public enum ScreenAspectRatio
	{
		Ratio16X9, 	// 1.777...
		Ratio16X10, // 1.6
		Ratio3X2,   // 1.5
		Ratio4X3,	// 1.333..
		Ratio3X4,   // 0.75
		Unknown		// devices only
	}
}
