namespace TaldaRio
{
	public static class MathUtils
	{
		// Number of decimal digits of n (1 for 0).
		public static int Digits(int n)
		{
			long v = n < 0 ? -(long)n : n;
			int digits = 1;
			while (v >= 10)
			{
				v /= 10;
				digits++;
			}
			return digits;
		}
	}
}
