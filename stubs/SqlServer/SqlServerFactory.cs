// Stand-in for SQL Server for this project: it runs the SQL on a SQLite file through
// Mono.Data.Sqlite. It is not SQL Server and not Microsoft's SqlClient provider.
using System.Data.Common;

namespace SqlServer
{
    /// <summary>Provider factory, registered in Web.config under the invariant name "SqlServer".</summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        private SqlServerFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerDataAdapter();
        }
    }

    /// <summary>Data adapter for Fill(DataSet/DataTable); its SelectCommand is a SqlServerCommand.</summary>
    public sealed class SqlServerDataAdapter : DbDataAdapter
    {
        public SqlServerDataAdapter()
        {
        }
    }
}
