/*
 * Generic single-table CRUD base: the table is named after the model type T, and each public
 * property of T is treated as a column of the same name. Subclasses pass the key column and an
 * identity flag to the constructor. These decide which column insert skips, what Add returns, and
 * which column fetch, update and delete filter on. Every read passes through DataTableToList,
 * which builds new T instances by matching column names to property names. Key and column values
 * travel as parameters, while the condition text given to GetList is placed into the SQL as
 * written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace JaltaNex.BLL
{
    /// <summary>
    /// 单表的增删改查：表名即 Model 类名，列名即属性名
    /// </summary>
    public abstract class TableBLL<T> where T : new()
    {
        /// <summary>
        /// Bracketed into SQL as the key column; Update also takes its where parameter from the
        /// property of this name, so T must have a property with this name.
        /// </summary>
        private readonly string _key;
        private readonly bool _identity;
        /// <summary>
        /// Read once per instance by reflection and reused for every insert, update and row
        /// mapping.
        /// </summary>
        private readonly PropertyInfo[] _properties = typeof(T).GetProperties();

        protected TableBLL(string key, bool identity = true)
        {
            _key = key;
            _identity = identity;
        }

        protected static string TableName
        {
            // The model's simple type name in brackets; for example, a model class category gives
            // "[category]".
            get { return "[" + typeof(T).Name + "]"; }
        }

        /// <summary>
        /// 条件可为空，也可带 order by
        /// </summary>
        protected static string Where(string strWhere)
        {
            strWhere = (strWhere ?? "").Trim();
            // Null becomes empty, and text starting with "order by" (any case) is only a sort, so
            // it gets no where; e.g. "id>3" gives " where id>3", "order by id" gives " order by
            // id", and null gives " ".
            if (strWhere.Length == 0 || strWhere.StartsWith("order by", StringComparison.OrdinalIgnoreCase))
            {
                return " " + strWhere;
            }
            return " where " + strWhere;
        }

        public DataSet GetList(string strWhere)
        {
            return DbHelperSQL.Query("select * from " + TableName + Where(strWhere));
        }

        public List<T> GetModelList(string strWhere)
        {
            return DataTableToList(GetList(strWhere).Tables[0]);
        }

        public T GetModel(object key)
        {
            DataSet ds = DbHelperSQL.Query("select * from " + TableName + " where [" + _key + "]=@key", new Dictionary<string, object> { { "@key", key } });
            // The first mapped row, or default(T) (null for class models) when no row has that
            // key.
            return DataTableToList(ds.Tables[0]).FirstOrDefault();
        }

        /// <summary>
        /// 增加一条数据（空值的列取表的默认值），返回自增编号（非自增主键的表返回影响的行数）
        /// </summary>
        public long Add(T model)
        {
            var parameters = new Dictionary<string, object>();
            // Null-valued properties are left out so the table's default applies, and for identity
            // tables the key is left out too; e.g. key id with {id=0, name="a", note=null} inserts
            // only [name].
            var columns = _properties.Where(p => (!_identity || p.Name != _key) && p.GetValue(model) != null).ToList();
            columns.ForEach(p => parameters["@" + p.Name] = p.GetValue(model));
            string sql = "insert into " + TableName + "(" + string.Join(",", columns.Select(p => "[" + p.Name + "]")) + ") values ("
                + string.Join(",", columns.Select(p => "@" + p.Name)) + ")";
            if (!_identity)
            {
                // Non-identity tables get the affected row count instead of an id.
                return DbHelperSQL.ExecuteSql(sql, parameters);
            }
            // @@IDENTITY is read in the same batch on the same connection; if GetSingle returns
            // null, Convert.ToInt64 gives 0.
            return Convert.ToInt64(DbHelperSQL.GetSingle(sql + ";select @@IDENTITY", parameters));
        }

        public bool Update(T model)
        {
            var parameters = new Dictionary<string, object>();
            // Every property is sent, nulls as DBNull, so Update rewrites all non-key columns from
            // the model rather than only the changed ones; the key property supplies the where
            // value.
            Array.ForEach(_properties, p => parameters["@" + p.Name] = p.GetValue(model));
            string sql = "update " + TableName + " set " + string.Join(",", _properties.Where(p => p.Name != _key).Select(p => "[" + p.Name + "]=@" + p.Name))
                + " where [" + _key + "]=@" + _key;
            return DbHelperSQL.ExecuteSql(sql, parameters) > 0;
        }

        public bool Delete(object key)
        {
            // True only when at least one row was deleted.
            return DbHelperSQL.ExecuteSql("delete from " + TableName + " where [" + _key + "]=@key", new Dictionary<string, object> { { "@key", key } }) > 0;
        }

        protected List<T> DataTableToList(DataTable dt)
        {
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T model = new T();
                foreach (PropertyInfo p in _properties)
                {
                    // A property with no matching column or with a DBNull value keeps its default;
                    // ChangeType targets the underlying type of nullable properties, so an int?
                    // receives an int, and a value that cannot convert throws.
                    if (dt.Columns.Contains(p.Name) && row[p.Name] != DBNull.Value)
                    {
                        p.SetValue(model, Convert.ChangeType(row[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                    }
                }
                list.Add(model);
            }
            return list;
        }
    }
}
