// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        string _cs;

        public SqlCeEngine(string connectionString) => _cs = connectionString;

        public void CreateDatabase() => SqliteConnection.CreateFile(new SqliteConnectionStringBuilder(_cs).DataSource);
    }

    public class SqlCeConnection : IDisposable
    {
        internal SqliteConnection C;

        public SqlCeConnection(string connectionString) => C = new SqliteConnection(connectionString);

        public ConnectionState State => C.State;

        public void Open() => C.Open();

        public void Close() => C.Close();

        public void Dispose() => C.Dispose();
    }

    public class SqlCeParameterCollection
    {
        internal SqliteParameterCollection P;

        public void AddWithValue(string name, object value) => P.AddWithValue(name, value);
    }

    public class SqlCeCommand : IDisposable
    {
        internal SqliteCommand C;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            // Unlike SQL Server Compact, the stub rewrites the text. It drops WITH (NOLOCK), and
            // in select top (5) * from T it turns TOP (5) into a trailing LIMIT 5.
            string sql = Regex.Replace(commandText, @"(?i)with\s*\(\s*nolock\s*\)", "");
            sql = Regex.Replace(sql, @"(?is)^(.*?)\btop\s*\(\s*(\d+)\s*\)(.*)$", "$1$3 LIMIT $2");
            C = new SqliteCommand(sql, connection.C);
            Parameters = new SqlCeParameterCollection { P = C.Parameters };
        }

        public SqlCeParameterCollection Parameters { get; }

        public int ExecuteNonQuery() => C.ExecuteNonQuery();

        public void Dispose() => C.Dispose();
    }

    public class SqlCeDataAdapter
    {
        SqliteDataAdapter _a;

        public SqlCeDataAdapter(SqlCeCommand command) => _a = new SqliteDataAdapter(command.C);

        public int Fill(DataSet ds) => _a.Fill(ds);
    }
}
