/*
 * Loads objects from the accounting database and normalises them. The From methods pick a stored
 * query from the Queries resources by name, bind positional parameters and run it over the OleDb
 * connection, each opening and disposing its own data layer. FillByDefualtAttribute sets null
 * properties from default-value attributes and passes every property through FixString.
 */
using DalApi.Att;
using DalApi.Document.Doc;
using DalApi.Properties;
using DB;
using Log4NetGlobal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DalApi
{
    public static class FillObject
    {
        /// <summary>
        /// Fill the properties of the instance with the default values
        /// </summary>
        /// <param name="instance"></param>
        public static void FillByDefualtAttribute(this object instance, Dictionary<string, object> param)
        {
            try
            {

                // Three attribute kinds are tried in a fixed order: DefaultValueDB, then
                // CustomDefaultValue, then System.ComponentModel.DefaultValue. Each one writes
                // only while the property is still null, so the first non-null value wins; if the
                // DB default returns null, a DefaultValue of 0 still applies.
                PropertyInfo[] properties = instance.GetType().GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    var attrs = prop.GetCustomAttribute(typeof(DefaultValueDBAttribute));
                    if (attrs is DefaultValueDBAttribute)
                    {
                        DefaultValueDBAttribute attr = attrs as DefaultValueDBAttribute;
                        if (prop.GetValue(instance) == null)
                            prop.SetValue(instance, attr.GetValue(param));
                    }
                    attrs = prop.GetCustomAttribute(typeof(CustomDefaultValueAttribute));
                    if (attrs != null)
                    {
                        CustomDefaultValueAttribute attr = attrs as CustomDefaultValueAttribute;
                        if (prop.GetValue(instance) == null)
                            prop.SetValue(instance, attr.GetValue());
                    }
                    attrs = prop.GetCustomAttribute(typeof(System.ComponentModel.DefaultValueAttribute));
                    if (attrs != null)
                    {
                        System.ComponentModel.DefaultValueAttribute attr = attrs as System.ComponentModel.DefaultValueAttribute;
                        if (prop.GetValue(instance) == null)
                            prop.SetValue(instance, attr.Value);
                    }
                    // Runs after the defaults for every property, so a string that was just
                    // defaulted is also trimmed and normalised.
                    FixString(prop, instance);


                }
            }
            catch (Exception ex)
            {
               
                Log4NetGlobal.Log.Error(Log4NetGlobal.Log.GetCurrentMethod(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Trims a non-empty string property to its limit in Document.PropLen, keyed by property
        /// name, then replaces ״ with a double quote and ׳ with a backtick; non-string properties
        /// and null or empty values are left untouched.
        /// </summary>
        private static void FixString(PropertyInfo property, object instance)
        {
            try
            {

                var value = property.GetValue(instance) != null ? property.GetValue(instance).ToString() : "";
                if (property.PropertyType == typeof(string) && value != "")
                {
                    if (Document.Doc.Document.PropLen.ContainsKey(property.Name))
                    {
                        // With a limit of 10, a 14-character value keeps its first 10 characters;
                        // values at or under the limit are not cut.
                        if (value.Length > Document.Doc.Document.PropLen[property.Name])
                            property.SetValue(instance, value.Substring(0, Document.Doc.Document.PropLen[property.Name]));
                    }
                    // Re-reads the property so the replacements apply to the truncated text; each
                    // swap is one character for one, so the length limit still holds.
                    property.SetValue(instance, property.GetValue(instance).ToString().Replace('״', '\"'));
                    property.SetValue(instance, property.GetValue(instance).ToString().Replace('׳', '`'));

                }
            }
            catch (Exception ex)
            {
               
                Log4NetGlobal.Log.Error(Log4NetGlobal.Log.GetCurrentMethod(), ex);
                throw ex;
            }
        }
        public static void ByDefualtWithParamsAttribute(object instance, Dictionary<string, object> param)
        {
            // Only properties carrying DefaultValueDBParamsAttribute directly (inherit false) are
            // visited; null ones are set from the attribute, and no string trimming follows here.
            IEnumerable<PropertyInfo> properties = instance.GetType().GetProperties().Where(prop => prop.IsDefined(typeof(DefaultValueDBParamsAttribute), false));//Use of a boolean to check if the object has the custom attribute

            foreach (PropertyInfo prop in properties)
            {
                var attrs = prop.GetCustomAttribute(typeof(DefaultValueDBParamsAttribute));
                if (attrs is DefaultValueDBParamsAttribute)
                {
                    DefaultValueDBParamsAttribute attr = attrs as DefaultValueDBParamsAttribute;
                    if (prop.GetValue(instance) == null)
                        prop.SetValue(instance, attr.GetValue(param));
                }

            }
        }


        public static T FromDB<T>(params object[] prm) where T : new()
        {
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.OleDbAri()))
            {
                // The query is chosen by the type's name, so a T named Card runs the Card query,
                // and the parameters bind in the order given.
                data.Sql = Queries.ResourceManager.GetString(typeof(T).Name);
                data.AddParameters(prm);
                return data.ExecuteAndFill<T>();
            }
        }
        public static List<T> FromDBList<T>(params object[] prm) where T : new()
        {
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.OleDbAri()))
            {
                data.Sql = Queries.ResourceManager.GetString(typeof(T).Name);
                data.AddParameters(prm);
                return data.ExecuteAndFillList<T>();
            }
        }
        /// <summary>
        /// An empty queryName falls back to T's name, and query is appended after a space, so
        /// callers can add a clause such as a WHERE to the stored text.
        /// </summary>
        public static List<T> FromDBList<T>(string queryName = "", string query = "", params object[] prm) where T : new()
        {
            if (string.IsNullOrEmpty(queryName))
                queryName = typeof(T).Name;
            using (IDataLayer data = DataLayer.GetInstance(GetConnection.OleDbAri()))
            {
                data.Sql = Queries.ResourceManager.GetString(queryName) + " " + query;
                data.AddParameters(prm);
                return data.ExecuteAndFillList<T>();
            }
        }
        public static List<T[]> FromDBListType<T>(string queryName, params object[] prm)
        {
            try
            {

                using (IDataLayer data = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    data.Sql = Queries.ResourceManager.GetString(queryName);
                    data.AddParameters(prm);
                    DataTable dt = data.ExecuteDataTable();
                    List<T[]> lst = new List<T[]>();
                    foreach (DataRow row in dt.Rows)
                    {
                        // OfType keeps only cells of type T, so DBNull and other types are dropped
                        // and arrays can differ in length; with T as int, a row of 1, text, null,
                        // 2 gives [1, 2].
                        lst.Add(row.ItemArray.OfType<T>().ToArray());
                    }

                    return lst;
                }
            }
            catch (Exception ex)
            {
                Log4NetGlobal.Log.Error(Log4NetGlobal.Log.GetCurrentMethod(), ex);
                // Any failure returns null instead of throwing, so callers must check for null.
                return null;
            }
        }




    }
}
