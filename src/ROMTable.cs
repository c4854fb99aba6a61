/*
 * Shows a map as a WinForms ListView grid. Row 0 holds the X axis values, each later row starts
 * with one Y axis value, and the cells hold scaled data. The file-based FillTable must run first
 * for a map, since it reads the X, Y and Data bytes that the difference and percentage overloads
 * then reuse. Read opens the file exclusively, seeks to an offset and reads element count times
 * element size bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Comparer
{
    public class ROMTable
    {
        /// <summary>
        /// All members are static, so the private constructor leaves no reason to create instances.
        /// </summary>
        private ROMTable()
        {
        }

        /// <summary>
        /// Renames the leading cell of the header row; an empty table is left unchanged.
        /// </summary>
        public static void NameTable(ListView control, string name)
        {
            if (control.Items.Count > 0 && control.Items[0].SubItems.Count > 0)
                control.Items[0].SubItems[0].Text = name;
        }

        public static void FillTable(ListView control, MapDescription aMap, string fileName)
        {
            control.Columns.Clear();
            control.Items.Clear();

            if (aMap.Axis != null && aMap.Axis.Count > 0)
            {
                // Elements is parsed as decimal, addresses as hex. For H8 models each address is
                // shifted down by 65536, e.g. "18000" (98304) reads from file offset 32768.
                int x = Int32.Parse(aMap.Axis[0].Elements);
                int xoffset = Int32.Parse(aMap.Axis[0].Address, System.Globalization.NumberStyles.HexNumber);
                if (aMap.IsH8())
                {
                    xoffset = xoffset - 65536;
                }
                // A one-dimensional map keeps y at 1, so the data fills one row.
                int y = 1;

                aMap.X = ROMTable.Read(fileName, xoffset, x, aMap.Axis[0].Scale.Size).ToArray();

                // This first row carries the X axis labels; the "Header" column holds each row's
                // leading label.
                ListViewItem item = control.Items.Add(" ");
                control.Columns.Add("Header");

                for (int i = 0; i < x; ++i)
                {
                    String currentX = aMap.Axis[0].Scale.CalculateFrom(aMap.X, i);
                    item.SubItems.Add(currentX);
                    control.Columns.Add(i.ToString());
                }

                // if it's a 2d map, get data for y
                if (aMap.Axis.Count > 1)
                {
                    y = Int32.Parse(aMap.Axis[1].Elements);
                    int yoffset = Int32.Parse(aMap.Axis[1].Address, System.Globalization.NumberStyles.HexNumber);
                    if (aMap.IsH8())
                    {
                        yoffset = yoffset - 65536;
                    }
                    aMap.Y = ROMTable.Read(fileName, yoffset, y, aMap.Axis[1].Scale.Size).ToArray();
                    for (int i = 0; i < y; ++i )
                        control.Items.Add(aMap.Axis[1].Scale.CalculateFrom(aMap.Y, i));
                }
                else
                    control.Items.Add("");

                int offset = Int32.Parse(aMap.Address, System.Globalization.NumberStyles.HexNumber);
                if (aMap.IsH8())
                {
                    offset = offset - 65536;
                }
                // This is an element count; Read multiplies it by the scale size, e.g. 16 by 8
                // with size 2 reads 256 bytes.
                int sizeOfArray = x * y;

                aMap.Data = ROMTable.Read(fileName, offset, sizeOfArray, aMap.Scale.Size).ToArray();
                
                // Data is walked linearly with column i outer and row j inner, so element i*y + j
                // lands in row j+1. Each pass of i adds one cell to every row, keeping cells in X
                // order.
                int count = 0;
                for (int i = 0; i < x; ++i)
                {
                    for (int j = 0; j < y; ++j)
                    {
                        String currentItem = aMap.Scale.CalculateFrom(aMap.Data, count++);
                        control.Items[j + 1].SubItems.Add(currentItem);
                    }
                }
            }
        }

        /// <summary>
        /// Reads no file. The axis labels, sizes and layout come from ReferenceMap's loaded X, Y
        /// and Data, and each cell is CalculateDiff of the two maps' data at the same index.
        /// </summary>
        public static void FillTable(ListView control, MapDescription ComparisonMap, MapDescription ReferenceMap)
        {
            control.Columns.Clear();
            control.Items.Clear();

            if (ReferenceMap.Axis != null && ReferenceMap.Axis.Count > 0)
            {
                int x = Int32.Parse(ReferenceMap.Axis[0].Elements);
                // As in the file-based overload, y stays 1 for a one-axis map, giving one data
                // row.
                int y = 1;
                ListViewItem item = control.Items.Add(" ");
                control.Columns.Add("Header");

                for (int i = 0; i < x; ++i)
                {
                    String currentX = ReferenceMap.Axis[0].Scale.CalculateFrom(ReferenceMap.X, i);
                    item.SubItems.Add(currentX);
                    control.Columns.Add(i.ToString());
                }

                // if it's a 2d map, get data for y
                if (ReferenceMap.Axis.Count > 1)
                {
                    y = Int32.Parse(ReferenceMap.Axis[1].Elements);
                    for (int i = 0; i < y; ++i)
                        control.Items.Add(ReferenceMap.Axis[1].Scale.CalculateFrom(ReferenceMap.Y, i));
                }
                else
                    control.Items.Add("");

                int count = 0;
                for (int i = 0; i < x; ++i)
                {
                    for (int j = 0; j < y; ++j)
                    {
                        // count follows the same column-major order as the file-based fill, so
                        // both arrays are indexed alike.
                        string diff = ReferenceMap.Scale.CalculateDiff(ReferenceMap.Data, ComparisonMap.Data, count++);
                        control.Items[j + 1].SubItems.Add(diff);
                    }
                }
            }
        }

        /// <summary>
        /// Same grid as the difference overload, but each cell comes from CalculatePerc on the
        /// reference and comparison data.
        /// </summary>
        public static void FillTablePercent(ListView control, MapDescription ComparisonMap, MapDescription ReferenceMap)
        {
            control.Columns.Clear();
            control.Items.Clear();

            if (ReferenceMap.Axis != null && ReferenceMap.Axis.Count > 0)
            {
                int x = Int32.Parse(ReferenceMap.Axis[0].Elements);
                int y = 1;
                ListViewItem item = control.Items.Add(" ");
                control.Columns.Add("Header");

                for (int i = 0; i < x; ++i)
                {
                    String currentX = ReferenceMap.Axis[0].Scale.CalculateFrom(ReferenceMap.X, i);
                    item.SubItems.Add(currentX);
                    control.Columns.Add(i.ToString());
                }

                // if it's a 2d map, get data for y
                if (ReferenceMap.Axis.Count > 1)
                {
                    y = Int32.Parse(ReferenceMap.Axis[1].Elements);
                    for (int i = 0; i < y; ++i)
                        control.Items.Add(ReferenceMap.Axis[1].Scale.CalculateFrom(ReferenceMap.Y, i));
                }
                else
                    control.Items.Add("");

                int count = 0;
                for (int i = 0; i < x; ++i)
                {
                    for (int j = 0; j < y; ++j)
                    {
                        string diff = ReferenceMap.Scale.CalculatePerc(ReferenceMap.Data, ComparisonMap.Data, count++);
                        control.Items[j + 1].SubItems.Add(diff);
                    }
                }
            }
        }

        /// <summary>
        /// Opens with FileShare.None, so other opens of the file fail while it is read. The seek is
        /// absolute from the start. BinaryReader.ReadBytes returns fewer bytes if the end of the
        /// stream is reached first.
        /// </summary>
        public static List<Byte> Read(string aPath, int aOffset, int aSize, int elementsize)
        {
            FileInfo info = new FileInfo(aPath);
            using (BinaryReader reader = new BinaryReader(info.Open(FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                reader.BaseStream.Seek(aOffset, SeekOrigin.Begin);
                return new List<Byte>(reader.ReadBytes(aSize * elementsize));
            }
        }
    }
}
