/*
 * Checks how ValueScaling decodes stored bytes, evaluates its formula and formats the result.
 * FormulaParser's precedence, associativity and error handling are also tested on their own.
 */
using System;
using Comparer.Scaling;
using Xunit;

namespace Comparer.Tests
{
    public class ScalingTests
    {
        private static ValueScaling Scaling(string type, string endian, string to, string format)
        {
            return new ValueScaling { Type = type, Endian = endian, To = to, Format = format };
        }

        [Fact]
        public void ScalesAMapValueByItsExpression()
        {
            // 200*100/255 = 78.43, printed with one decimal.
            Assert.Equal("78.4", Scaling("uint8", "big", "x*100/255", "%.1f").CalculateFrom(new byte[] { 200 }, 0));
        }

        [Fact]
        public void ParserFollowsArithmeticRules()
        {
            FormulaParser parser = new FormulaParser();
            Assert.Equal(14, parser.Calculate("2+3*4", 0));
            Assert.Equal(3, parser.Calculate("10-4-3", 0));
            Assert.Equal(2, parser.Calculate("100/10/5", 0));
            // With x=130, (130-128)/2 = 1.
            Assert.Equal(1, parser.Calculate("(x-128)/2", 130));
            Assert.Equal(30, parser.Calculate("-x+40", 10));
            Assert.Equal(14.7, parser.Calculate("14.7*128/x", 128), 10);
            // Spaces are dropped, and X resolves to the same function as x.
            Assert.Equal(6, parser.Calculate(" X * 2 ", 3));
            // An unclosed bracket, a missing operand, a stray character, a leftover bracket and a
            // two-dot number each raise FormatException.
            foreach (string malformed in new[] { "(x+1", "x+", "x$2", "x)", "1.2.3" })
            {
                Assert.Throws<FormatException>(() => parser.Calculate(malformed, 1));
            }
        }

        [Fact]
        public void DecodesEachStorageType()
        {
            byte[] data = { 0, 0, 0x12, 0x34 };
            // Index 1 selects the second two-byte element, bytes 0x12 0x34. Big-endian this is
            // 0x1234 = 4660, and little-endian it is 0x3412 = 13330.
            Assert.Equal("4660", Scaling("uint16", "big", "x", "%.0f").CalculateFrom(data, 1));
            Assert.Equal("13330", Scaling("uint16", "little", "x", "%.0f").CalculateFrom(data, 1));
            // Signed types read 0xFF as -1 and 0xFFFE as -2.
            Assert.Equal("-1", Scaling("int8", "big", "x", "%.0f").CalculateFrom(new byte[] { 0xFF }, 0));
            Assert.Equal("-2", Scaling("int16", "big", "x", "%.0f").CalculateFrom(new byte[] { 0xFF, 0xFE }, 0));
            Assert.Equal("00AB", Scaling("uint8", "big", "x", "%04X").CalculateFrom(new byte[] { 0xAB }, 0));
        }

        [Fact]
        public void ComparesAShorterImageAndAZeroReference()
        {
            ValueScaling scale = Scaling("uint16", "big", "x", "%.0f");
            byte[] zero = { 0, 0 };
            byte[] five = { 0, 5 };
            // The second element of the shorter image is cut off, so that side counts as 0.
            Assert.Equal("7", scale.CalculateDiff(new byte[] { 0, 200, 0, 7 }, new byte[] { 0, 150, 0 }, 1));
            // With the zero image as the first argument the percent comes out as 0 rather than a
            // division by zero, printed in the scale's own format, such as 0000 for %04X.
            Assert.Equal("0", scale.CalculatePerc(zero, five, 0));
            Assert.Equal("0000", Scaling("uint16", "big", "x", "%04X").CalculatePerc(zero, five, 0));
        }
    }
}
