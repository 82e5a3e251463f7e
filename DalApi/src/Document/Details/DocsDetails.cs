/*
 * Maps one line of a document to database columns, fills unset values from database lookups and
 * defaults, and checks and rounds the line's amounts before it is written. After deserialization,
 * SetDefault resolves the lookup-backed fields keyed by ItemNo. Validate then recomputes the
 * rounding formats and Price and reports inconsistencies. Insert sends the line to the dynamic
 * syveRix object, and CheckChange compares a line with another copy under per-document-type edit
 * settings. Tree items can expand into sub-lines through AddSubDetails, which scales each
 * sub-line's Amount by this line's Amount.
 */
using DalApi.Att;
using DalApi.Document.Doc;
using DalApi.Document.Main;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Web;

using static DalApi.Document.Doc.Extension;

namespace DalApi.Document.Details
{
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization; the others are
    /// filled from defaults or computed after deserialization.
    /// </summary>
    [DataContract]
    public class DocsDetails : IDetails, IValidatableObject
    {

        [Column("MismahNumber")]
        public double DocNo { get; set; }


        [Column("ShuraNumber")]
        public int LineNo { get; set; }




        [Column("Amount")]
        [DataMember]
        public double Amount { get; set; }

        [Column("ParitNumber")]
        [DataMember]
        [CheckExist("ShivukIndex", "CardNumber", "")]
        [DefaultValue("")]
        public string ItemNo { get; set; }


        /// <summary>
        /// IIF(ShivukIndex.RootParit = 'כ', 1, 0)
        /// </summary>
        [DefaultValueDB("ShivukIndex", "IIF(ShivukIndex.RootParit = 'כ', 1, 0)", "CardNumber = @ItemNo")]
        public int? ItemTree { get; set; }

        /// <summary>
        /// Set to this line's own ItemNo when ItemTree is nonzero, or to the parent's ItemNo for
        /// sub-lines made by AddSubDetails; Insert passes it as the last argument.
        /// </summary>
        public string TreeRootNo { get; set; }

        [Column("ParitName")]
        [Required]
        [DataMember]
        public string ItemName { get; set; }


        [Column("Cash")]
        [DataMember]
        public double PriceUnit { get; set; }

        [Column("HanahaAhuz")]
        [DataMember]
        public double DiscountPercent { get; set; }

        [DataMember]
        public bool? ItemMustVat { get; set; }

        /// <summary>
        /// MaamPatur
        /// </summary>
        [DefaultValueDB("ShivukIndex", "MaamPatur", "CardNumber = @ItemNo")]
        [DefaultValue((byte)0)]
        public byte? tmpItemMustVat { get; set; }

        /// <summary>
        /// TotalShura
        /// </summary>
        [Column("TotalShura")]
        [DataMember]
        public double Price { get; set; }

        [Column("WareHouse")]
        [DataMember]
        [CustomDefaultValue("@WareHouse")]
        [CheckExist("ShivukWareHouse", "CardNumber", 1)]
        public int? Warehouse { get; set; }





        [DataMember]
        [CustomDefaultValue(typeof(Currency), "@New")]
        public Currency Currency { get; set; }

        /// <summary>
        /// HgdarotMismah
        /// </summary>
        [DefaultValueDBParams("HgdarotMismah", "FormatDisplay", "MismahIDNumber = @DocType", (byte)0)]
        public byte? tmpAmountFormat { get; set; }

        /// <summary>
        /// HgdarotMismah
        /// </summary>
        [DefaultValueDBParams("HgdarotMismah", "FormatCash", "MismahIDNumber = @DocType", (byte)0)]
        public byte? tmpSumFormat { get; set; }

        /// <summary>
        /// Number of decimals for sums, taken from the format table in Validate.
        /// </summary>
        public int RoundSumFormat { get; set; }

        public int RoundAmountFormat { get; set; }

        [DataMember]
        [CustomDefaultValue(typeof(CustomFieldList), "@New")]
        public CustomFieldList AddFld { get; set; }

        [Column("Transfer")]
        public bool Transfer { get; private set; }

        /// <summary>
        /// The incoming total that Validate compares against the recomputed price including the
        /// currency rate.
        /// </summary>
        public double tmpPrice { get; set; }

        /// <summary>
        /// Maps a stored format code to a decimal count: code 0 gives 3 decimals and code 3 gives
        /// 0; a code above 3 is out of range and throws.
        /// </summary>
        public static int[] format = new int[] { 3, 2, 1, 0 };

        public DocsDetails()
        {
        }

        /// <summary>
        /// Runs after the data contract has been read, so lookups use the deserialized ItemNo.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            SetDefault();
        }

        public void SetDefault()
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // A null ItemNo is passed as an empty string so the lookup parameter always has a
            // value.
            var d = new Dictionary<string, object>() { { "@ItemNo", ItemNo == null ? "" : ItemNo } };
            FillObject.FillByDefualtAttribute(this, d);
            // Any nonzero ItemTree makes the line its own tree root.
            if (ItemTree.GetValueOrDefault() != 0) TreeRootNo = ItemNo;
            // An explicit ItemMustVat from the caller is kept; otherwise it is true only when the
            // looked-up byte is 0, and a null byte gives false.
            if (ItemMustVat == null) ItemMustVat = tmpItemMustVat == 0;



            // Assumes the default-filling step has created AddFld, since a null AddFld would throw
            // here.
            AddFld.Type = CustomFieldTypeEnum.DETAIL;
        }

        public List<DocsDetails> AddSubDetails()
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // Loads the sub-rows for this item, passing ItemNo as the single parameter.
            var list = FillObject.FromDBList<DocsDetails>("TreeSubDetails", "", new object[] { ItemNo });
            foreach (var d in list)
            {
                // Per-unit sub quantities are scaled; for example, a parent Amount of 3 and a sub
                // Amount of 2 give 6.
                d.Amount = Amount * d.Amount;
                d.SetDefault();
                // Set after SetDefault so that a sub-line which is itself a tree still points to
                // this parent.
                d.TreeRootNo = ItemNo;
            }
            Log4NetGlobal.Log.Info($"{Log4NetGlobal.Log.GetCurrentMethod()} - For item - {ItemNo} {list.Count} sub items were added");

            return list;
        }

        /// <summary>
        /// Because this is an iterator, the rounding and the Price update below run only while the
        /// results are enumerated, and only up to the point where enumeration stops.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // A null format code counts as 0, which means 3 decimals.
            RoundAmountFormat = format[tmpAmountFormat ?? 0];
            RoundSumFormat = format[tmpSumFormat ?? 0];

            // Example: Amount 2, PriceUnit 10, Gate 1 and a 25 percent discount give 15, which
            // must equal tmpPrice after both are rounded the same way.
            if (
                Extension.Round(Amount * PriceUnit * Currency.Gate * (100 - DiscountPercent) / 100, RoundSumFormat) !=
                Extension.Round(tmpPrice, RoundSumFormat))
                yield return new ValidationResult($"{ItemNo} Price is not valid");

            // Amount and PriceUnit are rounded in place before Price is derived from them.
            Amount = Extension.Round(Amount, RoundAmountFormat);
            PriceUnit = Extension.Round(PriceUnit, RoundSumFormat);

            // Unlike the check above, the stored Price leaves out the currency rate.
            Price = Extension.Round(Amount * PriceUnit * (100 - DiscountPercent) / 100, RoundSumFormat);

            // Reads the CheckExist attribute on ItemNo and changes its IgnoreDefault flag for each
            // branch.
            var attr = (CheckExistAttribute)GetType().GetProperty(nameof(ItemNo)).GetCustomAttribute(typeof(CheckExistAttribute));
            // A nonzero amount requires an existing, non-empty item; a zero amount with a real
            // item is reported as a missing amount.
            if (Amount != 0)
            {
                if (ItemNo == "") yield return new ValidationResult($"ItemNo is required");
                attr.IgnoreDefault = false;
                var result = attr.CheckIsValid(ItemNo, validationContext);
                if (result != ValidationResult.Success)
                    yield return result;
            }
            else
            {
                attr.IgnoreDefault = true;
                if (attr.CheckIsValid(ItemNo, validationContext) == ValidationResult.Success && ItemNo != "")
                    yield return new ValidationResult("Amount is required");
            }

            // Success is yielded last even after errors, so callers must look for any non-success
            // result.
            yield return ValidationResult.Success;

        }

        /// <summary>
        /// Loads all lines for a document type name and year through the GetDocsDetails query.
        /// </summary>
        public static List<DocsDetails> Select(string docTypeName, int year)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            var list = FillObject.FromDBList<DocsDetails>("GetDocsDetails", "", new object[] { docTypeName, year });

            Log4NetGlobal.Log.Info($"{Log4NetGlobal.Log.GetCurrentMethod()} - {list.Count}");
            return list;


        }

        public virtual string Insert(dynamic syveRix, MainDocs main)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // Sends many fixed zero or empty arguments; Currency.Symbol is indexed by Type minus
            // 1, so the currency type must be at least 1, and the tree and VAT flags are inverted
            // to 0 or 1.
            var id = syveRix.Create_Line_Doc(main.DocDateAfterParse?.ToString("dd/MM/yy"), Amount, 0/*Classification*/, "" /*Index of Classification*/,
                    ItemNo, ItemName, PriceUnit, DiscountPercent, Price, LineNo, 0/*TotalDealAmount*/,
                    ""/*MakatBeforChange*/, 0/*ShecharNumber*/, 0/*HovAznak*/, main.Agent/*AgentCustomer*/,
                main.CustomerNo, Warehouse, 0, (int)Currency.Type, Currency.Symbol[(int)Currency.Type - 1],
                Currency.Gate,
                             (ItemTree.GetValueOrDefault() != 0 ? 0 : 1), // sleKey_NotTree,
                             ItemMustVat == true ? 0 : 1, // sleKey_NotAhuz,
                             "", //sleSKey_YechidatCheshbon, 
                             "", //sleSKey_Movil||SleKey_ShiyukKlali, 
                             main.Inventory ? 1 : 0, //sleKey_UpdateSlika, 
                             1,  //sleKey_Status, 
                             DB.GlobalSetting.SalesCard, //sleKey_ShowcaseFlag,      
                             0, //sleKey_ReturnNumberLines,                                    
                             main.VatPercent, //sle_VatPercent
                             0, //sleKey_HesbonOsek, 
                             0, //sleKey_HesbonMsim,
                             main.DocDateAfterParse?.ToString("dd/MM/yy"), 0, Amount, TreeRootNo);

            Log4NetGlobal.Log.Info($"{Log4NetGlobal.Log.GetCurrentMethod()} - {id}");
            return id;
        }
        /// <summary>
        /// Writes the custom fields keyed by this line's LineNo.
        /// </summary>
        public virtual string InsertCustomFld(dynamic syveRix)
        {
            return AddFld.Insert(syveRix, LineNo);

        }

        /// <summary>
        /// Loads the lines of one document by number, type and year.
        /// </summary>
        internal static List<DocsDetails> Fill(double docNo, string docType, int year)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            List<DocsDetails> list = FillObject.FromDBList<DocsDetails>(new object[] { docNo, docType, year });

            // Each loaded line gets a new, empty custom field list of detail type instead of going
            // through SetDefault.
            list.ForEach((d) =>
             {
                 d.AddFld = new CustomFieldList();
                 d.AddFld.Type = CustomFieldTypeEnum.DETAIL;
             });



            return list;
        }

        /// <summary>
        /// Equality is delegated to DocumentAction.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return DocumentAction.Equals(this, obj);
        }

        /// <summary>
        /// Every instance returns the same hash, so hashed collections fall back to Equals for each
        /// comparison.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Decides whether this line may replace details under the settings for docType.
        /// </summary>
        internal bool CheckChange(DocsDetails details, DocTypeEnum? docType)
        {
            // The per-type settings say whether amount and price edits are allowed and whether new
            // lines may be added.
            var (amount, price, totalPrice, newItemLine) = DocumentAction.GetSettingByType(docType);
            if (details == null)
            {
                return newItemLine;
            }
            // Lines that are already transferred never accept changes.
            if (details.Transfer) return false;

            // When a setting is false, any difference in the matching values rejects the change;
            // if nothing differs, the change is accepted.
            if (amount == false)
                if (details.Amount != this.Amount)
                    return false;
            if (price == false)
                if (details.PriceUnit != this.PriceUnit ||
                    details.Price != this.Price) return false;
            return true;

        }

    }
}
