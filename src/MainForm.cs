/*
 * Builds a window where the user picks a reference and a comparison ROM image, each resolved to a
 * Definition, and compares one map at a time. Loading either image rebuilds MapList from the names
 * of valid maps that both definitions share. Choosing a name fills four ListViews through
 * ROMTable: each image's values, their difference and the change in percent. Reference and
 * Comparison are the shared state. Both must be loaded before any name appears, and a failed load
 * keeps the earlier definition.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Comparer
{
    /// <summary>
    /// The main window: a reference and a comparison image, the maps that both define, and the
    /// chosen map's values in each image, their difference and the change in percent.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Internal; the tests drive the form through these controls instead of the dialogs.
        /// </summary>
        internal Label ReferenceLabel = new Label { AutoSize = true };
        internal Label ComparisonLabel = new Label { AutoSize = true };
        internal ListBox MapList = new ListBox { Dock = DockStyle.Left, Width = 200 };
        internal ListView ReferenceView = CreateView();
        internal ListView ComparisonView = CreateView();
        internal ListView DifferenceView = CreateView();
        internal ListView PercentView = CreateView();

        /// <summary>
        /// Null until an image with a matching definition is loaded; a later failed load leaves the
        /// previous one in place.
        /// </summary>
        private Definition Reference;
        private Definition Comparison;

        public MainForm()
        {
            Text = "Comparer";
            Width = 1000;
            Height = 700;

            Button referenceButton = new Button { Text = "Reference...", AutoSize = true };
            referenceButton.Click += (sender, e) => ChooseImage(LoadReference);
            Button comparisonButton = new Button { Text = "Comparison...", AutoSize = true };
            comparisonButton.Click += (sender, e) => ChooseImage(LoadComparison);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { referenceButton, ReferenceLabel, comparisonButton, ComparisonLabel });

            TableLayoutPanel views = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            views.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            views.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            views.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            views.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            // The table fills across two columns, so the two images sit on top and the difference
            // and percent views below.
            views.Controls.AddRange(new Control[] { ReferenceView, ComparisonView, DifferenceView, PercentView });

            // This also fires when ListMaps clears a list that had a selection; ShowMap then finds
            // no selected item and returns.
            MapList.SelectedIndexChanged += (sender, e) => ShowMap();
            // Docking runs from the last control added, so the filling views come first.
            Controls.AddRange(new Control[] { views, MapList, buttons });
        }

        private static ListView CreateView()
        {
            return new ListView { View = View.Details, Dock = DockStyle.Fill };
        }

        private void ChooseImage(Action<string> load)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                // Cancelling leaves both definitions and the map list untouched.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    load(dialog.FileName);
                }
            }
        }

        internal void LoadReference(string path)
        {
            // The ?? keeps the old definition when LoadImage returns null, so the pair stays
            // comparable; the list is rebuilt either way.
            Reference = LoadImage(path, ReferenceLabel) ?? Reference;
            ListMaps();
        }

        internal void LoadComparison(string path)
        {
            Comparison = LoadImage(path, ComparisonLabel) ?? Comparison;
            ListMaps();
        }

        /// <summary>
        /// Returns the image's definition, or null after telling the user that none matches it.
        /// </summary>
        private Definition LoadImage(string path, Label label)
        {
            Definition definition = new Definition(path);
            // Definition marks an unmatched image by leaving Maps null, including an image too
            // short to hold its ID.
            if (definition.Maps == null)
            {
                MessageBox.Show(this, "No definition matches " + path + ".", Text);
                return null;
            }
            label.Text = path + " (" + definition.RomId + ")";
            return definition;
        }

        private static MapDescription FindMap(Definition definition, string name)
        {
            // Only valid maps count, so a name whose entry in one definition is invalid is treated
            // as absent there; with duplicate names the first valid one wins.
            return definition.Maps.FirstOrDefault(x => x.Name == name && x.IsValid());
        }

        private void ListMaps()
        {
            MapList.Items.Clear();
            // Until both images are loaded the list stays empty, so ShowMap never runs with a null
            // definition.
            if (Reference != null && Comparison != null)
            {
                // Names follow the reference definition's order, and a name the reference holds
                // twice is listed twice.
                foreach (MapDescription map in Reference.Maps)
                {
                    if (map.IsValid() && FindMap(Comparison, map.Name) != null)
                    {
                        MapList.Items.Add(map.Name);
                    }
                }
            }
        }

        private void ShowMap()
        {
            string name = (string)MapList.SelectedItem;
            if (name == null)
            {
                return;
            }
            // Neither result is null, because every listed name has a valid map in both
            // definitions.
            MapDescription referenceMap = FindMap(Reference, name);
            MapDescription comparisonMap = FindMap(Comparison, name);
            // The difference and percent tables read the bytes that the first two calls keep.
            ROMTable.FillTable(ReferenceView, referenceMap, Reference.FileName);
            ROMTable.FillTable(ComparisonView, comparisonMap, Comparison.FileName);
            ROMTable.FillTable(DifferenceView, comparisonMap, referenceMap);
            ROMTable.FillTablePercent(PercentView, comparisonMap, referenceMap);
            // Naming comes after filling, because FillTable empties the view and the name is read
            // back from the first row's first cell.
            ROMTable.NameTable(ReferenceView, Reference.RomId);
            ROMTable.NameTable(ComparisonView, Comparison.RomId);
            ROMTable.NameTable(DifferenceView, "Diff");
            ROMTable.NameTable(PercentView, "%");
        }
    }
}
