/*
 * Drives DataLib's grid controls through real Mono WinForms forms. It covers the grid's
 * column-header menu (value list, sorts, condition filters), filters and selection set by code,
 * and GridListCtrl's columns, items and relayed events. Helpers reach Mono internals by reflection
 * to find the open header menu and the message-box text. Modal dialogs are answered from a timer,
 * because each click that opens one blocks until it closes. Test parallelization is disabled
 * because the tests share the application's open forms and Mono's tool-strip list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A grid as a program shows it: on a form, with a table of text and numbers.</summary>
    public class TestGrid : DataLib.DataGridView
    {
        public readonly Form Form = new Form();

        public TestGrid()
        {
            // The grid sits on a shown form, as in a program, before its table is set.
            Form.Controls.Add(this);
            Form.Show();
            var table = new DataTable("Parts");
            table.Columns.Add("Part", typeof(string));
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add("Bolt", 12);
            // The apostrophe tests quote doubling in filters, and the null row below is listed as
            // (Blanks).
            table.Rows.Add("Nut's", 30);
            table.Rows.Add("Washer", 12);
            table.Rows.Add(null, 7);
            // Without the new-row placeholder, Rows holds only the four table rows.
            AllowUserToAddRows = false;
            Table = table;
        }

        public HeaderMenuStrip ClickHeader(int col)
        {
            // Row index -1 marks a header click, made with the left mouse button.
            OnColumnHeaderMouseClick(new DataGridViewCellMouseEventArgs(col, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
            // Gives null when the click only closed a menu instead of opening one.
            return UI.OpenMenu();
        }

        /// <summary>
        /// Convert.ToString turns DBNull into an empty string, so null cells read as "".
        /// </summary>
        public string[] Column(int col) => Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[col].Value)).ToArray();
    }

    static class UI
    {
        /// <summary>The header menu on screen, found among Mono's tool strips.</summary>
        public static HeaderMenuStrip OpenMenu()
        {
            // Mono keeps weak references to every tool strip in a private static list; the last
            // visible header menu is the one just opened.
            var list = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return list.Select(w => w.Target).OfType<HeaderMenuStrip>().LastOrDefault(m => m.Visible);
        }

        public static CheckedListBox ListBox(HeaderMenuStrip m) => (CheckedListBox)((ToolStripControlHost)m.Items[(int)HeaderMenuStrip.ItemID.ListBox]).Control;

        /// <summary>
        /// Index 0 of the OK/Cancel host's controls is the OK button in these tests.
        /// </summary>
        public static void Button(HeaderMenuStrip m, int index) => ((Button)((ToolStripControlHost)m.Items[(int)HeaderMenuStrip.ItemID.OkCancelCtrl]).Control.Controls[index]).PerformClick();

        /// <summary>Answers each modal window that opens with the next action, from a timer, as a user would.</summary>
        public static List<string> Answer(params Action<Form>[] actions)
        {
            var seen = new List<string>();
            var queue = new Queue<Action<Form>>(actions);
            // A WinForms timer ticks on the UI thread, so its handler still runs inside the modal
            // loop of ShowDialog.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Until a modal form is visible, the tick does nothing and the timer keeps
                // waiting.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null || queue.Count == 0)
                    return;
                // Mono's message box paints its text rather than holding it in a label.
                var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);
                // Records the form type, then its label texts, message-box text and caption joined
                // by bars, for example "FilterDialog: Part contains|Custom Filter".
                seen.Add(form.GetType().Name + ": " + string.Join("|", form.Controls.OfType<Label>().Select(l => l.Text).Concat(new[] { text, form.Text }).Where(t => t != null)));
                queue.Dequeue()(form);
                if (queue.Count == 0)
                    timer.Stop();
            };
            timer.Start();
            // The list is filled later by the timer, so callers read it after the blocking click
            // returns.
            return seen;
        }

        public static Action<Form> Type(params string[] texts) => f =>
        {
            // Texts fill the text boxes in tab order; more texts than boxes would throw.
            var boxes = f.Controls.OfType<TextBox>().OrderBy(t => t.TabIndex).ToArray();
            for (int i = 0; i < texts.Length; i++)
                boxes[i].Text = texts[i];
            // Setting DialogResult closes the modal dialog, returning OK to the code that showed
            // it.
            f.DialogResult = DialogResult.OK;
        };

        public static readonly Action<Form> Cancel = f => f.DialogResult = DialogResult.Cancel;
        public static readonly Action<Form> Close = f => f.Close();
    }

    public class DataGridViewTests
    {
        [Fact]
        public void HeaderMenuListsValuesAndFiltersToTheChecked()
        {
            var g = new TestGrid();
            // Filters are listed by column index, and applyImportFilters puts them into effect.
            g.setFilters(new StringCollection { "[Part]='Bolt' OR [Part]='Washer'", "[Count]<>30" });
            g.applyImportFilters();
            var menu = g.ClickHeader(0);
            var list = UI.ListBox(menu);
            // Visible rows' values come checked, those this column's own filter hides unchecked,
            // those other columns' filters hide not at all.
            Assert.Equal(new[] { "(Select All)", "Bolt", "Washer", "(Blanks)" }, list.Items.Cast<string>());
            Assert.Equal(new[] { false, true, true, false }, Enumerable.Range(0, 4).Select(list.GetItemChecked));
            Assert.True(menu.ClearFilterEnabled);
            // Bolt is unchecked and (Blanks) checked, so the filter keeps Washer and null parts.
            list.SetItemChecked(1, false);
            list.SetItemChecked(3, true);
            UI.Button(menu, 0);
            Assert.Equal("[Part]='Washer' OR ([Part] Is Null)", g.filter(0));
            // The row filter joins every column's filter, each in parentheses, with AND.
            Assert.Equal("([Part]='Washer' OR ([Part] Is Null)) AND ([Count]<>30)", g.Table.DefaultView.RowFilter);
            Assert.Equal(new[] { "Washer", "" }, g.Column(0));

            // Column 0 now has no filter, and [Count]<>12 leaves only Nut's and the null row. Both
            // show checked, so Select All is checked; unchecking (Blanks) leaves Nut's, whose
            // quote is doubled in the filter.
            g.setFilters(new StringCollection { null, "[Count]<>12" });
            g.applyImportFilters();
            menu = g.ClickHeader(0);
            Assert.True(menu.CheckSelectAll);
            Assert.False(menu.ClearFilterEnabled);
            UI.ListBox(menu).SetItemChecked(2, false);
            UI.Button(menu, 0);
            Assert.Equal("[Part]='Nut''s'", g.filter(0));
            Assert.Equal(new[] { "Nut's" }, g.Column(0));

            // Numbers go bare; the same header clicked while its menu is open only closes it.
            g.ClearAllFilters();
            menu = g.ClickHeader(1);
            UI.ListBox(menu).SetItemChecked(0, false);
            UI.ListBox(menu).SetItemChecked(1, true);
            UI.Button(menu, 0);
            // A number is written without quotes and padded with spaces.
            Assert.Equal("[Count]= 12 ", g.filter(1));
            menu = g.ClickHeader(1);
            menu.Close();
            Assert.Null(g.ClickHeader(1));

            // Fractions are written as expressions read them, whatever the user's culture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German formatting uses a decimal comma, while the filter must use a point.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var sizes = new DataTable("Sizes");
                sizes.Columns.Add("Size", typeof(double));
                sizes.Rows.Add(1.5);
                sizes.Rows.Add(2.25);
                g.Table = sizes;
                menu = g.ClickHeader(0);
                UI.ListBox(menu).SetItemChecked(1, false);
                UI.Button(menu, 0);
                // The filter holds 2.25 as expressions read it, while the cell shows the culture's
                // 2,25.
                Assert.Equal("[Size]= 2.25 ", g.filter(0));
                Assert.Equal(new[] { "2,25" }, g.Column(0));
            }
            finally
            {
                // Restored in finally, so a failure here cannot leave other tests in German
                // formatting.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HeaderMenuReadsHiddenValuesThroughTheColumnWhenIdIsSkipped()
        {
            var g = new TestGrid();
            var table = new DataTable("Parts");
            table.Columns.Add("_ID", typeof(int));
            table.Columns.Add("Part", typeof(string));
            table.Columns.Add("Kind", typeof(string));
            table.Rows.Add(1, "Bolt", "Steel");
            table.Rows.Add(2, "Nut", "Brass");
            // With columns not generated and _ID skipped, header index 1 is Kind. Only the Bolt
            // row, kept by column 0's filter, supplies a value, so Steel alone is listed.
            g.AutoGenerateColumns = false;
            g.Table = table;
            g.setColumnFilter(0, "[Part]='Bolt'");
            g.applyImportFilters();
            var menu = g.ClickHeader(1);
            Assert.Equal(new[] { "(Select All)", "Steel" }, UI.ListBox(menu).Items.Cast<string>());
            menu.Close();
        }

        [Fact]
        public void AllOrNoneCheckedClearFilterAndSortsWork()
        {
            var g = new TestGrid();
            g.setColumnFilter(0, "[Part]='Bolt'");
            g.applyImportFilters();
            var menu = g.ClickHeader(0);
            Assert.True(menu.ClearFilterEnabled);
            // Checking Select All checks every value, and OK then removes the column's filter.
            UI.ListBox(menu).SetItemChecked(0, true);
            Assert.True(menu.CheckSelectAll);
            UI.Button(menu, 0);
            Assert.Null(g.filters()[0]);

            g.setColumnFilter(0, "[Part]='Bolt'");
            menu = g.ClickHeader(0);
            // With nothing checked, OK also removes the filter instead of hiding every row.
            UI.ListBox(menu).SetItemChecked(0, false);
            Assert.Equal(0, menu.CheckedItemsCount);
            UI.Button(menu, 0);
            Assert.Null(g.filters()[0]);

            g.setColumnFilter(0, "[Part]='Bolt'");
            g.applyImportFilters();
            g.ClickHeader(0).Items[(int)HeaderMenuStrip.ItemID.ClearFilter].PerformClick();
            Assert.Null(g.filters()[0]);
            // An empty row filter is treated the same as none.
            Assert.Null(g.Table.DefaultView.RowFilter == "" ? null : g.Table.DefaultView.RowFilter);

            var sorts = new List<string>();
            g.SortColumnChanged += (s, e) => sorts.Add(e.ColumnIndex + " " + e.Direction);
            g.ClickHeader(0).Items[(int)HeaderMenuStrip.ItemID.SortZA].PerformClick();
            // Z to A puts the blank part last; A to Z below puts it first.
            Assert.Equal(new[] { "Washer", "Nut's", "Bolt", "" }, g.Column(0));
            g.ClickHeader(0).Items[(int)HeaderMenuStrip.ItemID.SortAZ].PerformClick();
            Assert.Equal(new[] { "", "Bolt", "Nut's", "Washer" }, g.Column(0));
            // A numeric column is left to the event's handler.
            g.ClickHeader(1).Items[(int)HeaderMenuStrip.ItemID.SortAZ].PerformClick();
            // The event is raised for both text sorts and for the numeric one.
            Assert.Equal(new[] { "0 Descending", "0 Ascending", "1 Ascending" }, sorts);
        }

        [Fact]
        public void ConditionDialogsFilterPromptOnBadInputAndCancelKeepsTheFilter()
        {
            var g = new TestGrid();
            var menu = g.ClickHeader(0);
            var filter = (ToolStripMenuItem)menu.Items[(int)HeaderMenuStrip.ItemID.Filter];
            // Answers are queued before the click, because the click blocks inside the dialog.
            var seen = UI.Answer(UI.Type("a"));
            // Drop-down item 4 opens a contains dialog for a text column and a between dialog for
            // a number column.
            filter.DropDownItems[4].PerformClick();
            Assert.Equal("FilterDialog: Part contains|Custom Filter", seen.Single());
            Assert.Equal("[Part]LIKE '*a*'", g.filter(0));
            Assert.Equal(new[] { "Washer" }, g.Column(0));

            menu = g.ClickHeader(1);
            filter = (ToolStripMenuItem)menu.Items[(int)HeaderMenuStrip.ItemID.Filter];
            // The first between answer is not a number, so a message box appears and is closed;
            // the dialog then returns for the second answer.
            seen = UI.Answer(UI.Type("x", "y"), UI.Close, UI.Type("10", "20"));
            filter.DropDownItems[4].PerformClick();
            Assert.StartsWith("BetweenNumbersDlg", seen[0]);
            Assert.Contains("Please enter a valid value.", seen[1]);
            Assert.Equal("10<=[Count] AND [Count]<=20", g.filter(1));
            // Counts from 10 to 20 match Bolt and Washer (12 each), and column 0's LIKE filter
            // keeps only Washer, so one row is left.
            Assert.Equal(new[] { "12" }, g.Column(1));

            menu = g.ClickHeader(1);
            filter = (ToolStripMenuItem)menu.Items[(int)HeaderMenuStrip.ItemID.Filter];
            UI.Answer(UI.Cancel);
            filter.DropDownItems[0].PerformClick();
            // Cancelling the dialog leaves the earlier between filter in place.
            Assert.Equal("10<=[Count] AND [Count]<=20", g.filter(1));
        }

        [Fact]
        public void FiltersAndSelectionByCode()
        {
            var g = new TestGrid();
            g.setFilters(new StringCollection { "[Part] LIKE 'W*'", null, "extra" });
            // With two columns, the third filter is dropped; an index past them gives an empty
            // string.
            Assert.Equal(2, g.filters().Count);
            Assert.Equal("", g.filter(5));
            g.applyImportFilters();
            Assert.Equal(new[] { "Washer" }, g.Column(0));
            g.ClearAllFilters();
            Assert.Equal(4, g.Rows.Count);

            Assert.True(g.SelectRow("Washer", 0));
            // GetCurSel gives the selected row's cell as text, and null for column 2, which the
            // grid lacks.
            Assert.Equal("12", g.GetCurSel(1));
            Assert.Null(g.GetCurSel(2));
            Assert.False(g.SelectRow("Screw", 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => g.SelectRow("Bolt", -1));
            Assert.True(g.SelectRow(1));
            Assert.Equal(1, g.CurrentCell.RowIndex);
            // Rows run from 0 to 3, so row 4 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => g.SelectRow(4));
        }
    }

    public class GridListCtrlTests
    {
        static GridListCtrl NewList()
        {
            var form = new Form();
            var list = new GridListCtrl();
            form.Controls.Add(list);
            form.Show();
            list.AddColumn("Key", typeof(int));
            list.AddColumn("Name", typeof(string));
            list.AddColumn("Size", typeof(double));
            // Column 0 becomes the key, which the list then hides.
            list.SetPrimaryKeyColumn(0);
            string[] names = { "Alpha", "Beta", "Gamma" };
            for (int i = 0; i < 3; i++)
            {
                // AddItem takes the key and returns the new row's index, which SetItem uses.
                list.SetItem(list.AddItem(i), 1, names[i]);
                list.SetItem(i, 2, i * 1.5);
            }
            return list;
        }

        [Fact]
        public void ListColumnsItemsAndSelection()
        {
            var list = NewList();
            var grid = (DataLib.DataGridView)list.Controls[0];
            Assert.False(grid.Columns[0].Visible);
            // IntegralWidth is the summed width of the two visible columns.
            Assert.Equal(grid.Columns[1].Width + grid.Columns[2].Width, list.IntegralWidth);
            list.SetTextAligment(1, DataGridViewContentAlignment.MiddleRight);

            // FindItem looks up by key and gives the row index, or -1 when the key is missing.
            Assert.Equal(2, list.FindItem(2));
            Assert.Equal(-1, list.FindItem(9));
            Assert.True(list.Contains(1, "Beta"));
            // Row 2's size is 2 × 1.5 = 3.0.
            Assert.True(list.Contains(2, 3.0));
            list.ClearItem(1, 1);
            Assert.False(list.Contains(1, "Beta"));
            // ClearItem leaves the cell null, which Contains then matches.
            Assert.True(list.Contains(1, null));

            list.MultiSelect = true;
            list.SetCurSel(2);
            grid.Rows[0].Selected = true;
            // SetCurSel and the manual selection of row 0 together give two selected rows.
            Assert.Equal(2, list.GetSelectedIndices(out var indices));
            Assert.Equal(new[] { 0, 2 }, indices.OrderBy(i => i));
            list.Sort(1, ListSortDirection.Descending);
            // Beta was cleared, so descending order puts Gamma first, then Alpha, then the null
            // name.
            Assert.Equal("Gamma", grid.Rows[0].Cells[1].Value);

            Assert.True(list.DeleteItem(0));
            // Deleting 0 again gives false, the first call having removed it.
            Assert.False(list.DeleteItem(0));
            // DeleteColumn returns the number of columns left.
            Assert.Equal(2, list.DeleteColumn(2));
            // The columns that stay keep the key hidden and their alignment.
            Assert.False(grid.Columns[0].Visible);
            Assert.Equal(DataGridViewContentAlignment.MiddleRight, grid.Columns[1].DefaultCellStyle.Alignment);
            list.DeleteAllItems();
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void RowDeletionsRelayedOnlyWhenNotItsOwnAndDoubleClickReported()
        {
            var list = NewList();
            var grid = (DataLib.DataGridView)list.Controls[0];
            var events = new List<string>();
            list.RowDeleting += (s, e) => events.Add("deleting " + e.RowIndex);
            list.RowDeleted += (s, e) => events.Add("deleted");
            list.CellDoubleClicked += (s, e) => events.Add("double " + e.RowIndex + "," + e.ColumnIndex);
            // Deleting straight from the bound table relays RowDeleting with index 1, then
            // RowDeleted.
            grid.Table.Rows[1].Delete();
            grid.CurrentCell = grid.Rows[1].Cells[1];
            // OnDoubleClick is protected, so it is called by reflection; the current cell supplies
            // the reported row and column.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { EventArgs.Empty });
            Assert.Equal(new[] { "deleting 1", "deleted", "double 1,1" }, events);
            // Its own deletions are not relayed.
            list.DeleteItem(2);
            list.DeleteAllItems();
            // The list's own deletions add no events, so the count stays at 3.
            Assert.Equal(3, events.Count);
        }
    }
}
