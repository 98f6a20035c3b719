using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using Oblatix.CyveTor.Shared.Extensions;

namespace Oblatix.CyveTor.Shared.Database
{
    /// <summary>
    /// One result row, read by column name or position; DBNull is given as null.
    /// </summary>
    public sealed class DbRecord
    {
        private readonly string[] names;
        private readonly object[] values;

        public DbRecord(string[] names, object[] values)
        {
            this.names = names;
            this.values = values;
        }

        public object this[int index] => values[index];

        /// <summary>
        /// Column names match ignoring case, and the first match wins. A name that matches no
        /// column gives index -1, so the lookup throws.
        /// </summary>
        public object this[string name] => values[Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))];

        /// <summary>
        /// This is the record's own array, not a copy, so a caller who changes it changes the
        /// record.
        /// </summary>
        public object[] Values => values;
    }

    public static class DbConnectionExtensions
    {
        public const string InClausePlaceholder = "%CLAUSE%";

        /// <summary>
        /// A query with no rows gives null from ExecuteScalar, which To turns into default(T).
        /// </summary>
        public static T ExecuteScalar<T>(this DbConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            using (var command = CreateCommand(connection, sql, parameters))
                return command.ExecuteScalar().To<T>();
        }

        public static IEnumerable<DbRecord> ExecuteReader(this DbConnection connection, string sql, params KeyValuePair<string, object>[] parameters)
        {
            // Nothing runs until the result is enumerated. The command and reader stay open until
            // enumeration ends or the enumerator is disposed.
            using (var command = CreateCommand(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                // Names are read once and shared by every record of the result.
                var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                while (reader.Read())
                {
                    // Each row needs its own array because the records are yielded and kept after
                    // the loop moves on.
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    yield return new DbRecord(names, values.Select(v => v is DBNull ? null : v).ToArray());
                }
            }
        }

        /// <summary>
        /// Replaces %CLAUSE% with one parameter per value, so the values never enter the SQL text.
        /// </summary>
        public static IEnumerable<DbRecord> ExecuteInClauseReader<T>(this DbConnection connection, string sql, T[] values)
        {
            // Parameters are named p0, p1 and so on, so the SQL must not use those names for its
            // own parameters.
            var parameters = values.Select((value, i) => new KeyValuePair<string, object>("p" + i, value)).ToArray();
            // With no values the clause becomes NULL, so "IN (NULL)" matches no row instead of
            // leaving "IN ()". For example, values {4, 7} give "@p0,@p1".
            var clause = parameters.Length == 0 ? "NULL" : string.Join(",", parameters.Select(p => "@" + p.Key));
            return connection.ExecuteReader(sql.Replace(InClausePlaceholder, clause), parameters);
        }

        public static IEnumerable<T> QueryReader<T>(this DbConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
            connection.ExecuteReader(sql, parameters).Select(record => typeof(T) == typeof(object[]) ? (T)(object)record.Values : record[0].To<T>());

        public static DbCommand CreateCommand(DbConnection connection, string sql, KeyValuePair<string, object>[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            // Null parameters are treated as none.
            foreach (var pair in parameters ?? new KeyValuePair<string, object>[0])
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + pair.Key;
                // A null value is sent as DBNull, because ADO.NET providers take DBNull for SQL
                // NULL.
                parameter.Value = pair.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}

namespace Oblatix.CyveTor.Shared.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts a database or JSON value: null and DBNull give the default, enums and
        /// nullable types take their underlying value.
        /// </summary>
        public static T To<T>(this object value)
        {
            if (value == null || value is DBNull)
                return default(T);
            // A value already of type T is returned before any unwrapping, so an int passes
            // straight to int?.
            if (value is T typed)
                return typed;
            // For int? the conversion is done as int.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.ToObject(type, value);
            if (type == typeof(TimeSpan))
                return (T)(object)(value is string text ? TimeSpan.Parse(text) : TimeSpan.FromTicks(Convert.ToInt64(value)));
            if (type == typeof(DateTime) && value is string date)
                return (T)(object)DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture);
            // The invariant culture makes "1.5" convert the same on every machine.
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
