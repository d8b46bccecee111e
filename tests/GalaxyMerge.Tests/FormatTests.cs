/*
 * Fixes the text form of big amounts: past three digits one decimal digit is kept, cut rather than
 * rounded (1299999 gives 1,2M; 1099 gives 1K with its 0 dropped). The separator is a comma, true
 * adds a plus sign, and ToFracturedPrettyString keeps a zero decimal.
 */
using System.Numerics;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>The number formatting every gold and price text goes through.</summary>
    public class FormatTests
    {
        [Fact]
        public void LargeNumbersShortenToOneTruncatedDigitAndASuffix()
        {
            Assert.Equal("999", new BigInteger(999).ToPrettyString());
            Assert.Equal("1K", new BigInteger(1099).ToPrettyString());
            Assert.Equal("1,2M", new BigInteger(1299999).ToPrettyString());
            Assert.Equal("+45,6B", new BigInteger(45678901234).ToPrettyString(true));
            Assert.Equal("1aa", BigInteger.Pow(10, 15).ToPrettyString());
            Assert.Equal("1,0K", new BigInteger(1000).ToFracturedPrettyString());
        }

        [Fact]
        public void FloatMultiplicationKeepsThreeDecimals()
        {
            Assert.Equal(new BigInteger(150), new BigInteger(100).MultiplyByFloat(1.5f));
            Assert.Equal(new BigInteger(50), new BigInteger(100).DivideByFloat(2f));
        }
    }
}
