// SQL Server stand-in: SQL Server can't be had here. This ADO.NET provider, registered in Web.config, hands each
// command on to PostgreSQL through Npgsql and does only what PostgreSQL can't be taught (stubs/sqlserver.sql
// has the T-SQL built-ins).
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
    }

    public class StandInConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new StandInCommand(this); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class StandInCommand : DbCommand
    {
        readonly NpgsqlCommand inner = new NpgsqlCommand();
        StandInConnection connection;

        public StandInCommand(StandInConnection connection) { DbConnection = connection; }

        public override string CommandText { get; set; }
        public override CommandType CommandType { get; set; }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (StandInConnection)value; inner.Connection = connection.Inner; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (NpgsqlTransaction)value; } }
        public override void Cancel() { inner.Cancel(); }
        /// <summary>
        /// This Prepare does nothing, whereas SqlCommand.Prepare prepares the statement on the
        /// server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }

        public override int ExecuteNonQuery()
        {
            using (DbDataReader reader = ExecuteReader())
                return reader.RecordsAffected;
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // Command text goes to PostgreSQL with the date parts of DATEADD and DATEDIFF quoted,
            // whereas SqlClient sends the text unchanged to SQL Server.
            if (CommandType != CommandType.StoredProcedure)
            {
                // T-SQL's date part is a bare word, PostgreSQL's function takes it as a string: DATEADD(dd, ...) -> DATEADD('dd', ...)
                inner.CommandText = Regex.Replace(CommandText, @"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", "$1('$2',", RegexOptions.IgnoreCase);
                return inner.ExecuteReader(behavior);
            }

            // A procedure is the function of that name, called with the parameters in the order they were added;
            // each refcursor that it returns is one result set, in order
            string arguments = "";
            foreach (NpgsqlParameter parameter in inner.Parameters)
                arguments += (arguments == "" ? "@" : ", @") + parameter.ParameterName.TrimStart('@');
            inner.CommandText = "select * from " + CommandText + "(" + arguments + ")";
            DataSet dataSet = new DataSet();
            using (NpgsqlTransaction transaction = connection.Inner.BeginTransaction())
            {
                inner.Transaction = transaction;
                DataTable result = new DataTable();
                bool cursors;
                using (NpgsqlDataReader reader = inner.ExecuteReader())
                {
                    cursors = reader.FieldCount == 1 && reader.GetDataTypeName(0) == "refcursor";
                    result.Load(reader);
                }
                if (!cursors)
                    dataSet.Tables.Add(result);
                else
                    foreach (DataRow row in result.Rows)
                        using (NpgsqlCommand fetch = new NpgsqlCommand("fetch all in \"" + row[0].ToString().Replace("\"", "\"\"") + "\"", connection.Inner, transaction))
                        using (NpgsqlDataReader reader = fetch.ExecuteReader())
                        {
                            DataTable table = new DataTable();
                            table.Load(reader);
                            dataSet.Tables.Add(table);
                        }
                transaction.Commit();
            }
            // The result is read into memory and committed before a reader over it is returned,
            // and the behavior argument is ignored here, whereas SqlCommand streams the
            // procedure's results over the open connection.
            return dataSet.CreateDataReader();
        }
    }
}
