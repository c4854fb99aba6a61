/*
 * Describes a table ("map") stored in a binary file. MapDescription holds its hex address, memory
 * model, axes and scaling, plus the raw X, Y and Data bytes that ROMTable.FillTable fills in
 * later. The IsValid checks on the map and each axis require non-empty strings and a valid scale.
 * A small function hierarchy sits alongside, where XFunction returns its first argument.
 */
using System;
using System.Collections.Generic;

namespace Comparer
{
    class AbstractFunction
    {
        public string Name { get; set; }
        public int NumberOfArguments { get; set; }

        /// <summary>
        /// The base result is 0 for any input, so subclasses that don't override yield 0.
        /// </summary>
        public virtual double calculate(double[] arguments)
        {
            return 0d;
        }
    }

    class XFunction : AbstractFunction
    {
        public XFunction()
        {
            Name = "X";
            NumberOfArguments = 0;
        }

        /// <summary>
        /// Passes through the first argument, e.g. {2.5, 7} gives 2.5; an empty array falls back to
        /// the base result of 0.
        /// </summary>
        public override double calculate(double[] arguments)
        {
            if (arguments.Length > 0)
                return arguments[0];
            return base.calculate(arguments);
        }
    }

    public class MapDescription
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string MemoryModel { get; set; }
        public List<AxisDescription> Axis { get; set; }
        public ValueScaling Scale { get; set; }

        /// <summary>
        /// Raw bytes read from the file, left null until the file-based FillTable runs for this
        /// map.
        /// </summary>
        public byte[] Data { get; set; }
        public byte[] X { get; set; }
        public byte[] Y { get; set; }

        /// <summary>
        /// Exact, case-sensitive match against two model strings; a null MemoryModel gives false.
        /// </summary>
        public bool IsH8()
        {
            return MemoryModel == "H8539F" || MemoryModel == "H8539FA";
        }

        /// <summary>
        /// Every check is ANDed without short-circuit. A null or empty Axis list passes, but each
        /// axis present must be valid, and Scale is required.
        /// </summary>
        public bool IsValid()
        {
            bool aReturn = true;
            aReturn &= !string.IsNullOrEmpty(Name);
            aReturn &= !string.IsNullOrEmpty(Address);
            if (Axis != null)
            {
                if (Axis.Count > 0) 
                {
                    Axis.ForEach(x => aReturn &= x.IsValid());
                }
            }
            aReturn &= (Scale != null && Scale.IsValid());

            return aReturn;
        }
    }

    public class AxisDescription
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Elements { get; set; }
        public ValueScaling Scale { get; set; }

        public bool IsValid()
        {
            bool aReturn = true;
            aReturn &= !string.IsNullOrEmpty(Type);
            aReturn &= !string.IsNullOrEmpty(Name);
            aReturn &= !string.IsNullOrEmpty(Address);
            aReturn &= !string.IsNullOrEmpty(Elements);
            aReturn &= (Scale != null && Scale.IsValid());

            return aReturn;
        }
    }
}
