/*
 * Provides attributes that validate or fill properties, most of them by querying the database
 * through DataLayer. CheckExistAttribute and NotAllowChangeAttribute compare a property value with
 * stored rows. IdentityAttribute applies a nine-digit check-digit rule, and ValidateListAttribute
 * runs the DataAnnotations Validator over every element of a list. DefaultValueDBAttribute,
 * DefaultValueDBParamsAttribute and CustomDefaultValueAttribute only produce values through
 * GetValue, which their callers read and assign. Members that query the database log failures
 * through Log.Error and return a failed result or a fallback value instead of rethrowing.
 */
using DB;
using Log4NetGlobal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DalApi.Att
{
    /// <summary>
    /// Validates a property by requiring that its value exists as FieldName in TableName,
    /// optionally narrowed by an extra Where fragment; CheckIsInvalid runs the reverse check,
    /// requiring that no row matches.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CheckExistAttribute : ValidationAttribute
    {
        /// <summary>
        /// When true, a value equal to Default passes without a query; when false, such a value
        /// fails. The first three constructors set it to true.
        /// </summary>
        public bool IgnoreDefault { get; set; }
        /// <summary>
        /// Selects which OleDb connection the lookups open; every constructor sets it to OleDbME.
        /// </summary>
        public ConnectionTypeEnum ConnectionType { get; set; }
        private string TableName { get; set; }
        private string FieldName { get; set; }
        /// <summary>
        /// IsValid converts this to the runtime type of the value being checked and stores the
        /// converted result back here, so later calls compare against the converted value.
        /// </summary>
        private object Default { get; set; }
        private string Where { get; set; }
        /// <summary>
        /// Appended to every failure text after the display name.
        /// </summary>
        private string Message { get; set; }
        public CheckExistAttribute(string tblName, string field, object _default)
        {
            this.TableName = tblName;
            this.FieldName = field;
            this.Default = _default;
            this.Where = string.Empty;
            this.IgnoreDefault = true;
            this.ConnectionType = ConnectionTypeEnum.OleDbME;
        }

        public CheckExistAttribute(string tblName, string field, object _default, string message)
        {
            this.TableName = tblName;
            this.FieldName = field;
            this.Default = _default;
            this.Message = message;
            this.Where = string.Empty;
            this.IgnoreDefault = true;
            this.ConnectionType = ConnectionTypeEnum.OleDbME;
        }

        /// <summary>
        /// Chains to the message overload, then replaces the empty Where that overload set.
        /// </summary>
        public CheckExistAttribute(string tblName, string field, object _default, string where, string message) : this(tblName, field, _default, message)
        {
            this.Where = where;
        }

        /// <summary>
        /// These overloads store neither Default nor the isInvalid flag, so Default stays null and
        /// IgnoreDefault stays false.
        /// </summary>
        public CheckExistAttribute(string tblName, string field, string message, bool isInvalid)
        {
            this.TableName = tblName;
            this.FieldName = field;
            this.Message = message;
            this.Where = string.Empty;
            this.ConnectionType = ConnectionTypeEnum.OleDbME;
        }

        public CheckExistAttribute(string tblName, string field, string where, string message, bool isInvalid) : this(tblName, field, message, isInvalid)
        {
            this.Where = where;
        }

        /// <summary>
        /// Public entry point to the protected context overload, for callers outside the Validator
        /// pipeline.
        /// </summary>
        public ValidationResult CheckIsValid(object value, ValidationContext validationContext)
        {
            return IsValid(value, validationContext);
        }

        /// <summary>
        /// The context-free overload always passes; the database check runs only through the
        /// ValidationContext overload.
        /// </summary>
        public override bool IsValid(object value)
        {
            return true;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                // A null value is treated as nothing to check.
                if (value is null)
                    return ValidationResult.Success;
                // Converting first makes Equals compare like types. A Default of int 0 against a
                // long 0 would otherwise be unequal, because boxed Equals checks the type; after
                // conversion Default is long 0 and matches.
                this.Default = Convert.ChangeType(Default, value.GetType());
                // A value equal to Default short-circuits before any query and passes or fails by
                // IgnoreDefault. Only other values reach Search, which must find at least one row.
                if (IgnoreDefault && value.Equals(this.Default))
                    return ValidationResult.Success;
                else if (!IgnoreDefault && value.Equals(this.Default))
                    return new ValidationResult(validationContext.DisplayName + $" Is not Valid, {this.Message}");
                else if (Search(value) > 0)
                {
                    return ValidationResult.Success;
                }

                // Reached when Search returns 0 (no row) or -1 (query failed), so a lookup error
                // also fails validation.
                return new ValidationResult(validationContext.DisplayName + $" is not Valid, {this.Message}");
            }
            catch (Exception ex)
            {
                // Any exception, including a failed ChangeType conversion of Default, is logged
                // and reported as a validation failure.
                Log.Error(Log.GetCurrentMethod(), ex);
                return new ValidationResult(validationContext.DisplayName + $" is not Valid, {this.Message}");
            }
        }

        /// <summary>
        /// Counts the rows whose FieldName equals the given value and returns -1 instead of
        /// throwing when the connection or query fails.
        /// </summary>
        private int Search(params object[] parameters)
        {
            try
            {
                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDb(ConnectionType)))
                {
                    // Table and field names become part of the SQL text itself; only the checked
                    // value is sent as the @value parameter.
                    db.Sql = $"SELECT {FieldName} FROM {TableName} WHERE {FieldName} = @value " + Where;
                    db.AddParameters(parameters);
                    return db.ExecuteDataTable().Rows.Count;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return -1;
            }
        }

        /// <summary>
        /// Inverse of the existence check: passes only when SearchParameters finds exactly zero
        /// rows, so both a matching row and a failed query (-1) fail. The context supplies only the
        /// display name.
        /// </summary>
        public ValidationResult CheckIsInvalid(ValidationContext validationContext, params object[] parameters)
        {
            if (SearchParameters(parameters) == 0)
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(validationContext.DisplayName + $" is not Valid, {this.Message}");
        }

        /// <summary>
        /// Runs the same query as Search and also returns -1 on error, but takes whatever
        /// parameters CheckIsInvalid received from its caller.
        /// </summary>
        private int SearchParameters(params object[] parameters)
        {
            try
            {
                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDb(ConnectionType)))
                {
                    db.Sql = $"SELECT {FieldName} FROM {TableName} WHERE {FieldName} = @value " + Where;
                    db.AddParameters(parameters);
                    return db.ExecuteDataTable().Rows.Count;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return -1;
            }
        }
    }

    /// <summary>
    /// Supplies a property's default from a single scalar query on the OleDbAri connection, and
    /// falls back to a fixed Default when the result is DBNull.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultValueDBParamsAttribute : Attribute
    {
        private string FromSql { get; set; }
        private string SelectSql { get; set; }
        private string WhereSql { get; set; }
        private object Default { get; set; }

        public DefaultValueDBParamsAttribute(string fromSql, string selectSql, object _default)
        {
            this.FromSql = fromSql;
            this.SelectSql = selectSql;
            this.Default = _default;
        }

        /// <summary>
        /// Chains to the three-argument constructor for Default, then sets the query fragments
        /// again together with WhereSql.
        /// </summary>
        public DefaultValueDBParamsAttribute(string fromSql, string selectSql, string whereSql, object _default) : this(fromSql, selectSql, _default)
        {
            this.FromSql = fromSql;
            this.SelectSql = selectSql;
            this.WhereSql = whereSql;
        }

        /// <summary>
        /// Builds SELECT SelectSql FROM FromSql, adds WHERE WhereSql when one is set, binds the
        /// matching entries of param, and returns the first column of the first row.
        /// </summary>
        public object GetValue(Dictionary<string, object> param)
        {
            object value = null;
            try
            {
                object paramValue = null;
                StringComparer comparer = StringComparer.OrdinalIgnoreCase;
                // The copy compares keys without regard to case. Two keys in param that differ
                // only by case make this copy throw, and the catch then returns null.
                Dictionary<string, object> p = new Dictionary<string, object>(param, comparer);
                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    db.Sql = $"SELECT {this.SelectSql} FROM {this.FromSql}";
                    if (!String.IsNullOrEmpty(this.WhereSql))
                    {
                        db.Sql = db.Sql + $" WHERE {this.WhereSql}";
                        foreach (string key in p.Keys)
                        {
                            // A key is bound when its lower-cased text appears anywhere in the
                            // whole statement, not only in the WHERE part; key '@ItemNo', for
                            // example, matches 'ParitNumber=@itemno'. No keys are bound when
                            // WhereSql is empty.
                            if (db.Sql.ToLower().Contains(key.ToLower()))
                            {
                                p.TryGetValue(key, out paramValue);
                                db.AddParameter(key, paramValue);
                            }
                        }
                    }

                    value = db.ExecuteScalar();
                    // A DBNull result means the column is empty, so the configured Default is
                    // returned instead.
                    if (value is DBNull)
                        return Default;
                    return value;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // The value returned here is normally null, because the query result is assigned
                // only after ExecuteScalar succeeds.
                return value;
            }
        }
    }

    /// <summary>
    /// Class-level validation attribute that adds no rule of its own and defers entirely to the
    /// base ValidationAttribute behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class ValidationClassAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {

            return base.IsValid(value, validationContext);
        }
    }

    /// <summary>
    /// Validates each element of a list-valued property against all of that element's own
    /// DataAnnotations rules, collecting every result and one combined message.
    /// </summary>
    public class ValidateListAttribute : ValidationAttribute
    {
        /// <summary>
        /// Holds the results of the most recent IsValid call. It is replaced on each call, so it
        /// belongs to the attribute instance and reflects only the last validated list.
        /// </summary>
        public List<ValidationResult> validationResults;

        public override bool IsValid(object value)
        {
            bool isValid = true;
            try
            {
                // ErrorMessage is rebuilt on each call, so messages from an earlier list do not
                // carry over.
                ErrorMessage = "";
                validationResults = new List<ValidationResult>();
                // Null, or any value that is not an IEnumerable<object>, passes unchecked. A
                // List<int> is not one, because covariance applies only to reference-type
                // elements.
                if (!(value is IEnumerable<object> items)) return true;
                int i = 0;
                foreach (object obj in items)
                {
                    // Null elements are skipped but still advance the index, so the reported
                    // indices match positions in the list.
                    if (obj is null) { i++; continue; }
                    var results = new List<ValidationResult>();
                    ValidationContext validationContext = new ValidationContext(obj);
                    // Passing true for validateAllProperties runs every attribute on the element,
                    // not only Required.
                    bool isObjValid = Validator.TryValidateObject(obj, validationContext, results, true);
                    validationResults.AddRange(results);
                    if (results.Count > 0)
                    {
                        string errorStr = "";
                        results.ForEach(res => errorStr += res.ErrorMessage);
                        // If element 2 of a list of Item fails two rules, a single line 'Item[2] :
                        // ' is added, followed by both messages run together. The display name
                        // falls back to the element's type name because the context is built from
                        // the element alone.
                        ErrorMessage += (validationContext.DisplayName + $"[{i}] : " + errorStr + Environment.NewLine);
                    }
                    // One failing element makes the whole result false, but the loop continues so
                    // that every element's messages are gathered.
                    isValid &= isObjValid;
                    i++;
                }
                return isValid;
            }
            catch (Exception ex)
            {
                // An exception stops the loop, and the result accumulated so far is returned.
                Log.Error(Log.GetCurrentMethod(), ex);
                return isValid;
            }

        }

    }

    /// <summary>
    /// Checks an identity value against a nine-digit check-digit rule.
    /// </summary>
    internal class IdentityAttribute : ValidationAttribute
    {
        /// <summary>
        /// Defers to the base implementation, which routes through the context-free IsValid
        /// override below.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return base.IsValid(value, validationContext);
        }

        /// <summary>
        /// Example with 123456782: the digits at indices 0, 2, 4 and 6 sum to 16. The odd-index
        /// digits form 2468, which doubles to 4936, whose digits sum to 22. Then 16 + 22 + the last
        /// digit 2 = 40, which is divisible by 10, so the value passes.
        /// </summary>
        public override bool IsValid(object value)
        {
            try
            {
                // A null value throws here and ends in the catch, so null is reported as invalid.
                string identity = value.ToString();
                // Left-pads with zeros to nine digits, so 12345 becomes 000012345. Input longer
                // than nine characters gives a negative pad count, which throws and so yields
                // false.
                identity = new string('0', 9 - identity.Length) + identity;
                int[] idNumbers = new int[9];
                for (int t = 0; t < 9; t++)
                {
                    idNumbers[t] = int.Parse(identity.Substring(t, 1));
                }
                int first = idNumbers.Where((v, i) => i % 2 == 0 && i < 8).Sum();
                string sec = string.Empty;
                // The odd-index digits are joined into one number and doubled as a whole, not
                // digit by digit.
                idNumbers.Where((v, i) => i % 2 != 0 && i < 8).ToList().ForEach(v => sec += v.ToString());
                string sec2 = (int.Parse(sec) * 2).ToString();
                int value_sec = 0;
                for (int k = 0; k < sec2.Length; k++)
                {
                    value_sec += int.Parse(sec2.Substring(k, 1));
                }
                return (first + value_sec + idNumbers[8]) % 10 == 0;
            }
            catch (Exception ex)
            {
                // Any parsing failure, such as a non-digit character, is logged and reported as
                // invalid.
                Log.Error(Log.GetCurrentMethod(), ex);
                return false;
            }
        }
    }

    /// <summary>
    /// Maps a fixed token to a value taken at run time from the clock, from GlobalSetting, or from
    /// a new instance.
    /// </summary>
    public class CustomDefaultValueAttribute : Attribute
    {
        private string Parameter { get; set; }
        private Type TypeInstance { get; set; }

        public CustomDefaultValueAttribute(string parameter)
        {
            this.Parameter = parameter;
        }

        public CustomDefaultValueAttribute(Type type, string parameter)
        {
            this.Parameter = parameter;
            this.TypeInstance = type;
        }

        internal object GetValue()
        {
            switch (this.Parameter)
            {
                case "@Now":
                    return DateTime.Now;
                case "@Year":
                    return GlobalSetting.Year;
                case "@New":
                    return Activator.CreateInstance(TypeInstance);
                case "@User":
                    return GlobalSetting.GetCurrentUser();
                case "@WareHouse":
                    return GlobalSetting.WareHouse;
                case "@SalesCard":
                    return GlobalSetting.SalesCard;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Supplies a property's value from a single scalar query on the OleDbAri connection, like
    /// DefaultValueDBParamsAttribute but with no fallback value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultValueDBAttribute : Attribute
    {
        private string FromSql { get; set; }
        private string SelectSql { get; set; }
        private string WhereSql { get; set; }

        public DefaultValueDBAttribute(string fromSql, string selectSql)
        {
            this.FromSql = fromSql;
            this.SelectSql = selectSql;
        }

        public DefaultValueDBAttribute(string fromSql, string selectSql, string whereSql)
        {
            this.FromSql = fromSql;
            this.SelectSql = selectSql;
            this.WhereSql = whereSql;
        }

        public object GetValue(Dictionary<string, object> param)
        {
            object value = null;
            try
            {
                object paramValue = null;
                StringComparer comparer = StringComparer.OrdinalIgnoreCase;
                Dictionary<string, object> p = new Dictionary<string, object>(param, comparer);
                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    db.Sql = $"SELECT {this.SelectSql} FROM {this.FromSql}";
                    if (!String.IsNullOrEmpty(this.WhereSql))
                    {
                        db.Sql = db.Sql + $" WHERE {this.WhereSql}";
                        foreach (string key in p.Keys)
                        {
                            if (WhereSql.ToLower().Contains(key.ToLower()))
                            {
                                p.TryGetValue(key, out paramValue);
                                db.AddParameter(key, paramValue);
                            }
                        }
                    }

                    value = db.ExecuteScalar();
                    if (value is DBNull)
                        return null;
                    return value;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return value;
            }
        }
    }

    /// <summary>
    /// Rejects a change to a property by comparing the new value with the value stored in the row
    /// identified by the object's [Key] properties.
    /// </summary>
    internal class NotAllowChangeAttribute : Attribute
    {
        /// <summary>
        /// Reads the column named by validationContext.DisplayName from the table named by the
        /// class's TableAttribute. Values equal under object.Equals pass, including both being
        /// null; any other outcome fails.
        /// </summary>
        public ValidationResult Check(object value, ValidationContext validationContext)
        {
            try
            {
                object obj = validationContext.ObjectInstance;
                // The class must carry a TableAttribute. Without one, tableAttribute is null and
                // building the query throws, which is reported as a failure.
                TableAttribute tableAttribute = (TableAttribute)obj.GetType().GetCustomAttributes(false).FirstOrDefault(attr => attr.GetType() == typeof(TableAttribute));
                // Every [Key]-marked property becomes part of the row filter, in the order
                // reflection returns them.
                List<PropertyInfo> properties = obj.GetType().GetProperties().Where(prop => prop.IsDefined(typeof(KeyAttribute), false)).ToList();
                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    db.Sql = $"SELECT {validationContext.DisplayName} FROM {tableAttribute.Name} WHERE {BuildWhere(properties, obj)}";
                    AddParameters(db, properties, obj);
                    object val = db.ExecuteScalar();
                    if (Equals(val, value))
                    {
                        return ValidationResult.Success;
                    }
                }
                return new ValidationResult($"Not Allow change {validationContext.MemberName}");
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // Any error, including a failed query, is reported with the same message as a real
                // change.
                return new ValidationResult($"Not Allow change {validationContext.MemberName}");

            }

        }

        private string BuildWhere(List<PropertyInfo> properties, object instance)
        {
            string strWhere = "";
            properties.ForEach(prop => strWhere += $"{prop.Name}=@value{properties.IndexOf(prop) + 1} AND ");
            return strWhere.Remove(strWhere.Length - 4, 4);
        }

        /// <summary>
        /// Parameter names follow the same IndexOf numbering as BuildWhere, so both methods must
        /// receive the same list in the same order.
        /// </summary>
        private void AddParameters(IDataLayer db, List<PropertyInfo> properties, object instance)
        {
            properties.ForEach(prop =>
            {
                object val = prop.GetValue(instance);
                // Enum values are sent as their underlying integral value, so a member of an
                // int-backed enum goes in as an int.
                db.AddParameter($"@value{properties.IndexOf(prop) + 1}", val is Enum ? Convert.ChangeType(val, Enum.GetUnderlyingType(val.GetType())) : val);
            });
        }
    }
}
