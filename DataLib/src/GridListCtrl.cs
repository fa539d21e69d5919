/*
 * A DataGridCtrl subclass that keeps its rows in a private DataTable handed to the inner grid, so
 * row and column data changes go through the table while display settings go to m_DataGridView.
 * Rows are addressed either by table position or by a single-column primary key chosen with
 * SetPrimaryKeyColumn, which AddItem, DeleteItem and FindItem rely on. The table's row-deletion
 * notifications are passed on as RowDeleting and RowDeleted only while
 * EnableDataTableRowDeleteEventHandler is true, and the class clears that flag around its own
 * deletions. Grid double-clicks surface as CellDoubleClicked, and filter and sort calls are
 * forwarded unchanged to the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace DataLib
{
    public class GridListCtrl : DataGridCtrl
    {
        /// <summary>
        /// Holds all row data; being readonly it is never replaced, so the event subscriptions made
        /// in the constructor stay attached for the control's lifetime.
        /// </summary>
        protected readonly DataTable DataTable = new DataTable();
        /// <summary>
        /// Backing delegates for the custom event accessors further down; each is null until a
        /// handler is added.
        /// </summary>
        private GridListCtrlRowChangeEventHandler RowDeletingEventHandler;
        private GridListCtrlRowChangeEventHandler RowDeletedEventHandler;
        private GridListCtrlCellDoubleClickEventHandler CellDoubleClickedEventHandler;
        /// <summary>
        /// While false, the table's deletion notifications are not relayed; DeleteItem and
        /// DeleteAllItems set it false only for the duration of their own removal.
        /// </summary>
        protected bool EnableDataTableRowDeleteEventHandler = true;

        /// <summary>
        /// Subscribes to the table's deletion events before handing the table to the grid, then
        /// makes the grid read-only with no new-row line and with multi-row selection by default;
        /// the Allow and MultiSelect properties below can change these later.
        /// </summary>
        public GridListCtrl()
        {
            // Initialize DataTable
            DataTable.RowDeleting += new DataRowChangeEventHandler(DataTable_RowDeleting);
            DataTable.RowDeleted += new DataRowChangeEventHandler(DataTable_RowDeleted);

            // Initialize dataGridView
            this.m_DataGridView.ReadOnly = true;
            this.m_DataGridView.AllowUserToAddRows = false;
            this.m_DataGridView.MultiSelect = true;
            this.m_DataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            this.m_DataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.m_DataGridView.DoubleClick += new EventHandler(DataGridView_DoubleClick);

            // Assign DataTable to DataGridView Data Source
            this.m_DataGridView.Table = DataTable;
        }

        /// <summary>
        /// Runs for any double-click on the grid but reports it only when a handler exists and a
        /// current cell is set; the event args copy that cell's row and column indices.
        /// </summary>
        private void DataGridView_DoubleClick(object sender, EventArgs e)
        {
            // Get handler and fire event
            if (CellDoubleClickedEventHandler != null)
            {
                if (m_DataGridView.CurrentCell != null)
                {
                    CellDoubleClickedEventHandler(this, new GridListCtrlCellDoubleClickEventArgs(m_DataGridView.CurrentCell));
                }
            }
        }

        /// <summary>
        /// Relays the table's RowDeleted with the table as sender, unless notifications are
        /// suppressed.
        /// </summary>
        private void DataTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            // Call handler
            if (EnableDataTableRowDeleteEventHandler && (RowDeletedEventHandler != null))
            {
                RowDeletedEventHandler(sender, new GridListCtrlRowChangeEventArgs(e.Row, e.Action));
            }
        }

        /// <summary>
        /// Counts grid rows rather than table rows, so it includes the new-row placeholder whenever
        /// AllowUserToAddRows is true.
        /// </summary>
        public int Count { get { return m_DataGridView.Rows.Count; } }

        public int ColumnCount  { get { return m_DataGridView.ColumnCount;} }

        private void DataTable_RowDeleting(object sender, DataRowChangeEventArgs e)
        {
            // Call handler
            if (EnableDataTableRowDeleteEventHandler && (RowDeletingEventHandler != null))
            {
                RowDeletingEventHandler(sender, new GridListCtrlRowChangeEventArgs(e.Row, e.Action));
            }
        }

        public DataGridViewAutoSizeColumnsMode AutoSizeColumnMode
        {
            get
            {
                return m_DataGridView.AutoSizeColumnsMode;
            }
            set
            {
                m_DataGridView.AutoSizeColumnsMode = value;
            }
        }

        /// <summary>
        /// Sums widths of visible columns only, so the hidden primary-key column is left out; for
        /// example, visible widths 100 and 60 plus a hidden 80 give 160.
        /// </summary>
        public int IntegralWidth
        {
            get 
            { 
                return m_DataGridView.Columns.Cast<DataGridViewColumn>()
                            .Where(col => col.Visible)
                            .Select(col => col.Width)
                            .Sum(); 
            }
        }

        public void AutoResizeColumns(DataGridViewAutoSizeColumnsMode mode)
        {
            m_DataGridView.AutoResizeColumns(mode);
        }

        public bool AllowUserToAddRows
        {
            get
            {
                return m_DataGridView.AllowUserToAddRows;
            }
            set
            {
                m_DataGridView.AllowUserToAddRows = value;
            }
        }

        public bool AllowUserToDeleteRows
        {
            get
            {
                return m_DataGridView.AllowUserToDeleteRows;
            }
            set
            {
                m_DataGridView.AllowUserToDeleteRows = value;
            }
        }

        public bool AllowUserToResizeRows
        {
            get
            {
                return m_DataGridView.AllowUserToResizeRows;
            }
            set
            {
                m_DataGridView.AllowUserToResizeRows = value;
            }
        }

        public bool AllowUserToResizeColumns
        {
            get
            {
                return m_DataGridView.AllowUserToResizeColumns;
            }
            set
            {
                m_DataGridView.AllowUserToResizeColumns = value;
            }
        }

        public bool MultiSelect
        {
            get
            {
                return m_DataGridView.MultiSelect;
            }
            set
            {
                m_DataGridView.MultiSelect = value;
            }
        }

        public int SelectedCount  { get { return m_DataGridView.SelectedRows.Count; } }
        /// <summary>
        /// Get indices of selected rows (for single and multiple select states)
        /// </summary>
        /// <param name="indices">int[] of selected rows</param>
        /// <returns>Number of selected rows</returns>
        public int GetSelectedIndices(out int[] indices)
        {
            int numSelected = SelectedCount;
            indices = null;

            // indices stays null when nothing is selected, so callers must check the return value
            // before using the array.
            if (numSelected > 0)
            {
                indices = new int[numSelected];
                for (int index = 0; index < numSelected; index++)
                {
                    // Entries follow the order of SelectedRows and are not sorted here.
                    indices[index] = m_DataGridView.SelectedRows[index].Index;
                }
            }
            
            return numSelected;
        }
        
        /// <summary>
        /// Clear all filters from columns.
        /// </summary>
        public void ClearAllFilters()
        {
            m_DataGridView.ClearAllFilters();
        }
        
        /// <summary>
        /// Get the current filter settings.
        /// </summary>
        /// <returns>StringCollection of filters for the columns.</returns>
        public System.Collections.Specialized.StringCollection filters()
        {
            return m_DataGridView.filters();
        }
        
        /// <summary>
        /// Get the filter for a column.
        /// </summary>
        /// <param name="colIndex">Index of column to select filter.</param>
        /// <returns>string containing filter.</returns>
        public string filter(int colIndex)
        {
            return m_DataGridView.filter(colIndex);
        }
        
        /// <summary>
        /// Set the filters on the columns.
        /// </summary>
        /// <param name="new_filters">StringCollection containing filters to apply to columns.</param>
        public void setFilters(System.Collections.Specialized.StringCollection new_filters)
        {
            m_DataGridView.setFilters(new_filters);
        }
        
        /// <summary>
        /// Set the filter on a column.
        /// </summary>
        /// <param name="colIndex">Index of column to apply new filter.</param>
        /// <param name="filter_value">string containing filter to apply to column.</param>
        public void setFilter(int colIndex, string filter_value)
        {
            m_DataGridView.setColumnFilter(colIndex, filter_value);
        }
        
                
        /// <summary>
        /// Apply filters that were pre-sent to a grid.
        /// </summary>
        public void applyImportFilters()
        {
            m_DataGridView.applyImportFilters();
        }

        /// <summary>
        /// New columns allow DBNull so that AddItem can create a row with only the key set. The
        /// result is the new column's table index; for example, adding to a table with two columns
        /// returns 2. The methods that index m_DataGridView.Columns assume grid and table column
        /// indices match.
        /// </summary>
        public int AddColumn(string columnName, Type dataType)
        {
            DataColumn newCol = new DataColumn(columnName, dataType);
            newCol.AllowDBNull = true;
            DataTable.Columns.Add(newCol);
            return (DataTable.Columns.Count - 1);
        }

        /// <summary>
        /// Returns the number of columns left, not the removed index, and every later column shifts
        /// down by one.
        /// </summary>
        public int DeleteColumn(int col)
        {
            DataTable.Columns.RemoveAt(col);
            return DataTable.Columns.Count;
        }

        /// <summary>
        /// col indexes grid columns, so it matches a table column only while both keep the same
        /// order.
        /// </summary>
        public void SetTextAligment(int col, DataGridViewContentAlignment aligment)
        {
            m_DataGridView.Columns[col].DefaultCellStyle.Alignment = aligment;
        }

        public DataGridViewContentAlignment GetTextAligment(int col)
        {
            return m_DataGridView.Columns[col].DefaultCellStyle.Alignment;
        }

        public void SetTextFormat(int col, string format)
        {
            m_DataGridView.Columns[col].DefaultCellStyle.Format = format;
        }

        public string GetTextFormat(int col)
        {
            return m_DataGridView.Columns[col].DefaultCellStyle.Format;
        }

        /// <summary>
        /// A non-null key is written into the first primary-key column, so SetPrimaryKeyColumn must
        /// have been called first. A null key leaves every cell DBNull, which Rows.Add rejects once
        /// a key column exists because key columns disallow nulls. AcceptChanges commits pending
        /// changes for the whole table, not just the new row. The result is the table position; for
        /// example, adding to five rows returns 5.
        /// </summary>
        public int AddItem(object primaryKey)
        {
            DataRow newRow = DataTable.NewRow();

            if (primaryKey != null)
            {
                DataColumn[] primaryKeyCol = DataTable.PrimaryKey;
                newRow[primaryKeyCol[0]] = primaryKey;
            }

            DataTable.Rows.Add(newRow);
            DataTable.AcceptChanges();
            return (DataTable.Rows.Count - 1);
        }
        /// <summary>
        /// item indexes DataTable.Rows, the same positions AddItem and FindItem return, and subItem
        /// indexes table columns.
        /// </summary>
        public void SetItem(int item, int subItem, object value)
        {
            DataTable.Rows[item][subItem] = value;
        }

        /// <summary>
        /// Moves the current cell to grid row item while keeping the current column, so a current
        /// cell must already exist.
        /// </summary>
        public void SetCurSel(int item)
        {
            m_DataGridView.CurrentCell = m_DataGridView.Rows[item].Cells[m_DataGridView.CurrentCell.ColumnIndex];
        }

        /// <summary>
        /// Makes this column the table's only key, which Find in DeleteItem and FindItem and the
        /// key assignment in AddItem depend on, and hides it in the grid. Setting PrimaryKey fails
        /// if the column already holds duplicates or nulls.
        /// </summary>
        public void SetPrimaryKeyColumn(int index)
        {
            var cols = new DataColumn[] { DataTable.Columns[index] };
            DataTable.PrimaryKey = cols;
            m_DataGridView.Columns[index].Visible = false;
        }

        /// <summary>
        /// Scans every table row linearly and skips rows marked Deleted. Only short, int, long,
        /// double and string columns are searched, and any other column type returns false. value
        /// must be boxed as exactly the column's type: for example, an int 5 passed for a long
        /// column fails the unboxing cast with InvalidCastException, and a null value cannot be
        /// unboxed for numeric columns.
        /// </summary>
        public bool Contains(int columnIndex, object value)
        {
            var result = false;
 
            if (DataTable.Columns[columnIndex].DataType == typeof(short))
            {
               // Field reads DBNull as null, and a lifted comparison against null is false, so
               // empty cells never match in the numeric branches.
               result = DataTable.AsEnumerable().Any(row => { return row.RowState != DataRowState.Deleted && row.Field<System.Nullable<short>>(DataTable.Columns[columnIndex]) == (short)value && row.Field<System.Nullable<short>>(DataTable.Columns[columnIndex]) != null; });
            }
            else if (DataTable.Columns[columnIndex].DataType == typeof(int))
            {
               result = DataTable.AsEnumerable().Any(row => { return row.RowState != DataRowState.Deleted && row.Field<System.Nullable<int>>(DataTable.Columns[columnIndex]) == (int)value && row.Field<System.Nullable<int>>(DataTable.Columns[columnIndex]) != null; });
            }
            else if (DataTable.Columns[columnIndex].DataType == typeof(long))
            {
               result = DataTable.AsEnumerable().Any(row => { return row.RowState != DataRowState.Deleted && row.Field<System.Nullable<long>>(DataTable.Columns[columnIndex]) == (long)value && row.Field<System.Nullable<long>>(DataTable.Columns[columnIndex]) != null; });
            }
            else if (DataTable.Columns[columnIndex].DataType == typeof(double))
            {
               result = DataTable.AsEnumerable().Any(row => { return row.RowState != DataRowState.Deleted && row.Field<System.Nullable<double>>(DataTable.Columns[columnIndex]) == (double)value && row.Field<System.Nullable<double>>(DataTable.Columns[columnIndex]) != null; });
            }
            else if (DataTable.Columns[columnIndex].DataType == typeof(System.String))
            {
               // Unlike the numeric branches, a null value here matches cells holding DBNull,
               // because Field<string> returns null for them.
               result = DataTable.AsEnumerable().Any(row => { return row.RowState != DataRowState.Deleted && row.Field<System.String>(DataTable.Columns[columnIndex]) == (string)value; });
            }
 
            return result;
        }
        /// <summary>
        /// Looks the row up by primary key, so a key must be set, and returns false when no row has
        /// that key. The row is removed outright rather than marked Deleted, and notifications are
        /// switched off around the removal, so RowDeleting and RowDeleted subscribers are not told
        /// about deletions made through this method.
        /// </summary>
        public bool DeleteItem(object item)
        {
            DataRow row = DataTable.Rows.Find(item);

            if (row != null)
            {
                EnableDataTableRowDeleteEventHandler = false;
                DataTable.Rows.Remove(row);
                EnableDataTableRowDeleteEventHandler = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empties the cell with DBNull, which AddColumn's AllowDBNull setting permits on every
        /// column except the key column.
        /// </summary>
        public void ClearItem(int item, int subItem)
        {
            DataTable.Rows[item][subItem] = System.DBNull.Value;
        }

        /// <summary>
        /// Removes every row while relaying is switched off, so subscribers receive no deletion
        /// notifications for it.
        /// </summary>
        public void DeleteAllItems()
        {
            EnableDataTableRowDeleteEventHandler = false;
            DataTable.Rows.Clear();
            EnableDataTableRowDeleteEventHandler = true;
        }

        /// <summary>
        /// Returns the row's position in DataTable.Rows, or -1 when no row has the key; like
        /// DeleteItem, it needs a primary key.
        /// </summary>
        public int FindItem(object primaryKey)
        {
            DataRow row = DataTable.Rows.Find(primaryKey);
            if (row != null)
            {
                return DataTable.Rows.IndexOf(row);
            }
            return (-1);
        }

        /// <summary>
        /// Sort by a specific column
        /// </summary>
        /// <param name="sortColumn">Column index</param>
        /// <param name="direction">Direction of Sort</param>
        public void Sort(int sortColumn, ListSortDirection direction)
        {
            // sortColumn is a grid column index.
            m_DataGridView.Sort(m_DataGridView.Columns[sortColumn], direction);
        }

        #region Events
        /// <summary>
        /// Handlers are added and removed with a compare-and-swap loop. Combine or Remove builds a
        /// new delegate from a snapshot, and CompareExchange stores it only if the field still
        /// holds that snapshot. Otherwise the loop retries with the value it found, so concurrent
        /// subscribers cannot overwrite each other.
        /// </summary>
        public event GridListCtrlRowChangeEventHandler RowDeleting
        {
            add
            {
                GridListCtrlRowChangeEventHandler handler = RowDeletingEventHandler;
                GridListCtrlRowChangeEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    GridListCtrlRowChangeEventHandler newHandler = (GridListCtrlRowChangeEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<GridListCtrlRowChangeEventHandler>(ref RowDeletingEventHandler, newHandler, prevHandler);
                }
                while ((object)handler != (object)prevHandler);
            }
            remove
            {
                GridListCtrlRowChangeEventHandler handler = RowDeletingEventHandler;
                GridListCtrlRowChangeEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    GridListCtrlRowChangeEventHandler newHandler = (GridListCtrlRowChangeEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<GridListCtrlRowChangeEventHandler>(ref RowDeletingEventHandler, newHandler, prevHandler);
                }
                while ((object)handler != (object)prevHandler);
            }

        }
        /// <summary>
        /// Uses the same compare-and-swap pattern as RowDeleting, applied to
        /// RowDeletedEventHandler.
        /// </summary>
        public event GridListCtrlRowChangeEventHandler RowDeleted
        {
            add
            {
                GridListCtrlRowChangeEventHandler handler = RowDeletedEventHandler;
                GridListCtrlRowChangeEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    GridListCtrlRowChangeEventHandler newHandler = (GridListCtrlRowChangeEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<GridListCtrlRowChangeEventHandler>(ref RowDeletedEventHandler, newHandler, prevHandler);
                }
                while ((object)handler != (object)prevHandler);
            }
            remove
            {
                GridListCtrlRowChangeEventHandler handler = RowDeletedEventHandler;
                GridListCtrlRowChangeEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    GridListCtrlRowChangeEventHandler newHandler = (GridListCtrlRowChangeEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<GridListCtrlRowChangeEventHandler>(ref RowDeletedEventHandler, newHandler, prevHandler);
                }
                while ((object)handler != (object)prevHandler);
            }

        }
        /// <summary>
        /// Uses the same compare-and-swap pattern, applied to CellDoubleClickedEventHandler.
        /// </summary>
        public event GridListCtrlCellDoubleClickEventHandler CellDoubleClicked
        {
            add
            {
                GridListCtrlCellDoubleClickEventHandler handler = CellDoubleClickedEventHandler;
                GridListCtrlCellDoubleClickEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    GridListCtrlCellDoubleClickEventHandler newHandler = (GridListCtrlCellDoubleClickEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<GridListCtrlCellDoubleClickEventHandler>(ref CellDoubleClickedEventHandler, newHandler, prevHandler);
                }
                while ((object)handler != (object)prevHandler);
            }
            remove
            {
                GridListCtrlCellDoubleClickEventHandler handler = CellDoubleClickedEventHandler;
                GridListCtrlCellDoubleClickEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    GridListCtrlCellDoubleClickEventHandler newHandler = (GridListCtrlCellDoubleClickEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<GridListCtrlCellDoubleClickEventHandler>(ref CellDoubleClickedEventHandler, newHandler, prevHandler);
                }
                while ((object)handler != (object)prevHandler);
            }

        }
        #endregion

        /// <summary>
        /// Sets the control's own designer properties: font-based scaling dimensions, scrolling and
        /// name.
        /// </summary>
        public void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GridListCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScroll = true;
            this.Name = "GridListCtrl";
            this.ResumeLayout(false);
        }
    }

    public delegate void GridListCtrlRowChangeEventHandler(object sender, GridListCtrlRowChangeEventArgs e);
    public delegate void GridListCtrlCellDoubleClickEventHandler(object sender, GridListCtrlCellDoubleClickEventArgs e);

    /// <summary>
    /// Row-change arguments whose RowIndex looks up the row's position in its table each time it is
    /// read, so later insertions or removals are reflected; IndexOf gives -1 for a row that is no
    /// longer in the collection.
    /// </summary>
    public class GridListCtrlRowChangeEventArgs : DataRowChangeEventArgs
    {
        public GridListCtrlRowChangeEventArgs(DataRow row, DataRowAction action) : base(row, action) 
        {

        }

        public int RowIndex
        {
            get
            {
                return this.Row.Table.Rows.IndexOf(this.Row);
            }
        }
    }

    /// <summary>
    /// Copies the cell's row and column indices when constructed, so the values stay fixed even if
    /// the grid changes afterwards.
    /// </summary>
    public class GridListCtrlCellDoubleClickEventArgs : EventArgs
    {
        private readonly int _row;
        private readonly int _col;

        public GridListCtrlCellDoubleClickEventArgs(DataGridViewCell cell)
        {
            _row = cell.RowIndex;
            _col = cell.ColumnIndex;
        }

        public int RowIndex
        {
            get
            {
                return _row;
            }
        }

        public int ColumnIndex
        {
            get
            {
                return _col;
            }
        }
    }
}
