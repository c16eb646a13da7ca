/*
 * Runs parameterised SQL against the database named by the "ConnectionString" configuration entry,
 * opening a new connection for each call and closing it when the call returns. Query, ExecuteSql
 * and GetSingle each call Open, build a command with CreateCommand from a name-to-value
 * dictionary, run it, and then dispose the connection. InList turns a comma-separated id string
 * into numbered parameters in the same dictionary that callers then pass to one of those methods.
 * No state is kept between calls, because the provider factory is looked up from configuration on
 * every access.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 数据库访问：连接串 "ConnectionString"，其 providerName 决定 ADO.NET 提供程序（生产环境为 System.Data.SqlClient）
    /// </summary>
    public static class DbHelperSQL
    {
        private static DbProviderFactory Factory
        {
            // Configuration is read and the factory resolved on each access; an absent entry or an
            // unregistered provider name makes this throw.
            get { return DbProviderFactories.GetFactory(ConfigurationManager.ConnectionStrings["ConnectionString"].ProviderName); }
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, IDictionary<string, object> parameters)
        {
            // The command is bound to the caller's connection, which must be open before the
            // command runs.
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> item in parameters)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = item.Key;
                    // A null value becomes DBNull so it is sent as SQL NULL; no DbType is set, so
                    // the provider infers the type from the value.
                    parameter.Value = item.Value ?? System.DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        private static DbConnection Open()
        {
            DbConnection connection = Factory.CreateConnection();
            connection.ConnectionString = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// 执行查询，返回DataSet
        /// </summary>
        public static DataSet Query(string sql, IDictionary<string, object> parameters = null)
        {
            // The DataSet is filled while the connection is still open, and both the connection
            // and the adapter are disposed on return.
            using (DbConnection connection = Open())
            using (DbDataAdapter adapter = Factory.CreateDataAdapter())
            {
                adapter.SelectCommand = CreateCommand(connection, sql, parameters);
                DataSet ds = new DataSet();
                // Result tables are named from "ds" ("ds", "ds1", ...); callers read Tables[0],
                // the first result set.
                adapter.Fill(ds, "ds");
                return ds;
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        public static int ExecuteSql(string sql, IDictionary<string, object> parameters = null)
        {
            using (DbConnection connection = Open())
            {
                return CreateCommand(connection, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行查询，返回第一行第一列
        /// </summary>
        public static object GetSingle(string sql, IDictionary<string, object> parameters = null)
        {
            using (DbConnection connection = Open())
            {
                object obj = CreateCommand(connection, sql, parameters).ExecuteScalar();
                // A DBNull scalar comes back as null, as does an empty result, for which
                // ExecuteScalar itself returns null.
                return obj == System.DBNull.Value ? null : obj;
            }
        }

        /// <summary>
        /// 把逗号分隔的编号列表变成参数列表 "@id0,@id1,..."，值加入 parameters
        /// </summary>
        public static string InList(string ids, IDictionary<string, object> parameters)
        {
            List<string> names = new List<string>();
            // Each piece must parse as a long or long.Parse throws; surrounding spaces are
            // accepted, but an empty piece from "" or "1,,2" is not. Example: "5,7" adds @id0=5
            // and @id1=7 and returns "@id0,@id1".
            foreach (string id in ids.Split(','))
            {
                // Numbering restarts at @id0 on every call, so a second InList call on the same
                // dictionary overwrites the first call's values.
                string name = "@id" + names.Count;
                parameters[name] = long.Parse(id);
                names.Add(name);
            }
            return string.Join(",", names);
        }
    }
}
