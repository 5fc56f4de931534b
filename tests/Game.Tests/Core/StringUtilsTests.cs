/*
 * Checks ShortenFriendlyNumber's K, M and B suffixes and its decimals. The culture is set to
 * invariant first, so the decimal separator is '.'.
 */
using System.Globalization;
using TaldaRio;
using Xunit;

namespace Game.Tests.Core
{
	public class StringUtilsTests
	{
		[Fact]
		public void CoinsAreShortenedByThousandsMillionsAndBillions()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal("999", StringUtils.ShortenFriendlyNumber(999));
			Assert.Equal("2.5K", StringUtils.ShortenFriendlyNumber(2500));
			Assert.Equal("1.25M", StringUtils.ShortenFriendlyNumber(1250000));
			Assert.Equal("3B", StringUtils.ShortenFriendlyNumber(3000000000f, 0));
		}
	}
}
