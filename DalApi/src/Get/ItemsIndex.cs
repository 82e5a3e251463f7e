/*
 * Maps an inventory item between a data contract, attribute-tagged database columns, a validation
 * step and an item-creation call. After deserialization, SetDefault trims the item number, writes
 * a history row for renamed items and fills default values. Validate checks that any OldItemNo
 * exists and that the new number and barcode are not already used by another record. Add passes
 * the fields to a dynamic document object to create the record. The static select methods load
 * lists of items by date, by number or by price list, and the price-list path also attaches custom
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using DalApi.Att;
using DalApi.Document;
using DB;
using Log4NetGlobal;

namespace DalApi.Get
{
    /// <summary>
    /// Only members marked DataMember take part in the contract, so ForeignName, LongName,
    /// OldBarcode and Warehouse are not carried by serialization.
    /// </summary>
    [DataContract]
    public class ItemsIndex : IValidatableObject
    {
        #region Public properties

        [DataMember, Required, Column("CardNumber")]
        public string ItemNo { get; set; }

        [DataMember]
        public string OldItemNo { get; set; }

        [DataMember, Required, Column("CardName")]
        public string ItemName { get; set; }

        [Column("Loazy")]
        public string ForeignName { get; set; }

        [Column("LongName")]
        public string LongName { get; set; }

        [DataMember, Required, Column("BarcodeX")]
        public string Barcode { get; set; }

        /// <summary>
        /// Filled by Validate from the stored record of OldItemNo and then compared against ItemNo
        /// and Barcode to decide which uniqueness checks run.
        /// </summary>
        public string OldBarcode { get; set; }

        [DataMember, Column("KvuAm"), CheckExist("ShivukGroupParit", "CardNumber", 0, IgnoreDefault = false)]
        public int ItemGroup1 { get; set; }

        [DataMember, Column("Group2"), CheckExist("ShivukGroup2", "GroupNo", 0, "ItemGroup2 does not exist")]
        public int ItemGroup2 { get; set; }

        [DataMember, Column("Group3"), CheckExist("ShivukGroup3", "GroupNo", 0, "ItemGroup3 does not exist")]
        public int ItemGroup3 { get; set; }

        [DataMember, Column("Group4"), CheckExist("ShivukGroup4", "GroupNo", 0, "ItemGroup4 does not exist")]
        public int ItemGroup4 { get; set; }

        [DataMember, Column("Mida"), DefaultValue("יח`")]
        public string MeasureUnit { get; set; }

        [DataMember, Column("BuyCash")]
        public double BuyPrice { get; set; }

        [DataMember, Column("SelCash")]
        public double SalePrice { get; set; }

        [Column("WareHouse"), CustomDefaultValue("@WareHouse"), CheckExist("ShivukWarehouse", "CardNumber", 1, "Warehouse does not exist")]
        public int? Warehouse { get; set; }

        [DataMember, Column("WarePos")]
        public string WarehousePos { get; set; }

        /// <summary>
        /// Add sends the yes-text only when this is exactly true, so null counts as false.
        /// </summary>
        [DataMember, Column("IdkunMlay"), DefaultValue(true)]
        public bool? InventoryUpdate { get; set; }

        [DataMember, Column("MaamPatur")]
        public bool VatExempt { get; set; }

        /// <summary>
        /// Stored in a column named notActive; SelectItem reads it back as true when NotActive is
        /// 0.
        /// </summary>
        [DataMember, Column("notActive")]
        public bool Active { get; set; }

        [DataMember, Column("RegDateTime")]
        public DateTime RegDateTime { get; set; }

        [DataMember]
        public List<string> CustomFields { get; set; }

        /// <summary>
        /// Runs after each deserialization, so every incoming instance is trimmed and defaulted,
        /// and one with an OldItemNo also writes a history row at that point.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            SetDefault();
        }

        public virtual void SetDefault()
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                // Keeps at most 12 characters: "123456789012345" becomes "123456789012", while a
                // shorter number is unchanged. A null ItemNo throws here, and the catch then skips
                // both steps below.
                ItemNo = ItemNo.Substring(0, ItemNo.Length > 12 ? 12 : ItemNo.Length);
                // Comes after the trim, so the history row records the shortened item number.
                if (!string.IsNullOrEmpty(OldItemNo)) OldIndexHis();
                // No named values are supplied, so only defaults that need no outside parameters
                // can be resolved from the dictionary.
                FillObject.FillByDefualtAttribute(this, new Dictionary<string, object>());
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failure leaves the object partly defaulted and
                // deserialization continues.
                Log.Error(Log.GetCurrentMethod(), ex);
            }
        }

        private void OldIndexHis()
        {
            try
            {
                using (var dl = DataLayer.GetInstance(GetConnection.OleDb(ConnectionTypeEnum.Cash)))
                {
                    // Writes the current prices, the current user, and the time and date as text
                    // in HH:mm:ss and dd/MM/yy form, with quotes doubled inside the string
                    // literals.
                    dl.Sql = "INSERT INTO OldIndexCash " +
                             $"VALUES ('{ItemNo.Replace("'", "''")}', {BuyPrice}, 0, {SalePrice}, '{GlobalSetting.GetCurrentUser()?.Replace("'", "''")}', '{DateTime.Now:HH:mm:ss}', '{DateTime.Now:dd/MM/yy}', '{"עדכון פרטים"}', 0)";
                    dl.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
            }
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                var res = new List<ValidationResult>();
                var dbAttr = new CheckExistAttribute("ShivukIndex", "CardNumber", "", "OldItemNo does not exist");
                // Starts as a non-success result, so if OldItemNo fails its existence check, both
                // uniqueness blocks below are skipped.
                var val = new ValidationResult("default");
                if (!string.IsNullOrEmpty(OldItemNo))
                {
                    dbAttr.IgnoreDefault = false;
                    validationContext.MemberName = "OldItemNo";
                    val = dbAttr.CheckIsValid(OldItemNo, validationContext);
                    if (val != ValidationResult.Success) res.Add(val);
                    else
                    {
                        // Looks up the stored barcode of the old item so that keeping the same
                        // barcode, or swapping number and barcode, does not count as a clash.
                        var defVal = new DefaultValueDBAttribute("ShivukIndex", "BarcodeX", "CardNumber = @OldItemNo");
                        OldBarcode = defVal.GetValue(new Dictionary<string, object> { { "@OldItemNo", OldItemNo } })?.ToString();
                    }
                }

                // A new item is always checked. For a rename, ItemNo is checked only when it
                // differs from both the old number and the old barcode: with OldItemNo "A1",
                // OldBarcode "B1" and ItemNo "A1", no check runs.
                if (string.IsNullOrEmpty(OldItemNo) || (val == ValidationResult.Success && OldItemNo != ItemNo && ItemNo != OldBarcode))
                {
                    res.Add(CheckNotExist(nameof(ItemNo), ItemNo, validationContext, "ShivukIndex", "CardNumber", "An identical ItemNo already exists"));
                    res.Add(CheckNotExist(nameof(ItemNo), ItemNo, validationContext, "ShivukIndex", "BarcodeX", "An identical Barcode already exists"));
                }

                // With the same old values, a Barcode of "B2" is checked because it differs from
                // "B1" and from "A1", while "B1" or "A1" skips the check.
                if (string.IsNullOrEmpty(OldItemNo) || (val == ValidationResult.Success && OldBarcode != Barcode && Barcode != OldItemNo))
                {
                    res.Add(CheckNotExist(nameof(Barcode), Barcode, validationContext, "ShivukIndex", "CardNumber", "An identical ItemNo already exists"));
                    res.Add(CheckNotExist(nameof(Barcode), Barcode, validationContext, "ShivukIndex", "BarcodeX", "An identical Barcode already exists"));
                }

                // Checks that pass give null, so an empty list means the item is valid.
                res.RemoveAll(r => r == null);
                return res;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // An exception is turned into a single failing result, so callers see invalid
                // rather than an empty, passing list.
                return new List<ValidationResult> { new ValidationResult(ex.Message) };
            }
        }

        private ValidationResult CheckNotExist(string name, object value, ValidationContext validationContext, string table, string field, string message)
        {
            // The shared context is overwritten on each call, so after Validate it holds the last
            // member that was checked.
            validationContext.MemberName = name;
            validationContext.DisplayName = name;
            var checkExistAtt = new CheckExistAttribute(table, field, message, false);
            return checkExistAtt.CheckIsInvalid(validationContext, value);
        }

        #endregion Public properties

        #region Methods

        public string Add()
        {
            Log.Info(Log.GetCurrentMethod());
            string code = "";
            try
            {
                dynamic doc = SyveRix.BeginShowGlobal();
                // A return of 0 means success, and only then is ItemNo reported. The final flag is
                // true when there is no OldItemNo, which marks the item as new.
                if (doc.OS_CreateParitRecord(ItemNo, ItemName, ItemGroup1, MeasureUnit, BuyPrice, 0, SalePrice,
                        Warehouse, 0, 0, 0, 0, 1, 0, "", WarehousePos, (InventoryUpdate == true ? "כן" : "לא"), "ל", "₪",
                        "יח", "יח",
                        0, 0, "", "", 0, 0, "Date", "Date", 0, 0, 0, "", "Date", 0, 0, 0, 0, 0, 0, 0, 0, ItemGroup2,
                        ItemGroup3, ItemGroup4, "", Barcode, string.IsNullOrEmpty(OldItemNo), OldItemNo) == 0)
                    code = ItemNo;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // On failure the exception text comes back in place of the item number, while a
                // nonzero result without an exception gives an empty string.
                return ex.Message;
            }
            finally
            {
                Log.Info(Log.GetCurrentMethod() + " - " + code);
            }

            return code;
        }

        public static List<ItemsIndex> Select(DateTime fromDate)
        {
            return FillObject.FromDBList<ItemsIndex>(fromDate);
        }

        public static List<ItemsIndex> SelectItem(string itemNo)
        {
            Log.Info(Log.GetCurrentMethod());
            using (var dl = DataLayer.GetInstance(GetConnection.OleDbAri()))
            {
                // Columns are aliased to property names so the fill can match them. The IIF calls
                // turn stored flags into booleans: the text 'כן' becomes true, a nonzero MaamPatur
                // becomes true, and Active is inverted from NotActive.
                dl.Sql = "SELECT Cardnumber AS ItemNo, CardName AS ItemName, Loazi AS ForeignName, LongName, BarcodeX AS Barcode, " +
                         $"KvuAm AS ItemGroup1, Group2 AS ItemGroup2, Group3 AS ItemGroup3, Group4 AS ItemGroup4, Mida AS MeasureUnit, " +
                         $"CDbl(BuyCash) AS BuyPrice, CDbl(SelCash) AS SalePrice, WareHouse, Remark, WarePos AS WareHousePos, " +
                         $"Cbool(IIF(IdkunMlay = 'כן', 'TRUE', 'FALSE')) AS InventoryUpdate, Cbool(IIF(MaamPatur = 0, 0, -1)) AS VatExempt, " +
                         $"Cbool(IIF(NotActive = 0, -1, 0)) AS Active, RegDateTime " +
                         $"FROM ShivukIndex WHERE CardNumber = '{itemNo?.Replace("'", "''")}'";
                return dl.ExecuteAndFillList<ItemsIndex>();
            }
        }

        public static List<ItemsIndex> SelectByPriceList(DateTime fromDate)
        {
            Log.Info(Log.GetCurrentMethod());
            // Uses the globally set price list, then adds custom fields that were changed since
            // the same date.
            var res = FillObject.FromDBList<ItemsIndex>("ItemIndexByPriceList", "", GlobalSetting.PriceList, fromDate);
            CalculateCustomFld(res, fromDate);
            return res;
        }

        private static void CalculateCustomFld(List<ItemsIndex> res, DateTime lastReg)
        {
            Log.Info(Log.GetCurrentMethod());
            var lists = FillObject.FromDBListType<string>("CustomFieldsItems", lastReg);
            for (int i = 0; i < res.Count; i++)
            {
                // Each custom-field row starts with its item number. Row ["A1","x","y"] matches
                // item "A1", drops the key and leaves CustomFields ["x","y"]. Items with no row
                // keep their existing CustomFields.
                var c = lists.FirstOrDefault(a => a[0] == res[i].ItemNo)?.ToList();
                if (c != null) {
                    c.RemoveAt(0);
                    res[i].CustomFields = c;
                }
            }
        }

        #endregion Methods
    }
}
