/*
 * Stand-in for System.Data.OleDb and the Microsoft.Jet.OLEDB.4.0 provider, which Mono lacks: the
 * classes and members DP5Database calls, doing the work over a SQLite file through
 * Mono.Data.Sqlite. The connection string's Data Source names the file; SQLite reads the
 * [bracket] quoting and the '?' parameters of the given SQL and of the command builder. Compiled
 * into DataLib only when not building on Windows, where the real provider serves.
 */
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public static class OleDbMetaDataCollectionNames
    {
        public const string Tables = "Tables";
    }

    public sealed class OleDbConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private string _connectionString;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public override string DataSource
        {
            get { return (string)new DbConnectionStringBuilder { ConnectionString = _connectionString }["Data Source"]; }
        }

        public override string Database { get { return DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            // Jet opens only an existing file; SQLite would make an empty one.
            if (!File.Exists(DataSource))
                throw new FileNotFoundException("Could not find file '" + DataSource + "'.", DataSource);
            // Only the Data Source key reaches SQLite. Provider and any other key in the string
            // are dropped, where the real connection hands them to the provider.
            Inner.ConnectionString = "Data Source=" + DataSource;
            Inner.Open();
        }

        public override void Close() { Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new OleDbCommand("", this); }

        public override DataTable GetSchema(string collectionName) { return GetSchema(collectionName, new string[0]); }

        /// <summary>
        /// Tables as Jet lists them: TABLE_NAME, and TABLE_TYPE "TABLE", "SYSTEM TABLE" (MSys...
        /// and SQLite's own) or "VIEW"; restrictions are {catalog, schema, table name}.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            // Only the Tables collection is served, with just the TABLE_NAME and TABLE_TYPE
            // columns, where the real provider serves other collections and adds catalog, schema
            // and further columns. Only restriction index 2 applies: {null, null, "Pipes"} binds
            // "Pipes" to both '?', while a TABLE_TYPE restriction at index 3 is ignored.
            if (collectionName != OleDbMetaDataCollectionNames.Tables)
                throw new NotSupportedException(collectionName);
            var cmd = Inner.CreateCommand();
            cmd.CommandText = "SELECT name AS TABLE_NAME, CASE WHEN type = 'view' THEN 'VIEW' " +
                "WHEN name LIKE 'MSys%' OR name LIKE 'sqlite!_%' ESCAPE '!' THEN 'SYSTEM TABLE' ELSE 'TABLE' END AS TABLE_TYPE " +
                "FROM sqlite_master WHERE type IN ('table', 'view') AND (? IS NULL OR name = ?) ORDER BY name";
            string name = restrictionValues.Length > 2 ? restrictionValues[2] : null;
            cmd.Parameters.Add(new SqliteParameter { Value = name });
            cmd.Parameters.Add(new SqliteParameter { Value = name });
            var table = new DataTable(OleDbMetaDataCollectionNames.Tables);
            using (var reader = cmd.ExecuteReader())
                table.Load(reader);
            return table;
        }
    }

    public sealed class OleDbCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private OleDbConnection _connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public new OleDbConnection Connection
        {
            get { return _connection; }
            set { _connection = value; _inner.Connection = value?.Inner; }
        }

        public override string CommandText { get { return _inner.CommandText; } set { _inner.CommandText = value; } }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }
        protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OleDbConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return _inner.Transaction; } set { _inner.Transaction = (SqliteTransaction)value; } }

        public override void Cancel() { _inner.Cancel(); }
        public override void Prepare() { _inner.Prepare(); }
        public override int ExecuteNonQuery() { return _inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return _inner.ExecuteScalar(); }
        /// <summary>
        /// Parameters are SqliteParameter objects here, not the OleDbParameter the real command
        /// makes.
        /// </summary>
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return _inner.ExecuteReader(behavior); }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
        public new OleDbCommand UpdateCommand { get { return (OleDbCommand)base.UpdateCommand; } set { base.UpdateCommand = value; } }
        public new OleDbCommand InsertCommand { get { return (OleDbCommand)base.InsertCommand; } set { base.InsertCommand = value; } }
        public new OleDbCommand DeleteCommand { get { return (OleDbCommand)base.DeleteCommand; } set { base.DeleteCommand = value; } }
    }

    public sealed class OleDbCommandBuilder : DbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        public new OleDbCommand GetUpdateCommand() { return (OleDbCommand)base.GetUpdateCommand(); }
        public new OleDbCommand GetInsertCommand() { return (OleDbCommand)base.GetInsertCommand(); }
        public new OleDbCommand GetDeleteCommand() { return (OleDbCommand)base.GetDeleteCommand(); }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "?"; }

        /// <summary>
        /// The real builder hooks the adapter's RowUpdating event so that Update fills in missing
        /// commands. Here it does not, so the adapter's commands must be set from GetUpdateCommand
        /// and the like.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            // The builder makes its commands when asked for them; it needs no event.
        }
    }
}
