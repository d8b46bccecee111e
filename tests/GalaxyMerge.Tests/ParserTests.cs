using System.Numerics;
using GalaxyMerge.Configs;
using GalaxyMerge.Model;
using GalaxyMerge.Utils;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>The sheet cells the config loader hands to CustomParsers, good and bad.</summary>
    public class ParserTests
    {
        [Fact]
        public void BigIntegerCellsParseAndBadCellsAreRefused()
        {
            Assert.True(new BigIntegerParser().TryParse("123456789012345678901234567890", out var big));
            Assert.Equal(BigInteger.Parse("123456789012345678901234567890"), big);
            Assert.False(new BigIntegerParser().TryParse("12a", out var bad));
            Assert.Null(bad);

            Assert.True(new SerializedBigIntegerArrayParser().TryParse("10,x,30", out var array));
            var values = (SerializedBigInteger[])array;
            Assert.Equal(new BigInteger[] { 10, 0, 30 }, System.Array.ConvertAll(values, v => v.GetValue()));
            Assert.True(new SerializedBigIntegerArrayParser().TryParse("", out var empty));
            Assert.Empty((SerializedBigInteger[])empty);
        }

        [Fact]
        public void RangesVectorsAndFloatListsNeedTwoNumbers()
        {
            Assert.True(new FloatRangeParser().TryParse("1.5,3", out var range));
            Assert.Equal(1.5f, ((FloatRange)range).Min);
            Assert.Equal(3f, ((FloatRange)range).Max);
            Assert.False(new FloatRangeParser().TryParse("1.5", out _));
            Assert.False(new FloatRangeParser().TryParse("a,3", out _));

            Assert.True(new Vector2Parser().TryParse("2,-1", out var vector));
            Assert.Equal(-1f, ((UnityEngine.Vector2)vector).y);
            Assert.False(new Vector2Parser().TryParse("", out _));

            Assert.True(new FloatArrayParser().TryParse("1,b,3", out var floats));
            Assert.Equal(new[] { 1f, 0f, 3f }, (float[])floats);
        }

        [Fact]
        public void DecimalCellsParseWithADotUnderACommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.True(new FloatRangeParser().TryParse("1.5,3", out var range));
                Assert.Equal(1.5f, ((FloatRange)range).Min);
                Assert.True(new Vector2Parser().TryParse("0.3,0.2", out var vector));
                Assert.Equal(0.3f, ((UnityEngine.Vector2)vector).x);
                Assert.True(new FloatArrayParser().TryParse("0.5,2", out var floats));
                Assert.Equal(new[] { 0.5f, 2f }, (float[])floats);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EnumCellsParseByName()
        {
            var parser = new EnumParser<UpgradeType>();
            Assert.True(parser.IsOfType(typeof(UpgradeType)));
            Assert.False(parser.IsOfType(typeof(BoosterType)));
            Assert.True(parser.TryParse("CritChance", out var type));
            Assert.Equal(UpgradeType.CritChance, type);
            Assert.False(parser.TryParse("Nothing", out _));
        }
    }
}
