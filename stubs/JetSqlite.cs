/*
 * STAND-IN for the Jet/ACE OLE DB provider (System.Data.OleDb over Access *.mdb files): "Jet SQL on
 * SQLite". An ADO.NET provider, registered in DbProviderFactories, that opens the database as an
 * SQLite file through Debian's Mono.Data.Sqlite and turns the Jet SQL the project sends into SQLite:
 * parameters bind by position whatever their names (as OLE DB does), #date# literals, & string
 * concatenation, a date-time text stored into a column, the Access functions the queries call, and
 * integer results as Int32 (Jet has no 64-bit integer).
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace JetSqlite
{
    public sealed class JetFactory : DbProviderFactory
    {
        public static readonly JetFactory Instance = new JetFactory();

        public override DbConnection CreateConnection() => new JetConnection();

        public override DbCommand CreateCommand() => new JetCommand();

        /// <summary>
        /// This factory gives a SqliteParameter, where OleDbFactory gives an OleDbParameter.
        /// </summary>
        public override DbParameter CreateParameter() => new SqliteParameter();
    }

    public class JetConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            // Backslashes in the connection string become slashes here; OleDbConnection keeps the
            // string as set.
            set => Inner.ConnectionString = value.Replace('\\', '/');
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            JetFunctions.Register();
            Inner.Open();
        }

        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new JetCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class JetCommand : DbCommand
    {
        private readonly SqliteCommand parameters = new SqliteCommand();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters.Parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel and Prepare do nothing here, while OleDbCommand passes both to the provider.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        public override int ExecuteNonQuery() => ToSqlite().ExecuteNonQuery();

        public override object ExecuteScalar() => JetValue(ToSqlite().ExecuteScalar());

        /// <summary>
        /// The behavior argument is ignored, and all rows are read into memory before the reader is
        /// returned. OleDbCommand streams rows and honours flags such as CloseConnection.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var table = new DataTable();
            using (var reader = ToSqlite().ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? null : reader.GetName(i), typeof(object));
                while (reader.Read())
                {
                    var row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[i] = JetValue(reader.GetValue(i));
                    table.Rows.Add(row);
                }
            }
            return table.CreateDataReader();
        }

        private static object JetValue(object value) => value is long number ? (object)(int)number : value;

        /// <summary>
        /// An SQLite command with the translated text and the parameters bound in the order added.
        /// </summary>
        private SqliteCommand ToSqlite()
        {
            // CommandTimeout, CommandType and Transaction are not passed to the command that runs,
            // unlike OleDbCommand, which applies them.
            var command = new SqliteCommand(JetSql.Translate(CommandText), ((JetConnection)Connection).Inner);
            foreach (DbParameter p in parameters.Parameters)
                command.Parameters.Add(new SqliteParameter { Value = p.Value });
            return command;
        }
    }

    public static class JetSql
    {
        // LEFT is a keyword in SQLite: Access's Left() is called under another name.
        private static readonly Regex LeftCall = new Regex(@"\Gleft\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex DateTimeText = new Regex(@"^\d{1,2}/\d{1,2}/\d{4} \d{1,2}:\d{2}(:\d{2})?$");

        public static string Translate(string sql)
        {
            var result = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    int end = i + 1;
                    while (end < sql.Length && (sql[end] != c || (end + 1 < sql.Length && sql[end + 1] == c)))
                        end += sql[end] == c ? 2 : 1;
                    string text = sql.Substring(i, Math.Min(end, sql.Length - 1) - i + 1);
                    string inner = text.Length > 1 ? text.Substring(1, text.Length - 2) : "";
                    result.Append(DateTimeText.IsMatch(inner) ? Iso(DateTime.Parse(inner, CultureInfo.CurrentCulture)) : text);
                    i = end;
                }
                else if (c == '@')
                {
                    while (i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_')) i++;
                    result.Append('?');
                }
                else if (c == '#')
                {
                    int end = sql.IndexOf('#', i + 1);
                    result.Append(Iso(JetDate(sql.Substring(i + 1, end - i - 1))));
                    i = end;
                }
                else if (c == '&')
                    result.Append("||");
                else if (LeftCall.IsMatch(sql, i) && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])))
                {
                    result.Append("JetLeft");
                    i += 3;
                }
                else
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Jet reads a #date# literal as month/day/year, and as day/month/year where only that is valid.
        /// </summary>
        public static DateTime JetDate(string text)
        {
            string[] dates = { "M/d/yyyy", "M/d/yy", "d/M/yyyy", "d/M/yy", "yyyy-M-d" };
            string[] times = { "", " H:mm:ss", " H:mm" };
            foreach (var date in dates)
                foreach (var time in times)
                    if (DateTime.TryParseExact(text.Trim(), date + time, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                        return value;
            throw new FormatException("Not a Jet date: " + text);
        }

        private static string Iso(DateTime value) => "'" + value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
    }

    /// <summary>
    /// The Access functions the project's SQL calls, registered by hand: the automatic scan may run
    /// before this assembly is loaded.
    /// </summary>
    public static class JetFunctions
    {
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            SqliteFunction.RegisterFunction(typeof(CBool));
            SqliteFunction.RegisterFunction(typeof(CDbl));
            SqliteFunction.RegisterFunction(typeof(Left));
            SqliteFunction.RegisterFunction(typeof(DateValue));
            registered = true;
        }

        [SqliteFunction(Name = "CBool", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class CBool : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is string text)
                    return string.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase) || (double.TryParse(text, out double n) && n != 0) ? -1L : 0L;
                return args[0] is DBNull ? (object)DBNull.Value : Convert.ToDouble(args[0]) != 0 ? -1L : 0L;
            }
        }

        [SqliteFunction(Name = "CDbl", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class CDbl : SqliteFunction
        {
            public override object Invoke(object[] args) => args[0] is DBNull ? (object)DBNull.Value : Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "JetLeft", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull) return DBNull.Value;
                string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                return text.Substring(0, Math.Min(text.Length, Convert.ToInt32(args[1])));
            }
        }

        /// <summary>
        /// The date of a text, as the ISO text that the date columns hold.
        /// </summary>
        [SqliteFunction(Name = "DateValue", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class DateValue : SqliteFunction
        {
            public override object Invoke(object[] args) => args[0] is DBNull ? (object)DBNull.Value :
                DateTime.Parse(Convert.ToString(args[0], CultureInfo.InvariantCulture), CultureInfo.CurrentCulture).Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Creates a database file from a schema script, as an empty Access database stands ready.
    /// </summary>
    public static class JetDatabase
    {
        public static void Create(string file, params string[] scripts)
        {
            file = file.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (var script in scripts)
                    using (var command = new SqliteCommand(File.ReadAllText(script), connection))
                        command.ExecuteNonQuery();
            }
        }
    }
}
