using System;
using System.Collections.Generic;
using System.Data;

namespace DB
{
    public interface IDataLayer : IDisposable
    {
        /// <summary>
        /// The command text; setting it starts a new command with no parameters.
        /// </summary>
        string Sql { get; set; }

        void AddParameter(string name, object value);

        /// <summary>
        /// Adds the values in order, enums as their number.
        /// </summary>
        void AddParameters(params object[] values);

        object ExecuteScalar();

        int ExecuteNonQuery();

        DataTable ExecuteDataTable();

        /// <summary>
        /// The first row as a T, or default when there is none.
        /// </summary>
        T ExecuteAndFill<T>() where T : new();

        /// <summary>
        /// Each row as a T: a column sets the property of the same name (any case), converted to its type.
        /// </summary>
        List<T> ExecuteAndFillList<T>() where T : new();
    }
}
