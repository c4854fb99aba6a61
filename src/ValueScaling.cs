/*
 * Describes one value in a binary image: its element type, byte order, a formula and a display
 * format. It reads a typed element at an element index and evaluates the To formula on it with
 * FormulaParser. The results are shown as the value itself, as the difference between a reference
 * and a comparison image, or as a percentage difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Comparer.Scaling;

namespace Comparer
{
    public class ValueScaling
    {
        public string Name { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Unit { get; set; }
        public string Type { get; set; }
        public string Format { get; set; }
        public string Endian { get; set; }

        /// <summary>
        /// The byte width of one element, so element index n starts at byte n * Size; 0 for a type
        /// not in the table.
        /// </summary>
        public int Size
        {
            get { return Math.Abs(ElementSize); }
            
        }
        /// <summary>
        /// Negative entries mark signed types; the magnitude is the byte count.
        /// </summary>
        private readonly Dictionary<string, int> TypeToSize = new Dictionary<string, int>
            {
                { "uint8", 1},
                { "uint16", 2},
                { "uint24", 3},
                { "uint32", 4},
                { "int8", -1},
                { "int16", -2},
                { "int24", -3},
                { "int32", -4},
                { "float", 4},
                { "double", 8}
            };
        /// <summary>
        /// FirstOrDefault gives 0 when Type is missing from the table.
        /// </summary>
        private int ElementSize
        {
            get
            {
                return TypeToSize
                    .Where(x => x.Key == Type)
                    .Select(x => x.Value)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Turns a printf-style format into a .NET one. For example, "%.2f" becomes "F2" and "%04X"
        /// becomes "X4". The hex branch starts again from the original string, so it wins when both
        /// letters occur.
        /// </summary>
        private string GetFormat(string format)
        {
            string ret = format;
            if (format.Contains("f"))
            {
                ret = format.Replace("f", "").Replace(".", "").Replace('%', 'F');
            }
            if (format.Contains("X"))
            {
                ret = format.Replace("X", "").Replace("0", "").Replace('%', 'X');
            }
            return ret;
        }

        /// <summary>
        /// Unit is not checked, so it may be empty.
        /// </summary>
        public bool IsValid()
        {
            bool ret = true;
            ret &= !string.IsNullOrEmpty(Name);
            ret &= !string.IsNullOrEmpty(From);
            ret &= !string.IsNullOrEmpty(To);
            ret &= !string.IsNullOrEmpty(Type);
            ret &= !string.IsNullOrEmpty(Format);
            ret &= !string.IsNullOrEmpty(Endian);

            return ret;
        }

        /// <summary>
        /// Hex format strings only apply to integer types, so the double is cast to long first,
        /// which truncates any fraction.
        /// </summary>
        public string CalculateFrom(byte[] value, int index)
        {
            if (Format.Contains("X"))
            {
                return ((long)CalculateFromInt(value, index)).ToString(GetFormat(Format));
            }
            else
            {
                return CalculateFromInt(value, index).ToString(GetFormat(Format));
            }

        }

        /// <summary>
        /// Only 1- and 2-byte types are read; every other ElementSize, including an unknown Type,
        /// returns 0 without reading the array.
        /// </summary>
        public double CalculateFromInt (byte[] value, int index)
        {
            FormulaParser parser = new FormulaParser();
            // Single bytes need no byte order; the sbyte cast reinterprets 0xFF as -1.
            switch (ElementSize)
            {
                case 1:
                    return parser.Calculate(To, value[index]);
                case -1:
                    return parser.Calculate(To, unchecked((SByte)value[index]));
                case 2:
                    // BitConverter reads in host order, so swapping turns big-endian data into its
                    // value on a little-endian host.
                    ushort num = Endian == "big" ? Swap(BitConverter.ToUInt16(value, index * Size)) : BitConverter.ToUInt16(value, index * Size);
                    return parser.Calculate(To, num);
                case -2:
                    short num2 = Endian == "big" ? Swap(BitConverter.ToInt16(value, index * Size)) : BitConverter.ToInt16(value, index * Size);
                    return parser.Calculate(To, num2);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Exchanges the two bytes, e.g. 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort Swap(ushort input)
        {
            return (ushort)(((input & 0xff00) >> 8) | ((input & 0x00ff) << 8));
        }

        /// <summary>
        /// Masking first keeps the sign-extended upper bits out, so 0x80FF gives 0xFF80.
        /// </summary>
        public static short Swap(short input)
        {
            return (short)(((input & 0xff00) >> 8) | ((input & 0x00ff) << 8));
        }
        internal string CalculateDiff(byte[] reference, byte[] comparison, int index)
        {
            // An element past the end of either image counts that side as 0, so images of
            // different lengths can still be compared.
            double refvalue = ((index + 1) * Size <= reference.GetLength(0)) ? CalculateFromInt(reference, index) : 0;
            // An element fits when its end, (index + 1) * Size, is within the array; for Size 2
            // and index 3 that needs 4 bytes... 8 bytes.
            double compvalue = ((index + 1) * Size <= comparison.GetLength(0)) ? CalculateFromInt(comparison, index) : 0;
            if (Format.Contains("X"))
            {
                // A negative difference in hex prints as a 64-bit two's complement, e.g. -3 as
                // FFFFFFFFFFFFFFFD.
                return ((long)(refvalue - compvalue)).ToString(GetFormat(Format));
            }
            else
            {
                return (refvalue - compvalue).ToString(GetFormat(Format));
            }
        }

        internal string CalculatePerc(byte[] reference, byte[] comparison, int index)
        {
            double refvalue = ((index + 1) * Size <= reference.GetLength(0)) ? CalculateFromInt(reference, index) : 0;
            double compvalue = ((index + 1) * Size <= comparison.GetLength(0)) ? CalculateFromInt(comparison, index) : 0;
            // The difference is relative to the reference. For reference 200 and comparison 150,
            // the result is 25; a reference of 0 gives no percentage, so that cell shows 0.
            double perc = refvalue != 0 ? (refvalue - compvalue) / refvalue * 100 : 0;
            if (Format.Contains("X"))
            {
                // The percentage is truncated toward zero before hex output, so 25.9 prints as 19
                // in hex.
                return ((long)perc).ToString(GetFormat(Format));
            }
            else
            {
                return perc.ToString(GetFormat(Format));

            }
        }
    }
}
