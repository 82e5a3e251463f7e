/*
 * IDataLayer over any ADO.NET provider: the factory comes from DbProviderFactories by the
 * connection's provider name, so the same code runs on OleDb, SqlClient or another provider.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace DB
{
    /// <summary>
    /// Each instance owns one open connection and at most one live command; callers set Sql, then
    /// add parameters, then call one Execute method, and dispose the instance to close the
    /// connection.
    /// </summary>
    public class DataLayer : IDataLayer
    {
        private readonly DbConnection connection;
        private DbCommand command;

        private DataLayer(ConnectionStringSettings settings)
        {
            // The settings' provider name picks the factory, and the connection opens at once. A
            // bad connection string or an unreachable database therefore fails in GetInstance, not
            // at the first query.
            connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
        }

        public static IDataLayer GetInstance(ConnectionStringSettings settings)
        {
            return new DataLayer(settings);
        }

        public string Sql
        {
            get { return command?.CommandText; }
            set
            {
                // A new Sql disposes the previous command and its parameters, so parameters must
                // be added after Sql is set. Before any Sql, command is null and AddParameter
                // throws.
                command?.Dispose();
                command = connection.CreateCommand();
                command.CommandText = value;
            }
        }

        public void AddParameter(string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null value is sent as DBNull.Value, which is how ADO.NET passes SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public void AddParameters(params object[] values)
        {
            // Each name follows the count already on the command: after two parameters, the next
            // is "@p2". An enum goes as its underlying number, so a member valued 3 is sent as 3.
            // A null array adds nothing.
            foreach (var value in values ?? new object[0])
                AddParameter("@p" + command.Parameters.Count, value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value);
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public DataTable ExecuteDataTable()
        {
            var table = new DataTable();
            using (var reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? null : reader.GetName(i), typeof(object));
                // One array is reused for every row; Rows.Add copies its values into the new row.
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        public T ExecuteAndFill<T>() where T : new()
        {
            // Every row is read and mapped, and only the first is returned.
            return ExecuteAndFillList<T>().FirstOrDefault();
        }

        public List<T> ExecuteAndFillList<T>() where T : new()
        {
            var list = new List<T>();
            var table = ExecuteDataTable();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (DataColumn column in table.Columns)
                {
                    var prop = typeof(T).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    // Columns with no public property of that name, no setter, or a NULL value are
                    // skipped, so the property keeps its default.
                    if (prop == null || prop.GetSetMethod(true) == null || row[column] is DBNull)
                        continue;
                    var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    // Nullable types are unwrapped first, so an int? property takes
                    // Convert.ChangeType(value, Int32). Enums are built with Enum.ToObject,
                    // because ChangeType cannot produce an enum.
                    prop.SetValue(item, type.IsEnum ? Enum.ToObject(type, row[column]) : Convert.ChangeType(row[column], type));
                }
                list.Add(item);
            }
            return list;
        }

        public void Dispose()
        {
            // command is still null if Sql was never set.
            command?.Dispose();
            connection.Dispose();
        }
    }
}
