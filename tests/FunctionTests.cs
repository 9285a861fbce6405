/*
 * Unit tests for Function's spread-id parsing, fixed-width and compressed prices, base-36 ids and
 * the length-keeping AES pair.
 */
using System.Text;
using com.solnobex.BI;
using Xunit;

namespace Tests
{
    public class FunctionTests
    {
        [Fact]
        public void SpreadKindAndLegs()
        {
            // An id with "/", ":" or "-" yields that separator; an id without one yields "0".
            Assert.Equal("/", Function.getMultipleKind("4", "TXFL6/M6"));
            Assert.Equal("0", Function.getMultipleKind("1", "TXFL6"));
            Assert.Equal("0", Function.getMultipleKind("3", "TXO12000L6"));
            // Kind "0" yields two empty legs rather than the id itself.
            Assert.Equal(new[] { "", "" }, Function.getMultipleProductID("0", "TXO12000L6"));

            Assert.Equal("/", Function.getMultipleKind("3", "TXO12000L6/M6"));
            // A short leg is completed from the other leg. "M6" takes the first leg's leading
            // part, and in "TXO12000/12100L6" the first leg takes the "L6" ending of the second.
            Assert.Equal(new[] { "TXFL6", "TXFM6" }, Function.getMultipleProductID("/", "TXFL6/M6"));
            Assert.Equal(new[] { "TXFL6", "MXFM6" }, Function.getMultipleProductID("/", "TXFL6/MXFM6"));
            Assert.Equal(new[] { "TXO12000L6", "TXO12000M6" }, Function.getMultipleProductID("/", "TXO12000L6/M6"));
            Assert.Equal(new[] { "TXO12000L6", "TXO12100L6" }, Function.getMultipleProductID("/", "TXO12000/12100L6"));

            Assert.Equal(":", Function.getMultipleKind("3", "TXO12000L6:X6"));
            Assert.Equal(new[] { "TXO12000L6", "TXO12000X6" }, Function.getMultipleProductID(":", "TXO12000L6:X6"));
            Assert.Equal(new[] { "TXO12000L6", "TXO12100X6" }, Function.getMultipleProductID(":", "TXO12000L6:12100X6"));

            Assert.Equal("-", Function.getMultipleKind("3", "TXO12000L6-X6"));
            Assert.Equal(new[] { "TXO12000L6", "TXO12000X6" }, Function.getMultipleProductID("-", "TXO12000L6-X6"));
        }

        [Fact]
        public void FixedPointPrices()
        {
            // The last t = 2 digits are decimals, so "123456" reads as 1234.56.
            Assert.Equal(1234.56m, Function.getPrice(4, 2, "123456"));
            // Width is h + t = 6 zero-filled digits, and the sign is dropped, so -12 gives
            // "001200".
            Assert.Equal("001250", Function.setPrice(4, 2, 12.5m));
            Assert.Equal("001200", Function.setPrice(4, 2, -12m));
            Assert.Equal(Encoding.ASCII.GetBytes("001250"), Function.setPriceByte(4, 2, -12.5m));
            // 12.555 becomes 1255 hundredths, so the extra digit is cut off, not rounded up.
            Assert.Equal("001255", Function.setPrice(4, 2, 12.555m));
            // At one decimal place 12.55 comes back as "12.5", cut the same way.
            Assert.Equal("12.5", Function.setPriceCOMP("", 3, 1, Function.getPriceCOMP("", 3, 1, 12.55m)));
        }

        [Theory]
        [InlineData("", 3, 1, "12.5", 2)]
        [InlineData("", 3, 1, "12", 2)]
        [InlineData("", 3, 0, "0", 2)]
        [InlineData("-", 5, 2, "-12.5", 4)]
        [InlineData("", 10, 4, "123456.789", 8)]
        [InlineData("-", 10, 4, "-123456.789", 8)]
        public void CompressedPricesRoundTrip(string sign, int h, int t, string price, int width)
        {
            // The expected byte width for each h and t: 2 bytes for 3 + 1 digits, 4 for 5 + 2 and
            // 8 for 10 + 4.
            byte[] b = Function.getPriceCOMP(sign, h, t, decimal.Parse(price));
            Assert.Equal(width, b.Length);
            Assert.Equal(decimal.Parse(price), decimal.Parse(Function.setPriceCOMP(sign, h, t, b)));
            // Decoding leaves the caller's bytes as they were, so a second decode agrees.
            Assert.Equal(decimal.Parse(price), decimal.Parse(Function.setPriceCOMP(sign, h, t, b)));
        }

        [Fact]
        public void Base36Ids()
        {
            // Base 36 with A = 10: "ZZZ" is 35*1296 + 35*36 + 35 = 46655, and "A0" is 10*36 = 360.
            Assert.Equal("ZZZ", Function.Int2String(46655));
            Assert.Equal("A0", Function.Int2String(360));
            Assert.Equal(46655, Function.String2Int("00ZZZ"));
            Assert.Equal(123456789, Function.String2Int(Function.Int2String(123456789)));
            // Lower-case letters are not read as digits, so "zz" gives 0.
            Assert.Equal(0, Function.String2Int("zz"));
        }

        [Fact]
        public void AesRoundTripKeepsTheLength()
        {
            byte[] cipher = Function.AESEncrypt("ORDER 12345");
            // The cipher text keeps the plain length of 11 bytes, with no block padding.
            Assert.Equal(11, cipher.Length);
            Assert.NotEqual(Encoding.ASCII.GetBytes("ORDER 12345"), cipher);
            Assert.Equal("ORDER 12345", Encoding.ASCII.GetString(Function.AESDecrypt(cipher)));
        }
    }
}
