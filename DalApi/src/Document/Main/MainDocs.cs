/*
 * Builds and persists a document header. After deserialization, SetDefault fills defaults from
 * attributes, using the integer DocType and CustomerNo as query parameters. It also parses the
 * document date, looks up the inventory flag and tags the three custom field lists by kind. Insert
 * sends the header through the dynamic engine's Create_Main_Doc, InsertCustomFld writes the custom
 * field lists, and CreateEnd calls Create_End_doc. Each of these passes DocNo == 0 as the
 * create-versus-update flag. AddList rebuilds one Document from flat lists holding rows of many
 * documents, matching on DocNo and line number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using DalApi.Att;
using DalApi.Document.Doc;
using DalApi.Document.Details;
using Log4NetGlobal;

namespace DalApi.Document.Main {
    /// <summary>
    /// Tags which list a custom field belongs to: SetDefault and AddList give the header lists
    /// CAPTION, PRINT and CARD, and each detail line's list gets DETAIL.
    /// </summary>
    public enum CustomFieldTypeEnum {
        DETAIL = 1,
        CAPTION = 2,
        PRINT = 3,
        CARD = 4
    }

    /// <summary>
    /// MainDocs carries the same SpNo, SpZCloseNo, CarNo, WorkNo and DeliveryTo properties as these
    /// interfaces and passes them to Create_Main_Doc, though it does not declare them.
    /// </summary>
    public interface ISalePoint {
        long SpNo { get; set; }
        long SpZCloseNo { get; set; }

        string Insert(object syveRix);
    }

    public interface IShipping {
        long DriverNo { get; set; }
        string DeliveryTo { get; set; }

        string Insert(object syveRix);
    }

    public interface IGarage {
        string CarNo { get; set; }
        long WorkNo { get; set; }

        string Insert(object syveRix);
    }

    public interface IMainDocs {
        string InsertCustomFld(object syveRix);

        string Insert(object syveRix, List<DocsDetails> details);

        string CreateEnd(object syveRix);
    }

    public interface IExtention {
        string Insert(object syveRix);
    }

    /// <summary>
    /// The header of a document: read from a request (defaults filled on deserialization), handed to
    /// the accounting engine, or read back from MainMismah.
    /// </summary>
    [DataContract]
    public class MainDocs : IMainDocs
    {
        [DataMember, Required]
        public DocTypeEnum DocType { get; set; }

        /// <summary>
        /// Looked up in HgdarotMismah with the enum's integer value, e.g. DocType SHIPPING queries
        /// MismahIDNumber = 200 in row S01.
        /// </summary>
        [DataMember, DefaultValueDB("HgdarotMismah", "MismahID", "MismahIDNumber = @DocType AND SidraNumber = 'S01'")]
        public string DocTypeName { get; set; }

        [DataMember]
        public double DocNo { get; set; }

        [DataMember]
        public string DocDate { get; set; }

        /// <summary>
        /// Not serialized; SetDefault derives it from DocDate.
        /// </summary>
        public DateTime? DocDateAfterParse { get; set; }

        [DataMember]
        public DateTime? DeliveryDate { get; set; }

        [DataMember]
        public DateTime? ProductionDate { get; set; }

        [DataMember, CheckExist("Card", "CardNumber", 0, IgnoreDefault = false)]
        public double CustomerNo { get; set; }

        [DataMember, DefaultValueDB("Card", "CardName", "CardNumber=@CustomerNo")]
        public string CustomerName { get; set; }

        /// <summary>
        /// Not a DataMember, so a request cannot set it; it only gets the Card name from the
        /// default lookup.
        /// </summary>
        [DefaultValueDB("Card", "CardName", "CardNumber=@CustomerNo")]
        public string OriginalCustomerName { get; set; }

        [DataMember, DefaultValueDB("Card", "street", "CardNumber=@CustomerNo")]
        public string CustomerStreet { get; set; }

        [DataMember, DefaultValueDB("Card", "City", "CardNumber=@CustomerNo")]
        public string CustomerCity { get; set; }

        [DataMember, DefaultValueDB("Card", "Mikud", "CardNumber=@CustomerNo")]
        public string CustomerZipCode { get; set; }

        [DataMember, DefaultValueDB("Card", "Tel1", "CardNumber=@CustomerNo")]
        public string CustomerPhone { get; set; }

        [DataMember]
        public string IdentityCard { get; set; }

        [DataMember, DefaultValueDB("Maam", "MaamAhuz")]
        public double? VatPercent { get; set; }

        [DataMember]
        public double? DiscountPercent { get; set; }

        [DataMember]
        public double DiscountSum { get; set; }

        [DataMember]
        public double? PriceBeforeVat { get; set; }

        [DataMember]
        public double? Price { get; set; }

        /// <summary>
        /// Comes from the same HgdarotMismah row as DocTypeName and is not serialized.
        /// </summary>
        [DefaultValueDB("HgdarotMismah", "RoundSumDoc", "MismahIDNumber = @DocType AND SidraNumber = 'S01'")]
        public byte? IfRoundSumDoc { get; set; }

        /// <summary>
        /// Insert overrides this with the first detail line's warehouse when one is present.
        /// </summary>
        [DataMember, CustomDefaultValue("@WareHouse"), CheckExist("ShivukWareHouse", "CardNumber", 1)]
        public int? Warehouse { get; set; }

        [DataMember, CustomDefaultValue(typeof(Currency), "@New")]
        public Currency Currency { get; set; }

        [DataMember, DefaultValue(StatusDocEnum.ORIGINAL)]
        public StatusDocEnum? Status { get; set; }

        [DataMember]
        public int Agent { get; set; }

        [DataMember]
        public double ManualNo { get; set; }

        [DataMember]
        public string TrackNo { get; set; }

        [DataMember]
        public string SortingNo { get; set; }

        [DataMember]
        public string ProduceName { get; set; }

        [DataMember]
        public string Remark { get; set; }

        [DataMember]
        public string FreeLbl { get; set; }

        [DataMember]
        public string FreeTxt { get; set; }

        [DataMember]
        public string DeliveryTo { get; set; }

        [DataMember]
        public string AccountNo { get; set; }

        [DataMember]
        public string AttachmentPath { get; set; }

        [DataMember, CustomDefaultValue(typeof(CustomFieldList), "@New")]
        public CustomFieldList FormFields { get; set; }

        [DataMember, CustomDefaultValue(typeof(CustomFieldList), "@New")]
        public CustomFieldList PrintFields { get; set; }

        [DataMember, CustomDefaultValue(typeof(CustomFieldList), "@New")]
        public CustomFieldList CardFields { get; set; }

        /// <summary>
        /// These properties are not DataMembers, so they stay at their type defaults after
        /// deserialization until code sets them.
        /// </summary>
        public long SpNo { get; set; }

        public long SpZCloseNo { get; set; }

        public string CarNo { get; set; }

        public long WorkNo { get; set; }

        public bool Inventory { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>
        /// Holds the engine's reply from the last Insert.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Runs after all members are read, so SetDefault sees the request's DocType and CustomerNo
        /// when it fills defaults.
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            SetDefault();
        }

        public virtual void SetDefault()
        {
            Log.Info(Log.GetCurrentMethod());
            // DocType is passed as its integer value because the HgdarotMismah conditions compare
            // it with MismahIDNumber.
            FillObject.FillByDefualtAttribute(this, new Dictionary<string, object>() { { "@DocType", (int)DocType }, { "@CustomerNo", CustomerNo } });
            // An already set value is kept; otherwise DocDate is parsed, and a null or unparseable
            // DocDate such as "abc" becomes today at midnight.
            DocDateAfterParse = DocDateAfterParse ?? (DateTime.TryParse(DocDate, out DateTime date) ? date : DateTime.Now.Date);
            // A missing setting for the type yields false because of the null-conditional
            // comparison with true.
            Inventory = DocumentAction.GetDocSetting("MismahIDNumber", (int)DocType)?.IsInventory == true;
            // Relies on the "@New" defaults above having created the three lists; a null list
            // would throw here.
            FormFields.Type = CustomFieldTypeEnum.CAPTION;
            PrintFields.Type = CustomFieldTypeEnum.PRINT;
            CardFields.Type = CustomFieldTypeEnum.CARD;
        }

        /// <summary>
        /// Runs attribute validation on every public property and collects all failures into one
        /// list instead of stopping at the first.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            Log.Info(Log.GetCurrentMethod());
            var results = new List<ValidationResult>();
            foreach (var prop in GetType().GetProperties())
                Validator.TryValidateProperty(prop.GetValue(this), new ValidationContext(this) { MemberName = prop.Name }, results);
            return results;
        }

        /// <summary>
        /// An unsaved header (DocNo 0) is always editable; a saved one defers to
        /// DocumentAction.ValidationChange.
        /// </summary>
        public bool OnIsEdit(Doc.Document doc)
        {
            return DocNo == 0 || DocumentAction.ValidationChange(doc);
        }

        /// <summary>
        /// A changed header is allowed unless its type forbids changing the customer or the price.
        /// </summary>
        internal bool CheckChange(MainDocs before)
        {
            // Only the customer and price flags matter here; a false flag forbids changing that
            // field, e.g. customer false with CustomerNo 5 before and 7 now returns false.
            var (amount, price, date, customer) = DocumentAction.GetSettingByType(DocType);
            if (!customer && before.CustomerNo != CustomerNo)
                return false;
            // Price is nullable, so null before and 0 now counts as a change.
            if (!price && before.Price != Price)
                return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            return DocumentAction.Equals(this, obj);
        }

        /// <summary>
        /// A constant hash keeps hashing consistent with DocumentAction.Equals whatever it
        /// compares, but hash sets and dictionaries of headers fall back to linear scans.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// The base header reports zero for any type; Insert asks for Credit, Cheque and Receipt
        /// sums, which an override may supply.
        /// </summary>
        public virtual double GetSumByType(System.Type type)
        {
            return 0;
        }

        public static MainDocs Fill(double docNo, string docType, int year)
        {
            return FillObject.FromDB<MainDocs>(docType, year, docNo);
        }

        public static List<MainDocs> Select(string docTypeName, int year, string fromDate, string toDate, double docNo)
        {
            return FillObject.FromDBList<MainDocs>("GetMainDocs", "", docTypeName, year, fromDate, toDate, docNo, docNo);
        }

        public virtual void AddList(Doc.Document doc, MainDocs main, List<CustomFields> customField, List<CustomFields> customFieldPrint, List<CustomFields> customFieldCard, List<DocsDetails> detailsList, List<CustomFields> addFldList)
        {
            main.FormFields = Of(customField, main.DocNo, 0, CustomFieldTypeEnum.CAPTION);
            main.PrintFields = Of(customFieldPrint, main.DocNo, 0, CustomFieldTypeEnum.PRINT);
            main.CardFields = Of(customFieldCard, main.DocNo, 0, CustomFieldTypeEnum.CARD);
            doc.Main = main;
            doc.Details = detailsList.Where(d => d.DocNo == main.DocNo).ToList();
            doc.Details.ForEach(d => d.AddFld = Of(addFldList, main.DocNo, d.LineNo, CustomFieldTypeEnum.DETAIL));
        }

        /// <summary>
        /// Always returns a new list, empty when nothing matches, with Type set so its Insert knows
        /// which kind it writes.
        /// </summary>
        static CustomFieldList Of(List<CustomFields> fields, double docNo, int lineNo, CustomFieldTypeEnum type)
        {
            var list = new CustomFieldList() { Type = type };
            list.AddRange(fields.Where(f => f.DocNo == docNo && f.LineNo == lineNo));
            return list;
        }

        public virtual string Insert(dynamic syveRix, List<DocsDetails> details)
        {
            Log.Info(Log.GetCurrentMethod());
            // Null details, an empty list or a null warehouse on the first line leave the current
            // Warehouse unchanged.
            Warehouse = details?.FirstOrDefault()?.Warehouse ?? Warehouse;
            // Null dates pass as null and present ones as dd/MM/yy; the VAT totals come from
            // static Document fields, not this header. Currency names are indexed by Type - 1, so
            // SHEKEL (1) takes Name[0] and DOLAR (2) takes Name[1].
            return Message = syveRix.Create_Main_Doc(DocNo == 0 ? 0 : 1, 1, DocTypeName, CustomerNo.ToString(), CustomerName, DocDateAfterParse?.ToString("dd/MM/yy"), DeliveryDate?.ToString("dd/MM/yy"), ProduceName, SortingNo, CustomerStreet, CustomerCity, CustomerZipCode, CustomerPhone, 0, VatPercent, DiscountSum, Doc.Document.sumMustVat, Doc.Document.sumExemptVat, Doc.Document.sumVat, Price, ManualNo, 0, TrackNo, Agent, "", Remark, "", "", FreeLbl, FreeTxt, "", "", DeliveryTo, Warehouse, ProductionDate?.Year, Convert.ToInt32(IsLocked), (int)Currency.Type, Currency.Gate, Doc.Currency.Name[(int)Currency.Type - 1], 0, 0, 0, 0, AccountNo,
                GetSumByType(typeof(Receipts.Credit)), GetSumByType(typeof(Receipts.Cheque)), GetSumByType(typeof(Receipts.Receipt)), AttachmentPath, 0, 0, 0, 0, 0, 0, DateTime.Now.ToString("HH:mm:ss"), SpNo, SpZCloseNo, CarNo, WorkNo);
        }

        public virtual string InsertCustomFld(dynamic syveRix)
        {
            // Returns "Create" when every list is null or empty; with several non-empty lists,
            // only the last list's reply is returned.
            string message = "Create";
            foreach (var list in new[] { FormFields, PrintFields, CardFields })
                if (list?.Count > 0)
                    message = list.Insert(syveRix, 0);
            return message;
        }

        public virtual string CreateEnd(dynamic syveRix)
        {
            // A ManualNo above zero is passed as flag 1, otherwise 0.
            return syveRix.Create_End_doc(DocNo == 0 ? 0 : 1, DocNo, 0, 0, 0, ManualNo > 0 ? 1 : 0, 0, 1, 0, false, 0, "", IdentityCard);
        }
    }
}
