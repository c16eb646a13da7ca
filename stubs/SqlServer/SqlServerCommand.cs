// Stand-in for SQL Server for this project: it runs the SQL on a SQLite file through
// Mono.Data.Sqlite. It is not SQL Server and not Microsoft's SqlClient provider.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Command that rewrites only the T-SQL that SQLite cannot parse (TOP, @@IDENTITY,
    /// the DATEDIFF unit, IDENTITY keys) and runs it on the inner SqliteCommand.
    /// </summary>
    public sealed class SqlServerCommand : DbCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)", Options);
        private static readonly Regex Identity = new Regex(@"@@IDENTITY\b", Options);
        private static readonly Regex DateDiffUnit = new Regex(@"\bDATEDIFF\s*\(\s*\[?([a-z]+)\]?\s*,", Options);
        private static readonly Regex IdentityKey = new Regex(@"\b(?:big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(?:\s+NOT\s+NULL)?\s+PRIMARY\s+KEY\b", Options);
        private readonly SqliteCommand inner = new SqliteCommand();
        private string commandText = "";
        private SqlServerConnection connection;

        public override string CommandText
        {
            get { return commandText; }
            set
            {
                commandText = value ?? "";
                // The inner command runs a rewritten copy of the text (TOP to LIMIT, @@IDENTITY to
                // last_insert_rowid(), IDENTITY keys to AUTOINCREMENT), while the getter gives
                // back the text as it was set; SqlClient's SqlCommand sends the text to SQL Server
                // unchanged.
                inner.CommandText = Rewrite(commandText);
            }
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return inner.DesignTimeVisible; }
            set { inner.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (SqlServerConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            // In this stub the getter always gives null and a transaction assigned here is
            // dropped, unlike SqlClient's SqlCommand, which keeps the transaction it is given.
            get { return null; }
            set { }
        }

        /// <summary>Rewrites the T-SQL that SQLite cannot parse; everything else is left as it is.</summary>
        public static string Rewrite(string sql)
        {
            sql = Identity.Replace(sql, "last_insert_rowid()");
            sql = DateDiffUnit.Replace(sql, m => "DATEDIFF('" + m.Groups[1].Value.ToLowerInvariant() + "',");
            sql = IdentityKey.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            for (Match m = Top.Match(sql); m.Success; m = Top.Match(sql))
            {
                // The limit goes where the select ends: the ')' closing its subquery, a ';' or the end.
                int rest = m.Index + m.Length;
                int end = EndOfSelect(sql, rest);
                sql = sql.Substring(0, m.Index) + "select" + sql.Substring(rest, end - rest).TrimEnd()
                    + " limit " + m.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }

        private static int EndOfSelect(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '[')
                {
                    int close = sql.IndexOf(c == '[' ? ']' : '\'', i + 1);
                    i = close < 0 ? sql.Length : close;
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && depth-- == 0 || c == ';' && depth == 0)
                {
                    return i;
                }
            }
            return sql.Length;
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            inner.Prepare();
        }

        public override int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return inner.ExecuteScalar();
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return inner.ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
