using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System;

namespace DataLib
{
	/// <summary>
	/// Wraps a Jet database whose "DBaseInfo" and "Tree" tables list the data tables to load and
	/// name description tables.
	/// </summary>
	public class DP5Database
	{
		public const string strDBaseInfoTableName = "DBaseInfo",
			strTreeTableName = "Tree",
			strColTableName = "Table Name",
			strColLabel = "Label",
			strDescTablePropertyName = "DescTable",
			strSelectAllFormat = "SELECT * FROM [{0}]";
		public DP5Database()
		{
		}

		/// <summary>
		/// The finalizer may run after the connection was already collected or closed; Close checks
		/// the state first.
		/// </summary>
		~DP5Database()
		{
			Close();
		}

		public DataSet dataSet { get; protected set; }

		public OleDbConnection Connection { get; protected set; }

		public System.Data.DataTable GetTable(string TableName)
		{
			return dataSet.Tables[TableName];
		}

		public bool IsDescriptionTable(string strTableName)
		{
			var dt = GetTable(strTableName);
			return dt.Columns[strColTableName] != null;
		}

		public bool IsTreeNodeTable(string strTableName)
		{
			var tabRowArray = GetTable(strTreeTableName).Select(String.Format("[" + DP5Database.strColTableName + "] = '{0}'", (strTableName ?? "").Replace("'", "''")));
			return tabRowArray.Length != 0;
		}

		public string DatabaseName
		{
			get
			{
				var dbTable = dataSet.Tables[strDBaseInfoTableName];
				DataRow row = dbTable.Rows[0];
				// The database name is the second column of the first DBaseInfo row; throws if
				// that table is empty.
				return (string)row[1];
			}
		}

		public bool Close()
		{
			if (IsOpen)
				Connection.Close();
			return true;
		}
		public bool IsOpen
		{
			get
			{
				return (Connection != null && Connection.State == ConnectionState.Open);
			}
		}

		public bool Open(string strFilePath, bool ReadOnly)
		{
			string strConn = String.Format(
				"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"{0}\"", strFilePath);

			Connection = new OleDbConnection(strConn);
			Connection.Open();

			string[] tableRestrictions = { null, null, strDBaseInfoTableName };	// Table restriction.
			int tableCount = Connection.GetSchema(OleDbMetaDataCollectionNames.Tables, tableRestrictions).Rows.Count;
			tableRestrictions[2] = strTreeTableName;
			tableCount += Connection.GetSchema(OleDbMetaDataCollectionNames.Tables, tableRestrictions).Rows.Count;
			// Both marker tables must exist; otherwise the file is rejected and the connection
			// closed.
			if (tableCount != 2)
			{
				Connection.Close();
				return false;
			}

			var dt = Connection.GetSchema(OleDbMetaDataCollectionNames.Tables);

			var daSchemaInfo = new OleDbDataAdapter();
			var cmdSchemaInfo = new OleDbCommand("", Connection); // sel SQL command
			daSchemaInfo.SelectCommand = cmdSchemaInfo;

			// get the table definitions from the database
			dataSet = new DataSet(); // empty DataSet object - will contain the database definition information

			foreach (DataRow drSchemaInfo in dt.Rows)
			{
				var strTableName = (string)drSchemaInfo["TABLE_NAME"];
				if ((string)drSchemaInfo["TABLE_TYPE"] != "TABLE"			// only tables
					|| strTableName.Contains("~TMP"))				// don't use temporary tables
					continue;

				// get all rows; SchemaType.Source => keep primary key and construstraints info
				cmdSchemaInfo.CommandText = string.Format(strSelectAllFormat, strTableName);
				try 
				{
					// Only schema is loaded for every table; data is loaded for the two marker
					// tables, and only when not read-only.
					daSchemaInfo.FillSchema(dataSet, SchemaType.Source, strTableName);
					if (!ReadOnly && (strTableName == strDBaseInfoTableName || strTableName == strTreeTableName))
						daSchemaInfo.Fill(dataSet, strTableName);
				}
				catch (Exception ex) 
				{
					Connection.Close();
					throw ex;
				}
			}
			// In read-only mode tables hold schema only, with no relations and no data.
			if (ReadOnly) // no need for relations if read only
				return true;

			cmdSchemaInfo.CommandText = "SELECT [szColumn], [szObject], [szReferencedColumn], [szReferencedObject] " +
										" FROM [MSysRelationships]";
			var relationTbl = new DataTable("MSysRelationships");
			try 
			{
				daSchemaInfo.Fill(relationTbl);
			}
			catch (Exception ex) 
			{
				Connection.Close();
				throw ex;
			}

			foreach (DataRow sysRelationshipsRow in relationTbl.Rows)
			{
				try
				{
					// columns that define the relationship
					DataColumn col1 = dataSet.Tables[(string)sysRelationshipsRow["szReferencedObject"]].Columns[(string)sysRelationshipsRow["szReferencedColumn"]];
					DataColumn col2 = dataSet.Tables[(string)sysRelationshipsRow["szObject"]].Columns[(string)sysRelationshipsRow["szColumn"]];
					// Adds a relation from referenced (parent) column to referencing (child) column;
					// throws if either table was skipped during loading.
					dataSet.Relations.Add(col1, col2);
				}
				catch (Exception ex)
				{
					Connection.Close();
					throw ex;
				}
			}

			// Fill tables with data
			var tree = dataSet.Tables[strTreeTableName];
			foreach (DataRow dr in tree.Rows)
			{
				// The first Tree column holds the name of a table to fill with data.
				var tableName = (string)dr[0];
				// get all rows
				cmdSchemaInfo.CommandText = string.Format(DP5Database.strSelectAllFormat, tableName);
				try
				{
					daSchemaInfo.Fill(dataSet, tableName); // fill data into table 
				}
				catch (Exception ex)
				{
					Connection.Close();
					throw ex;
				}
				// A description table lists other tables by name; each listed table gets the
				// description table stored under the "DescTable" extended property.
				if (IsDescriptionTable(tableName))
				{
					var descTab = GetTable(tableName);
					foreach (DataRow tableRow in descTab.Rows)
					{
						// Throws if a listed table is absent from the data set.
						try
						{
							var tabel = GetTable((string)tableRow[DP5Database.strColTableName]);
							tabel.ExtendedProperties.Add(DP5Database.strDescTablePropertyName, descTab);
						}
						catch (Exception ex)
						{
							Connection.Close();
							throw ex;
						}
					}
				}
			}
			return true;
		} // Open

		// Fill from table data to its corresponding table in the data set.
		public int Fill(DataTable dataTable)
		{
			var adapter = new OleDbDataAdapter(string.Format(DP5Database.strSelectAllFormat, dataTable.TableName), Connection);
			return adapter.Fill(dataTable);
		}

		// Fill rows from table to its corresponding table in the data set.
		public int Fill(string strTableName)
		{
			var adapter = new OleDbDataAdapter(string.Format(DP5Database.strSelectAllFormat, strTableName), Connection);
			return adapter.Fill(dataSet, strTableName);
		}

		// Update from data set to table.
		public int Save(string strTableName)
		{
			return Save(GetTable(strTableName));
		}

		// Update from table to table in data set.
		public int Save(DataTable table)
		{
			// The command builder derives update, insert and delete statements from the SELECT, so
			// the table needs a primary key; brackets quote names with spaces.
			var daInsert = new OleDbDataAdapter(string.Format(DP5Database.strSelectAllFormat, table.TableName), Connection);
			var bld = new OleDbCommandBuilder(daInsert);
			bld.QuotePrefix = "[";
			bld.QuoteSuffix = "]";
			daInsert.UpdateCommand = bld.GetUpdateCommand();
			daInsert.InsertCommand = bld.GetInsertCommand();
			daInsert.DeleteCommand = bld.GetDeleteCommand();
			int count = daInsert.Update(table);
			// Accepting after Update clears the row states, so the same edits are not sent again.
			table.AcceptChanges();
			return count;
		}

		// This save data from the current data set to the database.
		public void SaveAll()
		{
			// go through each table in the created DataSet
			foreach (DataTable table in dataSet.Tables)
				Save(table);
			dataSet.AcceptChanges();
		} // SaveAll

		public DataTable Select(string strSelect, string strTableName = null)
		{
			if (strTableName != null)
			{
				if (GetTable(strTableName) == null)
					return null;
				// With a table name, strSelect is the column list only; an unknown table returns
				// null before any query runs.
				strSelect = string.Format("SELECT {0} FROM [{1}]", strSelect, strTableName);
			}
			var da = new OleDbDataAdapter(strSelect, Connection);
			var dt = new DataTable(strTableName);
			dt.Locale = CultureInfo.InvariantCulture;
			da.Fill(dt);
			return dt;
		}

		// PrimaryKeyValue is a text representation of the primary key value.
		public bool Lookup(string TableName, string PrimaryKeyValue)
		{
			var table = GetTable(TableName);
			if (table == null)
				return false;
			// Tables are loaded lazily: an empty table is filled before searching.
			if (table.Rows.Count == 0)
				Fill(table);
			// Find needs a primary key on the table and throws without one.
			var row = table.Rows.Find(PrimaryKeyValue);
			return (row != null);
		}
	} // class DP5Database
} // namespace DataLib
