/*
 * The pop-up menu a column header click opens in DataGridView: sort items, Clear filter, a
 * Filter submenu of conditions, and a checked list of the column's values under a select-all
 * entry with OK and Cancel buttons. Items sit in ItemID order; a condition is reported by its
 * position in the submenu, cast to ItemID.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DataLib
{
    public delegate void HeaderMenuItemClickedEventHandler(object sender, HeaderMenuItemClickedEventArgs e);
    public delegate void HeaderMenuButtonEventHandler(object sender);

    public class HeaderMenuItemClickedEventArgs : EventArgs
    {
        public HeaderMenuItemClickedEventArgs(HeaderMenuStrip.ItemID itemIndex, HeaderMenuStrip.ItemID subItemIndex, ToolStripItem clickedItem)
        {
            ItemIndex = itemIndex;
            SubItemIndex = subItemIndex;
            ClickedItem = clickedItem;
        }

        public HeaderMenuStrip.ItemID ItemIndex { get; }
        public HeaderMenuStrip.ItemID SubItemIndex { get; }
        public ToolStripItem ClickedItem { get; }
    }

    public class HeaderMenuStrip : ContextMenuStrip
    {
        public enum ItemID { SortAZ, SortZA, Separator1, ClearFilter, Filter, Separator2, ListBox, OkCancelCtrl }

        // Submenu item names double as DataGridView.resx keys of the dialog label texts.
        private static readonly string[,] NumericConditions =
        {
            { "Equals", "Equals..." }, { "NotEquals", "Does Not Equal..." }, { "LessOrEqual", "Less Than Or Equal To..." },
            { "GreaterOrEqual", "Greater Than Or Equal To..." }, { "Between", "Between..." },
        };
        private static readonly string[,] TextConditions =
        {
            { "Equals", "Equals..." }, { "NotEquals", "Does Not Equal..." }, { "BeginsWith", "Begins With..." },
            { "NotBeginsWith", "Does Not Begin With..." }, { "Contains", "Contains..." }, { "NotContains", "Does Not Contain..." },
            { "EndsWith", "Ends With..." }, { "NotEndsWith", "Does Not End With..." },
        };

        private readonly ToolStripMenuItem _clearFilter;
        private readonly CheckedListBox _listBox = new CheckedListBox();
        private readonly List<object> _values = new List<object>();
        private bool _checking;

        public new event HeaderMenuItemClickedEventHandler ItemClicked;
        public event HeaderMenuButtonEventHandler OkClicked;
        public event HeaderMenuButtonEventHandler CancelClicked;

        public HeaderMenuStrip(bool numeric)
        {
            var filter = new ToolStripMenuItem(numeric ? "Number Filters" : "Text Filters");
            var conditions = numeric ? NumericConditions : TextConditions;
            for (int i = 0; i < conditions.GetLength(0); i++)
            {
                var condition = Item(conditions[i, 1], ItemID.Filter, (ItemID)i);
                condition.Name = conditions[i, 0];
                filter.DropDownItems.Add(condition);
            }

            _clearFilter = Item("Clear Filter", ItemID.ClearFilter, ItemID.ClearFilter);
            _listBox.CheckOnClick = true;
            _listBox.Size = new Size(180, 150);
            _listBox.Items.Add("(Select All)");
            _listBox.ItemCheck += ListBox_ItemCheck;

            var ok = new Button { Text = "OK", Location = new Point(20, 4), Size = new Size(75, 23) };
            var cancel = new Button { Text = "Cancel", Location = new Point(100, 4), Size = new Size(75, 23) };
            ok.Click += (s, e) => { OkClicked?.Invoke(this); Close(ToolStripDropDownCloseReason.ItemClicked); };
            cancel.Click += (s, e) => { CancelClicked?.Invoke(this); Close(ToolStripDropDownCloseReason.ItemClicked); };
            var buttons = new Panel { Size = new Size(180, 31) };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);

            Items.AddRange(new ToolStripItem[]
            {
                Item("Sort A to Z", ItemID.SortAZ, ItemID.SortAZ), Item("Sort Z to A", ItemID.SortZA, ItemID.SortZA), new ToolStripSeparator(),
                _clearFilter, filter, new ToolStripSeparator(),
                new ToolStripControlHost(_listBox) { AutoSize = false, Size = _listBox.Size },
                new ToolStripControlHost(buttons) { AutoSize = false, Size = buttons.Size },
            });
        }

        public bool ClearFilterEnabled
        {
            get { return _clearFilter.Enabled; }
            set { _clearFilter.Enabled = value; }
        }

        public bool CheckSelectAll { get { return _listBox.GetItemChecked(0); } }

        public int CheckedItemsCount { get { return CheckedItems.Count; } }

        /// <summary>
        /// The values of the checked entries, the select-all entry left out.
        /// </summary>
        public List<object> CheckedItems
        {
            get
            {
                var items = new List<object>();
                for (int i = 0; i < _values.Count; i++)
                    if (_listBox.GetItemChecked(i + 1))
                        items.Add(_values[i]);
                return items;
            }
        }

        public void AddListBoxItem(object value, bool isChecked)
        {
            _values.Add(value);
            _listBox.Items.Add(value == DBNull.Value ? "(Blanks)" : value.ToString(), isChecked);
            // The select-all entry stays checked while every value is.
            _checking = true;
            _listBox.SetItemChecked(0, CheckedItems.Count == _values.Count);
            _checking = false;
        }

        /// <summary>
        /// A menu item whose click closes the menu, then reports the item and its submenu
        /// position.
        /// </summary>
        private ToolStripMenuItem Item(string text, ItemID item, ItemID subItem)
        {
            var menuItem = new ToolStripMenuItem(text);
            menuItem.Click += (s, e) =>
            {
                Close(ToolStripDropDownCloseReason.ItemClicked);
                ItemClicked?.Invoke(this, new HeaderMenuItemClickedEventArgs(item, subItem, menuItem));
            };
            return menuItem;
        }

        /// <summary>
        /// Select-all checks or clears every value; a value change checks select-all only when
        /// all values end up checked.
        /// </summary>
        private void ListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_checking)
                return;
            _checking = true;
            bool check = e.NewValue == CheckState.Checked;
            if (e.Index == 0)
                for (int i = 1; i < _listBox.Items.Count; i++)
                    _listBox.SetItemChecked(i, check);
            else
                _listBox.SetItemChecked(0, check && CheckedItems.Count + 1 == _values.Count);
            _checking = false;
        }
    }
}
