/*
 * Holds one business document (a header in Main, line Details, payment Receipts and an optional
 * Concat link) and carries it through data-contract deserialization, validation, loading and
 * saving. Once deserialization finishes, SetDefault fills line defaults, computes line prices and
 * expands item sub-lines. It then swaps Main for a receipt type when payments exist and derives
 * the price, VAT and discount totals into per-thread static sums. Validate gathers the results of
 * each part's own validation plus cross-checks of totals and the Concat link. Select parses a type
 * string and builds documents from database rows. The Create* methods each store their step's
 * result in Message, whose setter throws unless that text starts with "Create".
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Reflection;
using Log4NetGlobal;
using DB;
using DalApi.Document.Details;
using DalApi.Document.Main;
using DalApi.Document.Concat;
using DalApi.Document.Receipts;


namespace DalApi.Document.Doc
{
    /// <summary>
    /// Lets the data-contract serializer accept Credit instances where the Receipts list declares
    /// Receipt.
    /// </summary>
    [KnownType(typeof(DalApi.Document.Receipts.Credit))]
    [DataContract]
    public class Document : IValidatableObject
    {
        #region properties

        /// <summary>
        /// Backing field for Message, so the setter can store the value before checking it.
        /// </summary>
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                // The value is stored first and then checked. Text shorter than six characters, or
                // not beginning with "Create", raises DocumentException carrying that text, which
                // aborts the calling save step.
                if (Message.Length < 6 || Message.Substring(0, 6) != "Create")
                    throw new DocumentException(Message);
            }
        }

        /// <summary>
        /// Each thread gets its own copy of these totals. SetDefault fills them through GetSum and
        /// then overwrites sumVat, and they keep their last values on that thread until the next
        /// call.
        /// </summary>
        [ThreadStatic]
        public static double sumMustVat, sumExemptVat, sumVat;

        /// <summary>
        /// Select consults only the MainDocs entry: types outside that list produce an empty result
        /// rather than a query.
        /// </summary>
        private static Dictionary<string, List<DocTypeEnum>> DocTypeDic = new Dictionary<string, List<DocTypeEnum>>()
        {
            { nameof(MainDocs), new List<DocTypeEnum>() { DocTypeEnum.ORDER, DocTypeEnum.SHIPPING, DocTypeEnum.SHIPPING_SUPPLIER, DocTypeEnum.RETURN,
                                                            DocTypeEnum.PURCHASE_ORDER, DocTypeEnum.PRICE_OFFER}},
            { nameof(ReceiptDoc), new List<DocTypeEnum>() { DocTypeEnum.RECEIPT }},
            { nameof(ReceiptTax), new List<DocTypeEnum>() { DocTypeEnum.DEAL_INVOICE,
                                                            DocTypeEnum.TAX_INVOICE, DocTypeEnum.CONCENTRATION_INVOICE,
                                                            DocTypeEnum.TAX_RECEIPT_INVOICE,  DocTypeEnum.TAX_CREDIT_INVOICE,
                                                            DocTypeEnum.TAX_RECEIPT_INVOICE,  DocTypeEnum.TAX_CREDIT_INVOICE }},
        };

        /// <summary>
        /// ת?? ??? ???? ???? ?????? ??? ???? ?? ??? ??? ?????? ?????
        /// </summary>
        [DataMember]
        [Required]       
        public MainDocs Main { get; set; }

        /// <summary>
        /// ??? ??????? ?? ???? ????
        /// </summary>
        [DataMember]        
        public List<DocsDetails> Details { get; set; }

        /// <summary>
        /// ??? ??????? ?? ?? ??????
        /// </summary>
        [DataMember]        
        public List<Receipt> Receipts { get; set; }


        [DataMember]       
        public Concatenation Concat { get; set; }

        /// <summary>
        /// ????? ????? ??? ???? ????? ?Ң??? ???? ?? ??? ??? ?????? 
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // [OnDeserialized] runs after all members are populated, so every deserialized
            // document gets its defaults and totals here. An exception from SetDefault makes
            // deserialization itself fail.
            SetDefault();
        }

        #endregion

        #region ?Ң??? ???? ???? ?????? ??? ???? ?? ??? ??? ?????? 

        /// <summary>
        /// ?????? ??? ???? ??? ?? ??? ??? ?????? 
        /// ???? ??? ?? - ??? ??? ???, ???? ???? ?????? ??? ????? ??? ??? ??? ??? ????? ????, 
        ///             ???? ??? ?Ģ? ???? -  ???? ??? ???? ???? ?????, ???????? ???? ??- ?? ???? ???? ?????, 
        ///             ???? ??? - ???? ??? ???? ???? ?????, 
        ///             ???? ????? ??? ??????? ???? ????? ?????? ??? 
        /// </summary>
        public virtual void SetDefault()
        {
            try
            {
                Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
                bool hasPrice = false, hasDiscountPercent = false;
                if (Details != null)
                {                    
                    // Count is re-read on each pass because InsertRange grows the list, so
                    // inserted sub-lines are visited too and receive their own defaults and
                    // prices.
                    for (int i = 0; i < Details.Count; i++)
                    {
                        //???? QDAILY_GRP, QMONED, QISUR_EZ, QTAARICH
                        FillObject.ByDefualtWithParamsAttribute(Details[i],
                            new Dictionary<string, object>()
                            {
                                { "@DocType", (int)Main.DocType },
                                { "@ItemNo", Details[i].ItemNo },
                                { "@DocName", Main.DocTypeName }
                            });

                        // A null format index falls back to entry 0 of the format table.
                        Details[i].RoundAmountFormat = DocsDetails.format[(int)Details[i].tmpAmountFormat.GetValueOrDefault()];
                        Details[i].RoundSumFormat = DocsDetails.format[(int)Details[i].tmpSumFormat.GetValueOrDefault()];
                        //??? ?????? ??? ?????? ??? ??? ??? ?? ?????? ?????? ???? ???? ????? ??? 
                        //??? ?????? ???  ?? ????? ???????? ??? ?? ???? ?????? ?? ???? ???? ?????? ???????? 
                        Details[i].tmpPrice = Details[i].Price;
                        // The caller's price is kept in tmpPrice for Validate's comparison with
                        // PriceBeforeVat before it is replaced. Example: Amount 3, PriceUnit 10,
                        // DiscountPercent 20 gives 3*10*(100-20)/100 = 24.
                        Details[i].Price = (Details[i].Amount.Round(Details[i].RoundAmountFormat) * Details[i].PriceUnit.Round(Details[i].RoundSumFormat) * (100 - Details[i].DiscountPercent)) / 100;

                        //???? ??? ????? ?? ?? ??? ??? - ?????? ?????? ?????????? ???????
                        if (Main.DocNo == 0 && !string.IsNullOrEmpty(Details[i].ItemNo) && Details[i].ItemTree.GetValueOrDefault() != 0)
                        {
                            //???? ????? ?????????? QDAILY_GRP2
                            var newDetails = Details[i].AddSubDetails();
                            // Sub-lines are only generated for a new document (DocNo 0) and go
                            // directly after their parent line.
                            Details.InsertRange(i + 1, newDetails);
                        }
                    }
                }
                
                // Runs before the totals so the later Main references use the receipt-type header
                // when payments are present.
                ConvertToReceipt();

                // Splits line totals into VAT-liable, VAT-exempt and VAT amounts. VatPercent.Value
                // throws if the header has no VAT percent.
                DocumentAction.GetSum(Details, Main.VatPercent.Value, out sumMustVat, out sumExemptVat, out sumVat);
                // Records whether the caller supplied a price or a discount before Main.Price gets
                // filled in, because the rounding rule below depends on it.
                if (Main.Price != null)
                    hasPrice = true;
                if (Main.DiscountPercent != null)
                    hasDiscountPercent = true;

                //?????
                Main.Price = Main.Price == null ? (sumMustVat * (1 - Main.DiscountPercent.GetValueOrDefault() / 100.0) + sumExemptVat).Round(2) : Main.Price.GetValueOrDefault();
                //??? ??Ģ????? ????
                if (hasPrice)
                {
                    //vat
                    sumVat = (((Main.Price.GetValueOrDefault() - sumExemptVat) / (1 + Main.VatPercent.GetValueOrDefault() / 100.0)) * Main.VatPercent.GetValueOrDefault() / 100).Round(2);
                }
                else
                {
                    //??? ??????
                    sumVat = ((sumMustVat * (1 - Main.DiscountPercent.GetValueOrDefault() / 100.0)) * Main.VatPercent.GetValueOrDefault() / 100).Round(2);
                    // Without a supplied price, VAT is added on top. Example: must-VAT 100.4,
                    // exempt 50, VAT 17, no discount gives 150.4, VAT 17.07 and price 167.47. With
                    // IfRoundSumDoc 0, the next step rounds that to 167.
                    Main.Price = Main.Price + sumVat;
                }

                //??? ??????
                if (hasPrice || hasDiscountPercent) //???? ????? ??"? ?? ????? ??????
                    Main.Price = Main.Price.GetValueOrDefault().Round(2);
                else//???? ????? ??"? ????? ??????
                    Main.Price = Main.Price.GetValueOrDefault().Round(Main.IfRoundSumDoc.GetValueOrDefault() == 0 ? 0 : 2);

                //vat
                sumVat = ((((Main.Price.GetValueOrDefault() - sumExemptVat) / (1 + Main.VatPercent.GetValueOrDefault() / 100.0)) * Main.VatPercent.GetValueOrDefault() / 100)).Round(2);


                // A zero price is stored as null, which also makes Validate skip its payment-sum
                // check.
                if (Main.Price.GetValueOrDefault() == 0)
                    Main.Price = null;

                // With no VAT-liable lines there is no VAT, whatever the formula above produced.
                if (sumMustVat == 0)
                    sumVat = 0;

                // Any gap between the final price and the undiscounted total is absorbed into
                // DiscountSum. In the example, 167 - (50 + 100.4 + 17) = -0.4, so DiscountSum
                // rises by 0.4.
                Main.DiscountSum = Main.DiscountSum - (Main.Price.GetValueOrDefault() - (sumExemptVat + sumMustVat + sumVat)).Round(2);

                // A percent is derived only when the caller gave none. With DiscountSum starting
                // at 0, the example gives 0.4*100/100.4, rounded to 0.4.
                if (Main.DiscountPercent == null && sumMustVat != 0)
                    Main.DiscountPercent = ((Main.DiscountSum * 100) / sumMustVat).Round(2);
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // Rethrows after logging, so a failure here stops deserialization.
                throw;
            }
        }

        /// <summary>
        /// With payments present, Main is rebuilt as ReceiptTax when lines exist or as ReceiptDoc
        /// otherwise. The new object is constructed from the current header, and the Receipts are
        /// attached to it.
        /// </summary>
        public void ConvertToReceipt()
        {
            try
            {
                // A null Receipts list makes the comparison false, so Main stays unchanged.
                if (Receipts?.Count() > 0)
                {
                    var newDoc = Details?.Count() > 0 ? new ReceiptTax(Main) : new ReceiptDoc(Main);
                    newDoc.Receipts = Receipts;
                    Main = newDoc;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Because Main is assigned last, a failure leaves
                // the old header in place.
                Log.Error(Log.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Collects validation results from the header, each line, each payment and Concat, then
        /// adds checks across them. Any exception comes back as a single result instead of being
        /// thrown.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationcontext)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                List<ValidationResult> res = new List<ValidationResult>();

                //Main.??????? ?????? ???? ??? ???? ????? ?????
                res.AddRange(Main.Validate(new ValidationContext(Main)));

                // ??? ?????? ????
                //???? ?????? ??? ???? ???
                Details?.ForEach(item => res.AddRange(item.Validate(new ValidationContext(item))));

                //???? ??? ???? üط
                Receipts?.ForEach(item => res.AddRange(item.Validate(new ValidationContext(item))));

                //???? ?????? ???? ???? ???? ?? ????
                if (Concat != null)
                    res.AddRange(Concat.Validate(new ValidationContext(Concat)));

                // Sums the caller's original line prices (tmpPrice), rounding to 3 and then 2
                // decimals. The result is null only when Details is null, which skips the check.
                double? sumDetails = Details?.Sum(d => d.tmpPrice).Round(3).Round(2);
                if (sumDetails != null && Main.PriceBeforeVat.GetValueOrDefault().Round(2) != sumDetails)
                    res.Add(new ValidationResult($"PriceBeforeVat is not valid"));

                // A zero total is accepted only when at least one line names an item.
                if (sumDetails == 0)
                {
                    bool hasItemNo = false;
                    foreach (DocsDetails det in Details)
                    {
                        if (!string.IsNullOrEmpty(det.ItemNo))
                        {
                            hasItemNo = true;
                            break;
                        }
                    }
                    if (!hasItemNo)
                        res.Add(new ValidationResult($"Amount is required"));
                }
                
                //???? ???? ??? ???? ?? ??????? Ū???
                double? sumReceipts = Receipts?.Sum(r => r.Sum)?.Round(2);
                // Payments must equal the header price exactly after rounding. The check is
                // skipped when either side is null.
                if (sumReceipts != null && Main.Price != null && sumReceipts != Main.Price)
                    res.Add(new ValidationResult($"Sum payments is not match"));

                // The header's edit rule receives the whole document.
                if (!Main.OnIsEdit(this))
                    res.Add(new ValidationResult($"Edit document is not valid"));


                // Drops null entries the part validators may have added. The Concat checks below
                // add after this step.
                res.RemoveAll(a => a == null);

                // A Concat customer number of 0 is not compared.
                if (Concat != null)
                {
                    //???????? ?????? ??? ???? ????                    
                    if (Main.CustomerNo != Concat.CustomerNo && Concat.CustomerNo != 0)
                        res.Add(new ValidationResult($"{Concat.DocNo} CustomerNo is diffrent"));

                    if (!Concat.CheckDetails(Details))
                        res.Add(new ValidationResult($"{Concat.DocNo} Details are diffrent"));
                }

                return res;

            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                // The exception message becomes the only validation result.
                return new List<ValidationResult> { new ValidationResult(ex.Message) };
            }
        }


        #endregion
        #region ???ҧ?? ???? ?Ģ???? ?? ?? ?????? ?????? ?? ??? ?????

        /// <summary>
        /// ???ҧ?? ???? ???? ???? ???? ê? ???????
        /// </summary>
        /// <param name="docTypeStr"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="docNo"></param>
        /// <param name="pageNo"></param>
        /// <returns></returns>
        public static List<Document> Select(string docTypeStr,
                                        DateTime fromDate, DateTime toDate,
                                        double docNo, int pageNo)
        {

            try
            {

                Log.Info(Log.GetCurrentMethod());

                var docs = new List<Document>();

                DocTypeEnum docType;
                string serialNo = "S01";
                // The string splits on the letter s, in either case. For example "7S2" gives
                // number 7 and serial "S2", provided 7 is a defined DocTypeEnum value. Without an
                // s, the serial stays "S01".
                string[] strArray = Regex.Split(docTypeStr, "(?i)s");
                if (int.TryParse(strArray[0], out int doc))
                {
                    if (Enum.IsDefined(typeof(DocTypeEnum), doc))
                        docType = (DocTypeEnum)doc;
                    else
                        throw new Exception("DocType is not valid");
                }
                else
                    throw new Exception("DocType is not valid");
                if (strArray.Length > 1)
                    serialNo = "S" + strArray[1];

                // The type name is looked up in the database, and a failed lookup raises "DocType
                // is not valid".
                string docTypeName = GetDocTypeName(docType, serialNo);

                // A missing end date, or one not after the start date, is replaced by the current
                // time.
                if (toDate == default(DateTime) || toDate <= fromDate)
                    toDate = DateTime.Now;

                string FD = fromDate.ToString("yyyy - MM - dd");
                string LD = toDate.ToString("yyyy - MM - dd");

                if (DocTypeDic.TryGetValue(nameof(MainDocs), out List<DocTypeEnum> sourceDocTypeList)
                    && sourceDocTypeList.Contains(docType))
                {
                    var mainDocList = MainDocs.Select(docTypeName, GlobalSetting.Year, FD, LD, docNo);
                    // Pages hold 100 documents and are counted from 0; paging applies only when no
                    // document number is given. Example: page 2 starts at 200, so a list of 250
                    // yields items 200 to 249, while a list of 200 returns empty.
                    int start = pageNo * 100;
                    if (mainDocList.Count == 0 ||
                        (docNo == 0 && !(start < mainDocList.Count)))
                        return docs;

                    if (docNo == 0 && start < mainDocList.Count)
                        mainDocList = mainDocList.Skip(start).Take(100).ToList();
                    Log.Info(Log.GetCurrentMethod() + $" - FirstDocNo - {mainDocList[0].DocNo}, LastDocNo - {mainDocList[mainDocList.Count - 1].DocNo}");

                    // Custom fields and lines are loaded once for the whole type, and AddList then
                    // assigns each document its share.
                    var ListOfFormFields = SelectCustomField("CustomFieldsMain", "Form", CustomFieldTypeEnum.CAPTION, docTypeName);
                    var ListOfPrintFields = SelectCustomField("CustomFieldsMain", "Print", CustomFieldTypeEnum.PRINT, docTypeName);
                    var ListOfCardFields = SelectCustomField("CustomFieldsMain", "Card", CustomFieldTypeEnum.CARD, docTypeName);
                    var ListOfDetails = DocsDetails.Select(docTypeName, GlobalSetting.Year);
                    var ListOfDetailsCustomFields = SelectCustomField("CustomFieldsDetails", "", CustomFieldTypeEnum.DETAIL, docTypeName);

                    for (int k = 0; k < mainDocList.Count; k++)
                    {
                        // Documents built here are not deserialized, so SetDefault does not run on
                        // them.
                        var documentDto = new Document();
                        mainDocList[k].AddList(documentDto, mainDocList[k], ListOfFormFields, ListOfPrintFields, ListOfCardFields, ListOfDetails, ListOfDetailsCustomFields);
                        docs.Add(documentDto);
                    }
                }
                return docs;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// ???? ???? ???? ?? ?????? ????? ??? ?????????
        /// </summary>
        /// <param name="queryName"></param>
        /// <param name="prefix"></param>
        /// <param name="customFieldType"></param>
        /// <param name="docTypeName"></param>
        /// <returns></returns>
        public static List<CustomFields> SelectCustomField(string queryName, string prefix, CustomFieldTypeEnum customFieldType, string docTypeName)
        {
            Log.Info(Log.GetCurrentMethod() + $" - queryName - {queryName}, prefix - {prefix}, customFieldType - {customFieldType}, docTypeName - {docTypeName}");
            // The query parameters are passed in this order: field type as int, type name, then
            // year.
            var array = new object[]
            {
                        (int)customFieldType,
                        docTypeName,
                        GlobalSetting.Year
            };
            var listOfFields = CustomFieldList.FillList(queryName, prefix, array);
            Log.Info(Log.GetCurrentMethod() + $" - {listOfFields.Count}");
            return listOfFields;
        }

        static string GetDocTypeName(DocTypeEnum docType, string serialNo)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod() +$" - docType - {docType}, serialNo - {serialNo}");
                string docTypeName;
                // Looks up the type name by type number and serial. Any exception, including one
                // from the lookup itself, is logged and replaced by the same "DocType is not
                // valid" message.
                using (IDataLayer dl = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    dl.Sql = "SELECT MismahID FROM HgdarotMismah WHERE MismahIDNumber = @DocType AND SidraNumber = @SerialNo";
                    dl.AddParameters((int)docType, serialNo);                    
                    docTypeName = dl.ExecuteScalar().ToString();
                }
                if (docTypeName == null)
                    throw new Exception("docType is not valid");

                Log.Info(Log.GetCurrentMethod() + $" - docTypeName - {docTypeName}");
                return docTypeName;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                throw new Exception("DocType is not valid");
            }
        }

        #endregion

        #region Dictionary of properties len
        /// <summary>
        /// Maps property names to character lengths.
        /// </summary>
        public static Dictionary<string, int> PropLen = new Dictionary<string, int>() {
            { "ZipCode",            7 },
            { "CustomerZipCode",    7},

            { "ID",                 9 },
            { "CustomerID",         9},

            { "FreeLbl",            10},
            { "ItemNo",             12},
            { "Phone1",             12},
            { "Phone2",             12},
            { "FaxNo",              12},
            { "CustomerPhone",      12},
            { "Account",            12},

            { "Country",            15},
            { "Phone3",             15},

            { "Street",             20},
            { "City",               20},
            { "CustomerStreet",     20},
            { "CustomerCity",       20},
            { "SortingNumber",      20},
            { "DocTypeName",        20},

            { "CardName",           25},
            { "StreetToSend",       25},
            { "ProduceName",        25},
            { "FreeTxt",            25},
            { "DeliveryTo",         25},
            { "CustomerName",       25},

            { "CreditNo",           50},
            { "Remark",             90},

            { "ItemName",           100},
            { "Email",              150},
            { "AttachmentPath",     255 }

        };
        #endregion

        #region Save document
        /// <summary>
        /// ?????? ???? ???
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public string CreateMain(dynamic doc)
        {
            // The header insert receives the lines too. A result not starting with "Create" throws
            // in the setter, so custom fields are never inserted after a failed header insert.
            Message = Main.Insert(doc, Details);
            Message = Main.InsertCustomFld(doc);
            return Message;
        }

        /// <summary>
        /// ?????? ?????? ???
        /// </summary>
        /// <returns></returns>
        public string CreateDetails(dynamic doc)
        {
            try
            {
                // Returns text that satisfies the Message rule, so a document with no lines passes
                // this step.
                if (Details == null)
                    return "Create";
                foreach (DocsDetails item in Details)
                {
                    try
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        // Numbers lines from 1 by list position. Each line's custom fields are
                        // inserted before the line itself.
                        item.LineNo = Details.IndexOf(item) + 1;
                        //??????,???? ???
                        Message = item.InsertCustomFld(doc);

                        //????? ??? ??? ?????
                        Message = item.Insert(doc, Main);
                    }
                    catch (Exception ex)
                    {
                        // Logs the last step's text and rethrows, so the outer handler logs the
                        // same failure again.
                        Log.Error(Log.GetCurrentMethod() + " - " + Message, ex);
                        throw;
                    }
                }
                // Returns the last line's result. When every entry is null, Message keeps whatever
                // the earlier step left.
                return Message;
            }
            catch(Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                throw;
            }
        }

        /// <summary>
        /// ?????? ??????? ?????
        /// </summary>
        /// <returns></returns>
        public string CreatePayments(dynamic doc)
        {
            try
            {
                // Payments are written only when the header is a ReceiptDoc or a type derived
                // directly from it.
                if (Main.GetType() == typeof(ReceiptDoc) || Main.GetType().BaseType == typeof(ReceiptDoc))
                {
                    // Items whose runtime type is exactly Receipt are skipped, so only subclass
                    // instances such as Credit are inserted, numbered from 1 in the filtered
                    // order.
                    var receipts = Receipts.Where(a => a.GetType() != typeof(Receipt)).ToArray();

                    if (receipts != null)
                        for (int i = 0; i < receipts.Length; i++)
                        {
                            receipts[i].LineNo = i + 1;
                            Message = receipts[i].Insert(doc, (ReceiptDoc)Main);
                        }
                }
                // For non-receipt headers Message is returned unchanged.
                return Message;
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                throw;
            }
        }

        /// <summary>
        /// ?????? ?????? ????? ???
        /// </summary>
        /// <returns></returns>
        public string CreateSummry(dynamic doc)
        {
            // The closing step's result goes through the same "Create" prefix check as the other
            // save steps.
            Message = Main.CreateEnd(doc);

            return Message;
        }

        public void Close(dynamic doc)
        {
            doc = null;
        }

        #endregion
    }
}
