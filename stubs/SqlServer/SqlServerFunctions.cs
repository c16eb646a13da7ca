// Stand-in for SQL Server for this project: it runs the SQL on a SQLite file through
// Mono.Data.Sqlite. It is not SQL Server and not Microsoft's SqlClient provider.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>NEWID(): a new Guid as text, upper case like SQL Server prints it.</summary>
    [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
    public sealed class NewIdFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Guid.NewGuid().ToString().ToUpperInvariant();
        }
    }

    /// <summary>GETDATE(): local now, written by Mono.Data.Sqlite in the same text form as a DateTime parameter.</summary>
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    public sealed class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now;
        }
    }

    /// <summary>DATEDIFF(unit, start, end): the number of hour or second boundaries crossed from start to end.</summary>
    [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
    public sealed class DateDiffFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[1] is DBNull || args[2] is DBNull)
            {
                return null;
            }
            try
            {
                DateTime start = ToDate(args[1]);
                DateTime end = ToDate(args[2]);
                switch (Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim('[', ']', ' ').ToLowerInvariant())
                {
                    case "hour":
                        return Boundaries(start, end, TimeSpan.TicksPerHour);
                    case "second":
                        return Boundaries(start, end, TimeSpan.TicksPerSecond);
                    default:
                        throw new ArgumentException("DATEDIFF: unsupported unit " + args[0]);
                }
            }
            catch (Exception ex)
            {
                // Mono.Data.Sqlite turns a returned exception into an SQL error.
                return ex;
            }
        }

        private static long Boundaries(DateTime start, DateTime end, long unit)
        {
            return end.Ticks / unit - start.Ticks / unit;
        }

        private static DateTime ToDate(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
        }
    }
}
