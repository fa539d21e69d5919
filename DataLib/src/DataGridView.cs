/*
 * Extends the WinForms grid bound to a DataTable with per-column filtering and sorting from a
 * header menu. A header click opens a HeaderMenuStrip listing the column's distinct values; OK,
 * the sort items or a typed condition store an expression for that column in _filters, and
 * BuildFilter ANDs every stored expression into the table's DefaultView.RowFilter. Header cells
 * are painted with an image that shows both filter and sort state. _clickedCol ties the menu's
 * handlers to the column that opened it, and a short timer after the menu closes keeps a second
 * click on that header from reopening it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Specialized;

namespace DataLib
{
	public class DataGridView : System.Windows.Forms.DataGridView
	{
		/// <summary>
		/// Holds one entry per column: null means no filter, otherwise a row-filter fragment for
		/// that column alone.
		/// </summary>
		private readonly StringCollection _filters; // filter table value = _filters[col]
		/// <summary>
		/// Runs only between the menu closing and its 250 ms tick; while it runs, _clickedCol still
		/// names the column whose menu just closed.
		/// </summary>
		private Timer _timer;

		public event DataGridViewSortEventHandler SortColumnChanged;

		enum HeaderImages
		{
			// Header images.
			HdrImgOrdinary = 0,
			HdrImgSortAsc = 1,
			HdrImgSortDesc = 2,
			HdrImgFilter = 3,
			HdrImgFilterAsc = 4,
			HdrImgFilterDesc = 5,
		};
		/// <summary>
		/// Created on first use and then reused; header images are looked up in it by HeaderImages
		/// name and dialog labels by menu item name.
		/// </summary>
		private static System.Resources.ResourceManager _resourceMan;

		private static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(_resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(typeof(DataGridView));
					_resourceMan = temp;
				}
				return _resourceMan;
			}
		}

		public System.Data.DataTable Table
		{
			get
			{
				return this.DataSource as System.Data.DataTable;
			}
			set
			{
				// Unhooks the old table so that its column changes no longer touch _filters.
				if (Table != null)
					Table.Columns.CollectionChanged -= DataTableColumns_CollectionChanged;
				// With manual columns, each table column except _ID gets a grid column; a column
				// that is the first child column of a parent relation becomes a combo box listing
				// the parent column's values.
				if (!AutoGenerateColumns)
				{
					Columns.Clear();
					foreach (DataColumn c in value.Columns)
					{
						if (c.ColumnName == "_ID")
							continue;
						DataGridViewColumn dgc = null;
						foreach (DataRelation rel in value.ParentRelations)
							if (rel.ChildColumns[0] == c)
							{
								var cbc = new DataGridViewComboBoxColumn();
								cbc.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
								foreach (DataRow dr in rel.ParentTable.Rows)
									cbc.Items.Add(dr[rel.ParentColumns[0]]);
								dgc = cbc;
								break;
							}
						if (dgc == null)
							dgc = new DataGridViewTextBoxColumn();

						dgc.DataPropertyName = c.ColumnName;
						dgc.HeaderText = c.Caption;
						dgc.ValueType = c.DataType;
						Columns.Add(dgc);
					}
				}
				DataSource = value;

				_filters.Clear();
				if (Columns.Count > 0)
					_filters.AddRange(new string[Columns.Count]);
				// Keeps _filters sized as the table's columns change; the table assigned before
				// is no longer followed.
				value.Columns.CollectionChanged += DataTableColumns_CollectionChanged;
			}
		} // Table

		/// <summary>
		/// Index of the column whose header menu is open or has just closed; -1 when there is none.
		/// </summary>
		private int _clickedCol = -1;

		public new bool ReadOnly 
		{ 
			get{ return base.ReadOnly;}
			set
			{
				base.ReadOnly = true;
				this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
				this.MultiSelect = false;
				AutoGenerateColumns = true;
			}
		}

		/// <summary>
		/// The count check lets painting before any table is bound treat every column as
		/// unfiltered.
		/// </summary>
		private bool ColumnHasFilter(int colIndex)
		{
			return ((_filters.Count > 0) && (_filters[colIndex] != null)); 
		}

		// filters
		public StringCollection filters()
		{
			return _filters; 
		}
		/// <summary>
		/// Returns an empty string for an index out of range and null for a column with no filter.
		/// </summary>
		public string filter(int colIndex)
		{
			if(colIndex >= 0 && colIndex < _filters.Count)
				return _filters[colIndex]; 
			else
				return "";
		}

		/// <summary>
		/// Copies only as many entries as both collections hold; extra new entries are dropped and
		/// columns beyond new_filters keep their filter.
		/// </summary>
		public void setFilters(StringCollection new_filters)
		{
			for(int f=0; f<_filters.Count; f++) 
			{
				if (f < new_filters.Count)
					_filters[f] = new_filters[f];
			}
		}

		public void setColumnFilter(int colIndex, string filter_value)
		{
			if(colIndex >= 0 && colIndex < _filters.Count)
				_filters[colIndex] = filter_value; 
		}

		/// <summary>
		/// Applies filters set through setFilters or setColumnFilter, which do not update the view
		/// on their own.
		/// </summary>
		public void applyImportFilters()
		{
			Table.DefaultView.RowFilter = BuildFilter(); 
		}

		public DataGridView()
			: base()
		{
			_filters = new StringCollection(); 
		}

		/// <summary>
		/// Only header cells of real columns are painted here; other cells and the top-left corner
		/// fall through to the base painting.
		/// </summary>
		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			if ((e.RowIndex == -1) && (e.ColumnIndex >= 0) && (Table != null))
			{
				DataGridViewColumn col = Columns[e.ColumnIndex];
				// The image index is the base plus the sort order (None 0, Ascending 1, Descending
				// 2): a filtered column sorted descending gives 3 + 2 = 5, HdrImgFilterDesc.
				HeaderImages HdrImg = (HeaderImages)(ColumnHasFilter(e.ColumnIndex) ? HeaderImages.HdrImgFilter : HeaderImages.HdrImgOrdinary);
				if (col.SortMode == DataGridViewColumnSortMode.Automatic)
				{
					if (col == this.SortedColumn)
						HdrImg += (int)this.SortOrder;
				}
				else if (col.SortMode == DataGridViewColumnSortMode.Programmatic)
				{
					if (col.HeaderCell.SortGlyphDirection != SortOrder.None)
						HdrImg += (int)col.HeaderCell.SortGlyphDirection;
				}

				e.Paint(e.CellBounds, (DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.ContentForeground
						| DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus | DataGridViewPaintParts.SelectionBackground));
				// Magenta pixels become transparent, and the image is drawn 17 px in from the
				// cell's right edge and 8 px above its vertical centre.
				var bmp = (Bitmap)ResourceManager.GetObject(HdrImg.ToString());
				bmp.MakeTransparent(Color.Magenta);
				e.Graphics.DrawImage(bmp, e.CellBounds.Right - 17, (e.CellBounds.Top + e.CellBounds.Bottom) / 2 - 8);
				bmp.Dispose();
				e.Handled = true;
				return;
			}
			base.OnCellPainting(e);
		}

		protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
		{
			if (Table == null)
			{
				base.OnColumnHeaderMouseClick(e);
				return;
			}

			// A click arriving while the close timer still runs stops it without clearing
			// _clickedCol, so the check below can recognise a repeat click on the same header.
			if (_timer != null)
			{
				_timer.Stop();
				_timer = null;
			}

			if (Table.Rows.Count == 0)
				return;

			// A click on the header whose menu just closed only resets the state and opens
			// nothing.
			if (e.ColumnIndex == this._clickedCol)
			{
				_clickedCol = -1;
				return;
			}

			Point location = this.PointToScreen(e.Location);

			this._clickedCol = e.ColumnIndex;
			// The menu opens at the click: e.Location is relative to the cell, so the widths of
			// the row headers and of all earlier shown columns are added, less the scrolled width.
			location.X += (RowHeadersVisible ? RowHeadersWidth : 0) - HorizontalScrollingOffset;
			for (int index = 0; index < this._clickedCol; ++index)
				if (Columns[index].Visible)
					location.X += Columns[index].Width;

			var menu = new HeaderMenuStrip(IsNumericColumn(this._clickedCol));
			menu.ItemClicked += HeaderMenu_ItemClicked;
			menu.OkClicked += HeaderMenu_OkClicked;
			menu.CancelClicked += HederMenu_CancelClicked;
			menu.Closed += HederMenu_Closed;

			menu.ClearFilterEnabled = ColumnHasFilter(_clickedCol);

			// Used to list each distinct value once across both lists below.
			var hashTable = new Hashtable();

			// add items from column
			var items =
				(from DataGridViewRow row in Rows
				 select row.Cells[this._clickedCol].Value).Where(obj => obj != null).Where(obj => !hashTable.Contains(obj));
			// Values from rows now shown in the grid are added checked.
			foreach (var value in items)
			{
				hashTable.Add(value, null);
				menu.AddListBoxItem(value, true);
			}

			// add items from filtered table
			string filter = BuildFilter(this._clickedCol);
			var rows = (filter != null ) ? Table.Select(filter) : Table.Select();
			var values =
				(from row in rows
				 select row[Columns[this._clickedCol].DataPropertyName]).Where(obj => obj != null).Where(obj => !hashTable.Contains(obj));
			foreach (var value in values)
			{
				hashTable.Add(value, null);
				menu.AddListBoxItem(value, false);
			}
			menu.Show(location);
		}

		void HederMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			if (_clickedCol < 0)
				return;

			// Not started when OK, Cancel or an item handler has already reset _clickedCol.
			_timer = new Timer
			{
				Interval = 250
			};
			_timer.Tick += Timer_Tick;
			_timer.Start();
		}

		void Timer_Tick(object sender, System.EventArgs e)
		{
			_timer.Stop();
			_clickedCol = -1;
			_timer = null;
		}

		private void HederMenu_CancelClicked(object sender)
		{
			_clickedCol = -1;
		}

		private void HeaderMenu_OkClicked(object sender)
		{
			var menu = sender as HeaderMenuStrip;
			// Selecting all values or none removes the column's filter.
			if (menu.CheckSelectAll || menu.CheckedItemsCount == 0)
			{
				_filters[_clickedCol] = null;
			}
			else
			{
				// Checked values are joined with OR: checking 1 and 2 in a numeric column Qty
				// builds "[Qty]= 1  OR [Qty]= 2 ", and O'Brien in a text column Name builds
				// "[Name]='O''Brien'".
				_filters[_clickedCol] = String.Empty;
				var items = menu.CheckedItems;
				// Numeric values are written unquoted with spaces around them, in the invariant
				// culture that expressions read; text values are quoted with single quotes doubled.
				char quote = IsNumericColumn(_clickedCol) ? ' ' : '\'';

				string strOR = null;
				string nameEquals = "[" + Columns[_clickedCol].DataPropertyName + "]=";
				foreach (var item in items)
				{
					if (strOR != null)
					{
						_filters[_clickedCol] += strOR;
					}
					else
					{
						strOR = " OR ";
					}
					// A DBNull item cannot be compared with =, so it is matched with Is Null.
					if (item == System.DBNull.Value)
					{
						_filters[_clickedCol] += "([" + Columns[_clickedCol].DataPropertyName + "] Is Null)";
					}
					else
					{
						_filters[_clickedCol] += nameEquals + quote + ((item == System.DBNull.Value) ? "" : Convert.ToString(item, quote == ' ' ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture).Replace("'", "''")) + quote;
					}
				}
			}
			Table.DefaultView.RowFilter = BuildFilter();

			_clickedCol = -1;
		}

		public void ClearAllFilters()
		{
			// Counts down from the last slot to 0, leaving the slot count unchanged.
			int col = _filters.Count;
			while (col-- != 0)
				_filters[col] = null;
			Table.DefaultView.RowFilter = null;
		}

		/// <summary>
		/// The base grid sorts only columns in Automatic mode whose values are not numeric;
		/// SortColumnChanged is raised for every call so that subscribers can act on the other
		/// cases.
		/// </summary>
		public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
		{
			// original code
			if (Columns[dataGridViewColumn.Index].SortMode == DataGridViewColumnSortMode.Automatic 
				&& !IsNumericColumn(dataGridViewColumn.Index))
				base.Sort(dataGridViewColumn, direction);
			// only complicated added to original to pass event notification to our client
			if (SortColumnChanged != null)
				SortColumnChanged(this, new DataGridViewSortEventArgs(dataGridViewColumn, direction));
		}

		void HeaderMenu_ItemClicked(object sender, HeaderMenuItemClickedEventArgs e)
		{
			switch (e.ItemIndex)
			{
				case HeaderMenuStrip.ItemID.SortAZ:
					Sort(Columns[_clickedCol], ListSortDirection.Ascending);
					break;
				case HeaderMenuStrip.ItemID.SortZA:
					Sort(Columns[_clickedCol], ListSortDirection.Descending);
					break;
				case HeaderMenuStrip.ItemID.ClearFilter:
					_filters[_clickedCol] = null;
					Table.DefaultView.RowFilter = BuildFilter();
					break;
				// The submenu's position is matched against ItemID values to pick an operator; {0}
				// takes the first dialog input and {1} the second, which only the numeric range
				// case uses.
				case HeaderMenuStrip.ItemID.Filter:
					// Call a custom dialog box or set a custom subfilter here...
					var col = Columns[_clickedCol];
					string subFilter = null;
					string nameEquals = "[" + col.DataPropertyName + "]";
					string fltrBefore = _filters[col.Index];
					FilterDialog dlgFilter = null;
					// For a numeric column the range choice opens BetweenNumbersDlg and builds,
					// for 1 and 5 in Qty, "1<=[Qty] AND [Qty]<=5".
					if (IsNumericColumn(_clickedCol))
						switch (e.SubItemIndex)
						{
							case HeaderMenuStrip.ItemID.SortAZ:			// "=",
								subFilter = nameEquals + "={0}";
								break;
							case HeaderMenuStrip.ItemID.SortZA:			// "<>",
								subFilter = nameEquals + "<>{0}";
								break;
							case HeaderMenuStrip.ItemID.Separator1:		// "=<",
								subFilter = nameEquals + "<={0}";
								break;
							case HeaderMenuStrip.ItemID.ClearFilter:			// "=>",
								subFilter = nameEquals + ">={0}";
								break;
							case HeaderMenuStrip.ItemID.Filter:
								//=< AND <=
								subFilter = @"{0}<=" + nameEquals + " AND " + nameEquals + "<={1}";
								dlgFilter = new BetweenNumbersDlg();
								break;
						}
					else
						switch (e.SubItemIndex)
						{
							case HeaderMenuStrip.ItemID.SortAZ:			// "= '###'",
								subFilter = nameEquals + @"='{0}'";
								break;
							case HeaderMenuStrip.ItemID.SortZA:			// "<> '###'",
								subFilter = nameEquals + @"<>'{0}'";
								break;
							case HeaderMenuStrip.ItemID.Separator1:		// "LIKE '###*'",
								subFilter = nameEquals + @"LIKE '{0}*'";
								break;
							case HeaderMenuStrip.ItemID.ClearFilter:		// "NOT LIKE '###*'",
								subFilter = nameEquals + @"NOT LIKE '{0}*'";
								break;
							case HeaderMenuStrip.ItemID.Filter:				// "LIKE '*###*'",
								subFilter = nameEquals + @"LIKE '*{0}*'";
								break;
							case HeaderMenuStrip.ItemID.Separator2:		// "NOT LIKE '*###*'",
								subFilter = nameEquals + @"NOT LIKE '*{0}*'";
								break;
							case HeaderMenuStrip.ItemID.ListBox:			// "LIKE '*###'",
								subFilter = nameEquals + @"LIKE '*{0}'";
								break;
							case HeaderMenuStrip.ItemID.OkCancelCtrl:		// "NOT LIKE '*###'",
								subFilter = nameEquals + @"NOT LIKE '*{0}'";
								break;
						}

				// Other choices use the plain dialog labelled with the column name and the
				// resource text for the clicked item.
				if (dlgFilter == null)
				{
					dlgFilter = new FilterDialog();
					dlgFilter.Label1 = col.Name + ' ' + ResourceManager.GetString(e.ClickedItem.Name);
				}
				// The dialog is shown again until a filter applies without error or the user
				// cancels; a rejected expression restores the column's previous filter first.
				while (dlgFilter.ShowDialog(this) != DialogResult.Cancel)
				{
					// Typed quotes are doubled and, in a LIKE pattern, wildcards and brackets bracketed.
					string input1 = dlgFilter.Input1.Replace("'", "''");
					// For example, ab*c with LIKE '{0}*' becomes "[Name]LIKE 'ab[*]c*'".
					if (subFilter.Contains("LIKE"))
						input1 = Regex.Replace(input1, @"[*%\[\]]", "[$0]");
					_filters[col.Index] = string.Format(subFilter, input1, dlgFilter.Input2);
					try
					{
						Table.DefaultView.RowFilter = BuildFilter();
					}
					catch (Exception)
					{
						_filters[col.Index] = fltrBefore;
						System.Windows.Forms.MessageBox.Show(DataLib.Properties.Resources.PromptEnterAValidValue);
						continue;
					}
					break;
				}
				break;
			}
			_clickedCol = -1;
		}

		private void DataTableColumns_CollectionChanged(object sender, CollectionChangeEventArgs e)
		{
			// An added column gets an empty slot at the end; after a removal the slots' positions
			// no longer match, so every filter is cleared and one slot per column is rebuilt.
			switch (e.Action)
			{
				case CollectionChangeAction.Add:
					_filters.Add(null);
					break;
				case CollectionChangeAction.Remove:
					_filters.Clear();
					if (Table.Columns.Count > 0)
						_filters.AddRange(new string[Table.Columns.Count]);
					break;
			}
			// Mono's grid does not regenerate its columns when the bound table's change; binding
			// the table again does, and the columns that stay keep whether they show and their style.
			if (AutoGenerateColumns && Table != null && Columns.Count != Table.Columns.Count)
			{
				// Columns from before the rebinding are matched to new ones by DataPropertyName.
				var kept = Columns.Cast<DataGridViewColumn>().ToList();
				var table = Table;
				DataSource = null;
				DataSource = table;
				foreach (DataGridViewColumn col in Columns)
					foreach (var old in kept.Where(c => c.DataPropertyName == col.DataPropertyName))
					{
						col.Visible = old.Visible;
						col.DefaultCellStyle = old.DefaultCellStyle;
					}
			}
		}

		// Select first row where the key matches.
		// If col is less then 0 match any column.
		// Return tru if row found else false.
		public bool SelectRow(Object key, int col)
		{
			// The column must be in range; otherwise ArgumentOutOfRangeException is thrown.
			if (col < 0 || Columns.Count <= col)
				throw new ArgumentOutOfRangeException();

			var dv = Table.DefaultView;
			// Sorting the DefaultView by the column lets Find locate the key; the grid shows rows
			// through this view, so the returned index is also the grid row index, and the view
			// stays sorted by that column afterwards.
			dv.Sort = Columns[col].DataPropertyName;
			int row = dv.Find(key);
			if (row < 0)
				return false;

			CurrentCell = Rows[row].Cells[col];
			return true;
		}

		public string GetCurSel(int cell)
		{
			// Returns null for an index out of range; an in-range cell must hold a value.
			if (cell < 0 || CurrentRow.Cells.Count <= cell)
				return null;
			return CurrentRow.Cells[cell].Value.ToString();
		}

		// select row if not already selected
		// row out of range throws argument exception
		//   All columns of the row will be selected.
		public bool SelectRow(int row)
		{
			if ( row < 0 || this.Rows.Count <= row )
				throw new ArgumentOutOfRangeException();
			// Keeps the current column so that only the row changes, using column 0 when nothing
			// is current.
			int col = (CurrentCell == null) ? 0 : CurrentCell.ColumnIndex;
			CurrentCell = Rows[row].Cells[col];
			return true;
		}

		/// <summary>
		/// Wraps each non-null filter in parentheses and joins them with AND, skipping skipCol:
		/// filters null, "[A]=1", "[B]='x'" give "([A]=1) AND ([B]='x')". Returns null when no
		/// filter remains, which clears RowFilter.
		/// </summary>
		private string BuildFilter(int skipCol = -1) // may not be a column
		{
			string strAND = null;
			string filter = null;
			for (int ind = 0; ind < _filters.Count; ++ind )
			{
				if (_filters[ind] != null && ind != skipCol)
				{
					if (strAND != null)
						filter += strAND;
					else
					{
						strAND = " AND ";
					}
					filter += "(" + _filters[ind] + ")";
				}
			}
			return filter;
		}

		/// <summary>
		/// Integer, floating-point and decimal types count as numeric; strings, dates, booleans and
		/// chars do not, and decide quoting, culture and operators in the filters.
		/// </summary>
		private bool IsNumericColumn(int colIndex)
		{
			switch (Type.GetTypeCode(Columns[colIndex].ValueType))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return true;
				default:
					return false;
			}
		}
	} // Class DataGridView
} // namespace DataLib


// class DataGridViewSortEventArgs
namespace DataLib
{
	public delegate void DataGridViewSortEventHandler(object sender, DataGridViewSortEventArgs e);

	/// <summary>
	/// Carries the column and direction passed to DataGridView.Sort to SortColumnChanged
	/// subscribers.
	/// </summary>
	public class DataGridViewSortEventArgs : System.EventArgs
	{
		private readonly DataGridViewColumn _dataGridViewColumn;
		private readonly ListSortDirection _direction;

		//
		//  Constructors
		//
		public DataGridViewSortEventArgs(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
		{
			if (dataGridViewColumn == null)
				throw new ArgumentNullException("dataGridViewColumn");
			_dataGridViewColumn = dataGridViewColumn;
			_direction = direction;
		}

		/// <summary>
		/// Read from the column each time, so it reflects the column's position when the property
		/// is read.
		/// </summary>
		public int ColumnIndex
		{
			get { return _dataGridViewColumn.Index; }
		}

		public ListSortDirection Direction
		{
			get{ return _direction; }
		}
	}
} //namespace DataLib
