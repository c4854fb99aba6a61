/*
 * Drives MainForm and ROMTable directly, without dialogs. The first test loads two generated
 * images, selects a map and reads cells from all four views. The second fills one view from a
 * hand-built H8539F map.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Comparer.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void ShowsAMapOfBothImagesTheirDifferenceAndPercent()
        {
            using (MainForm form = new MainForm())
            {
                form.LoadReference(Images.Write(Images.IdA, 160));
                form.LoadComparison(Images.Write(Images.IdB, 128));
                // Both stub definitions share these valid map names, listed in the reference's
                // order.
                Assert.Equal(new object[] { "Fuel Map", "Idle Speed" }, System.Linq.Enumerable.Cast<object>(form.MapList.Items));

                // Setting SelectedItem raises SelectedIndexChanged, which fills all four views.
                form.MapList.SelectedItem = "Fuel Map";

                // Engine Load 3.00 heads column 3, Engine Speed 2000 row 2; the cell is byte 7.
                Assert.Equal("3.00", form.ReferenceView.Items[0].SubItems[3].Text);
                Assert.Equal("2000", form.ReferenceView.Items[2].SubItems[0].Text);
                // The reference image's cell 7 holds 160 and the comparison's holds 128.
                Assert.Equal("11.76", form.ReferenceView.Items[2].SubItems[3].Text);
                Assert.Equal("14.70", form.ComparisonView.Items[2].SubItems[3].Text);
                // Here -2.94 is 11.76 minus 14.70, and -25.00 is -2.94 over 11.76 in percent.
                Assert.Equal("-2.94", form.DifferenceView.Items[2].SubItems[3].Text);
                Assert.Equal("-25.00", form.PercentView.Items[2].SubItems[3].Text);
                // Each view's name sits in the first row's first cell.
                Assert.Equal("11110001", form.ReferenceView.Items[0].SubItems[0].Text);
                Assert.Equal("22220002", form.ComparisonView.Items[0].SubItems[0].Text);
                Assert.Equal("Diff", form.DifferenceView.Items[0].SubItems[0].Text);
                Assert.Equal("%", form.PercentView.Items[0].SubItems[0].Text);
            }
        }

        [Fact]
        public void ShiftsH8AddressesAndShowsASingleAxisMap()
        {
            string path = Path.GetTempFileName();
            // The file is only six bytes while the addresses exceed 0x10000, so the reads depend
            // on how the H8539F memory model shifts addresses.
            File.WriteAllBytes(path, new byte[] { 5, 6, 0, 0, 7, 8 });
            ValueScaling scale = new ValueScaling { Type = "uint8", Endian = "big", To = "x", Format = "%.0f" };
            MapDescription map = new MapDescription
            {
                MemoryModel = "H8539F",
                Address = "10004",
                Scale = scale,
                Axis = new System.Collections.Generic.List<AxisDescription>
                {
                    new AxisDescription { Address = "10000", Elements = "2", Scale = scale }
                }
            };
            // No Details view or docking is needed, because the assertions read items only.
            ListView view = new ListView();

            ROMTable.FillTable(view, map, path);

            Assert.Equal(2, view.Items.Count);
            Assert.Equal("6", view.Items[0].SubItems[2].Text);
            Assert.Equal("8", view.Items[1].SubItems[2].Text);

            // A map with no axis list shows nothing.
            map.Axis = null;
            // The same view is reused, so each call must drop the rows left by the previous one.
            ROMTable.FillTable(view, map, path);
            Assert.Empty(view.Items);
            ROMTable.FillTable(view, map, map);
            Assert.Empty(view.Items);
            ROMTable.FillTablePercent(view, map, map);
            Assert.Empty(view.Items);
        }
    }
}
