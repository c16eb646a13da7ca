// Stand-in for SQL Server for this project: it runs the SQL on a SQLite file through
// Mono.Data.Sqlite. It is not SQL Server and not Microsoft's SqlClient provider.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Connection over a SQLite file ("Data Source=|DataDirectory|X.db"). When the file does not
    /// exist yet, Open() creates it by running the script X.sql that lies beside it.
    /// </summary>
    public sealed class SqlServerConnection : DbConnection
    {
        private static readonly object CreateLock = new object();
        private static readonly Regex StatementStart = new Regex(@"^(\s*)(create|insert)\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private readonly SqliteConnection inner = new SqliteConnection();
        private string connectionString = "";
        private string dataFile;

        static SqlServerConnection()
        {
            // Mono.Data.Sqlite registers the [SqliteFunction] classes of the assemblies loaded when it
            // is first used. If that happened before this assembly was loaded, register them here.
            using (SqliteConnection probe = new SqliteConnection("Data Source=:memory:"))
            using (SqliteCommand command = probe.CreateCommand())
            {
                probe.Open();
                command.CommandText = "select newid()";
                try
                {
                    command.ExecuteScalar();
                }
                catch (SqliteException)
                {
                    SqliteFunction.RegisterFunction(typeof(NewIdFunction));
                    SqliteFunction.RegisterFunction(typeof(GetDateFunction));
                    SqliteFunction.RegisterFunction(typeof(DateDiffFunction));
                }
            }
        }

        public SqlServerConnection()
        {
        }

        internal SqliteConnection Inner
        {
            get { return inner; }
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object source;
                dataFile = null;
                if (builder.TryGetValue("Data Source", out source))
                {
                    string directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                    dataFile = Path.GetFullPath(((string)source).Replace("|DataDirectory|", directory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar));
                    builder["Data Source"] = dataFile;
                }
                inner.ConnectionString = builder.ConnectionString;
            }
        }

        public override string Database
        {
            get { return inner.Database; }
        }

        public override string DataSource
        {
            get { return inner.DataSource; }
        }

        public override string ServerVersion
        {
            get { return inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return inner.State; }
        }

        public override void Open()
        {
            // Unlike SqlClient's SqlConnection, which only connects, Open here first builds a
            // missing database file by running the .sql script beside it; the second File.Exists
            // check inside the lock keeps two connections from both building it.
            if (dataFile != null && !File.Exists(dataFile))
            {
                lock (CreateLock)
                {
                    if (!File.Exists(dataFile))
                    {
                        CreateDatabase();
                    }
                }
            }
            inner.Open();
        }

        public override void Close()
        {
            inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            inner.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // This stub refuses transactions with NotSupportedException, unlike SqlClient's
            // SqlConnection, which begins one at the given isolation level.
            throw new NotSupportedException();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }

        private void CreateDatabase()
        {
            string scriptFile = Path.ChangeExtension(dataFile, ".sql");
            if (!File.Exists(scriptFile))
            {
                return;
            }
            // T-SQL needs no ';' between statements, SQLite does: put one before each CREATE/INSERT line.
            string script = StatementStart.Replace(File.ReadAllText(scriptFile), ";$1$2");
            try
            {
                using (SqliteConnection connection = new SqliteConnection(inner.ConnectionString))
                {
                    connection.Open();
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = SqlServerCommand.Rewrite(script);
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
            catch
            {
                File.Delete(dataFile);
                throw;
            }
        }
    }
}
