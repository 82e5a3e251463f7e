/*
 * Represents one price-list row in the "Mehiron" table, which ties a customer number to an item
 * with an optional percentage, price and currency. After deserialization, SetDefault fills unset
 * values from the attributes, using ItemNo as the query parameter. Validate checks the item and
 * may replace ItemNo with the item number found for a matching barcode. It then runs a lookup on
 * the customer/item pair and may switch IsNew to false. Add reads IsNew to choose between INSERT
 * and UPDATE, so Validate should run before Add.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using DB;
using Log4NetGlobal;
using DalApi.Att;
using DalApi.Document;
using static DalApi.Document.Doc.Document;

namespace DalApi.Get
{
    [DataContract]
    [Table("Mehiron")]
    public class PriceList : IValidatableObject
    {
        /// <summary>
        /// True - This is a new PriceList
        /// False - PriceList is exist
        /// </summary>
        [DataMember]
        [DefaultValue(true)]
        public bool IsNew { get; set; }

        [DataMember]
        [Required]
        [Column("LakNumber")]
        [CheckExist("Card", "CardNumber", 0, "AND SugID IN('א','ס','כ','ל')",
                    "or SugId is not valid",
                    IgnoreDefault = false)]
        public double CustomerNo { get; set; }

        [DataMember]
        [Required]
        [Column("CardNumber")]
        public string ItemNo { get; set; }

        [DataMember]
        [Column("MakatLak")]
        public string ItemNoExchange { get; set; }

        [DataMember]
        [Column("LakName")]
        public string ItemNameExchange { get; set; }

        double customerPercent;
        [DataMember]
        [Column("AhuzLak")]
        public double CustomerPercent
        {
            get
            {
                return customerPercent;
            }
            set
            {
                // Values above 100 are capped, so 150 is stored as 100, while negative values are
                // kept as they are.
                customerPercent = value > 100 ? 100 : value;
            }
        }

        [DataMember]
        [Column("MheirLak")]
        public double CustomerPrice { get; set; }

        [DataMember]
        [Column("MatNo")]
        [DefaultValueDB("ShivukIndex", "MatNumber", "CardNumber=@ItemNo")]
        [CheckExist("MadadList", "CardNumber", 0, "", ConnectionType = ConnectionTypeEnum.OleDbAriTash,
                    IgnoreDefault = false)]
        public int? CurrencyNo { get; set; }

        [DataMember]
        [Column("RegDateTime")]
        [CustomDefaultValue("@Now")]
        public DateTime? RegDateTime { get; set; }

        /// <summary>
        /// Runs once deserialization has finished, so ItemNo already holds its deserialized value
        /// when SetDefault builds its parameter.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            SetDefault();
        }
        /// <summary>
        /// Any exception is logged and swallowed, so the object keeps whatever values
        /// deserialization produced.
        /// </summary>
        public virtual void SetDefault()
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("@ItemNo", ItemNo);
                FillObject.FillByDefualtAttribute(this, param);
            }
            catch (Exception ex)
            {

                Log.Error(Log.GetCurrentMethod(), ex);
            }
        }


        /// <summary>
        /// CustomerNo and CardNumber need to be unique key.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                List<ValidationResult> result = new List<ValidationResult>();
                // Runs first because it may rewrite ItemNo from a barcode to an item number, and
                // the pair lookup below embeds ItemNo in its SQL condition.
                result.Add(CheckItemNoExist(new ValidationContext(this)));
                // Looks up a Mehiron row with LakNumber equal to CustomerNo and the same
                // CardNumber, with quotes in ItemNo doubled by SqlText.
                CheckExistAttribute att = new CheckExistAttribute("Mehiron", "LakNumber", 0, $" AND CardNumber = '{SqlText(ItemNo)}'", "This PriceList already exists");
                att.IgnoreDefault = false;
                var v = att.CheckIsValid(CustomerNo, validationContext);
                // For a record the caller marks as existing, a failed lookup becomes an error. For
                // one marked new, a successful lookup flips IsNew so that Add issues an UPDATE.
                if (!IsNew && v != ValidationResult.Success)
                    result.Add(v);
                if (IsNew && v == ValidationResult.Success)
                    IsNew = false;

                // Both values at zero are rejected, but percent 0 with price 12.5 passes, and so
                // does percent 10 with price 0.
                if (CustomerPercent == 0 && CustomerPrice == 0)
                    result.Add(new ValidationResult("CustomerPercent or CustomerPrice must have a value"));
                // CheckItemNoExist returns null when ItemNo is null, and this step drops that
                // entry.
                result.RemoveAll(r => r == null);
                return result;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // Any exception becomes one validation error that carries the exception message.
                return new List<ValidationResult> { new ValidationResult(ex.Message) };
            }
        }
        /// <summary>
        /// Resolves ItemNo in three steps: first as a CardNumber in ShivukIndex, then as an exact
        /// BarcodeX, then for 12-character input against the first 12 characters of BarcodeX. A
        /// barcode match replaces ItemNo, and the 12-character match also writes to the database
        /// during validation.
        /// </summary>
        ValidationResult CheckItemNoExist(ValidationContext validationContext)
        {
            try
            {
                if (ItemNo == null)
                    return null;
                if (CheckExist("ItemNo", ItemNo, validationContext, "ShivukIndex", "CardNumber", "") != ValidationResult.Success)
                {
                    //מייצרים מקט על פי ברקוד, עם הקוד המלא
                    Dictionary<string, object> param = new Dictionary<string, object>();
                    param.Add("@ItemNo", ItemNo);
                    string Makat = (string)DefaultValueDB("ShivukIndex", "CardNumber", "BarcodeX = @ItemNo", param);
                    if (Makat != null)
                    {
                        ItemNo = Makat;
                        return ValidationResult.Success;
                    }
                    //מייצרים מקט על פי ברקוד, עם 13 תווים
                    if (ItemNo.Length == 12)
                    {
                        Makat = (string)DefaultValueDB("ShivukIndex", "CardNumber", "LEFT(BarcodeX, 12) = @ItemNo", param);
                        if (Makat != null)
                        {
                            // Stores the 12-character value as the item's BarcodeX, so a later
                            // lookup of the same input matches in the exact-barcode step. Because
                            // the length is 12 here, Substring(0, 12) is the whole of ItemNo.
                            // NonQuery's result is not checked.
                            NonQuery("UPDATE ShivukIndex SET BarcodeX = '" + SqlText(ItemNo.Substring(0, 12)) + "' " +
                                    "WHERE CardNumber = '" + SqlText(Makat) + "'");
                            ItemNo = Makat;
                            return ValidationResult.Success;
                        }
                    }
                    return new ValidationResult("ItemNo not valid, Item does not exist");
                }
                return ValidationResult.Success;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return new ValidationResult(ex.Message);
            }
        }
        /// <summary>
        /// Sets MemberName and DisplayName to the given name before running the attribute check.
        /// </summary>
        ValidationResult CheckExist(string name, object value, ValidationContext validationContext, string table, string field, string message)
        {
            validationContext.MemberName = name;
            validationContext.DisplayName = name;
            CheckExistAttribute att = new CheckExistAttribute(tblName: table, field: field, message: message, isInvalid: false);
            return att.CheckIsValid(value, validationContext);
        }
        object DefaultValueDB(string table, string field, string where, Dictionary<string, object> param)
        {
            DefaultValueDBAttribute att = new DefaultValueDBAttribute(fromSql: table, selectSql: field, whereSql: where);
            return att.GetValue(param);
        }
        /// <summary>
        /// Returns the number of affected rows, or -1 after logging an exception.
        /// </summary>
        int NonQuery(string query)
        {
            try
            {
                using (IDataLayer MyData = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    MyData.Sql = query;
                    return MyData.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return -1;
            }
        }
        /// <summary>
        /// Doubles single quotes for embedding in SQL literals, so O'Hara becomes O''Hara. A null
        /// input stays null.
        /// </summary>
        static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Returns true only when at least one row is affected, and false on an exception. Null
        /// exchange fields are written as empty strings. Values are passed in the same order as
        /// their placeholders appear in each statement.
        /// </summary>
        public bool Add()
        {

            Log.Info(Log.GetCurrentMethod());
            int result = 0;
            try
            {
                using (IDataLayer MyData = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    if (IsNew)
                    {
                        MyData.Sql = "INSERT INTO Mehiron (LakNumber, CardNumber, MakatLak, LakName, AhuzLak, MheirLak, MatNo, RegDateTime) " +
                        "VALUES (@CustomerNo, @ItemNo, @ItemNoExchange, @ItemNameExchange, @CustomerPercent, @CustomerPrice, @CurrencyNo, @RegDateTime)";
                        MyData.AddParameters(CustomerNo,
                        ItemNo,
                        ItemNoExchange ?? "",
                        ItemNameExchange ?? "",
                        CustomerPercent,
                        CustomerPrice,
                        CurrencyNo,
                        RegDateTime);

                        result = MyData.ExecuteNonQuery();
                    }
                    else
                    {
                        MyData.Sql = "UPDATE Mehiron SET MakatLak = @ItemNoExchange, LakName = @ItemNameExchange, AhuzLak = @CustomerPercent, " +
                                            "MheirLak = @CustomerPrice, MatNo = @CurrencyNo, RegDateTime = @RegDateTime " +
                                            "WHERE LakNumber = @CustomerNo AND CardNumber = @ItemNo";
                        // The key values CustomerNo and ItemNo come last here because their
                        // placeholders appear last, in the WHERE clause.
                        MyData.AddParameters(ItemNoExchange ?? "", ItemNameExchange ?? "", CustomerPercent, CustomerPrice, CurrencyNo, RegDateTime, CustomerNo, ItemNo);

                        result = MyData.ExecuteNonQuery();
                    }
                }
                return result > 0;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return false;
            }
            finally
            {
                // Logs the affected-row count on every path, and it stays 0 if an exception occurs
                // before execution.
                Log.Info($"{Log.GetCurrentMethod()} - {result}");
            }
        }
        /// <summary>
        /// Delegates row loading and mapping to FillObject.FromDBList, passing fromDate unchanged.
        /// </summary>
        public static List<PriceList> Select(DateTime fromDate)
        {
            return FillObject.FromDBList<PriceList>(fromDate);
        }
    }
}
