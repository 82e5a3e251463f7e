/*
 * Handles a combined tax invoice and receipt document. Validate runs the base checks, requires the
 * tax-receipt-invoice type and, for one generic customer name above a net amount of 5000, requires
 * a valid identity card number. ValidateIdentityCard normalizes the number in place with AddZeros,
 * then checks its digits with CheckIdentityCard. Select loads a row for the global year, and
 * Insert followed by CreateEnd pass the header and closing fields to the dynamic creator object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;
using DalApi.Document.Doc;
using DalApi.Document.Details;
using DB;
using Log4NetGlobal;
using static DalApi.Document.Doc.Document;
using static DalApi.Document.Main.ReceiptDoc;

namespace DalApi.Document.Main
{
    [DataContract]
    public class ReceiptTax : ReceiptDoc
    {
        public ReceiptTax() { }
        public ReceiptTax(MainDocs main) : base(main) { }

        #region Validate
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            Log.Info(Log.GetCurrentMethod());
            var errors = new List<ValidationResult>();

            errors.AddRange(base.Validate(validationContext));
            // Errors from the base are kept, so one call returns every failure together.
            if (DocType != DocTypeEnum.TAX_RECEIPT_INVOICE) errors.Add(new ValidationResult("Document Type Not Valid"));

            // The identity check runs only when all three conditions hold, and it may rewrite
            // IdentityCard as a side effect.
            if (OriginalCustomerName != null && OriginalCustomerName.Contains("לקוחות שונים") && PriceBeforeVat > 5000 && !ValidateIdentityCard()) errors.Add(new ValidationResult("Main.IdentityCard is not valid"));

            // Entries that are null, which can come from the base list, are dropped so callers see
            // only real errors.
            errors.RemoveAll((a) => a == null);
            return errors;
        }
        public bool ValidateIdentityCard()
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                // A number shorter than two characters throws here and ends in the catch, which
                // returns false; null or non-numeric input also returns false.
                if (IdentityCard.Substring(0, 2) == "..") return false;
                IdentityCard = IdentityCard.Replace(".", "");
                if (int.Parse(IdentityCard) == 0) return false;
                if (IdentityCard == "999999999") return true;
                // Returns true only when the stripped number had exactly 8 digits before it was
                // padded to 9.
                bool idDigits = AddZeros();
                int sum = CheckIdentityCard();
                // If a padded 8-digit number fails, the added zero is removed and the sum is taken
                // again over the 8 digits.
                if (sum % 10 != 0 && idDigits)
                {
                    IdentityCard = IdentityCard.Substring(1);
                    sum = CheckIdentityCard();
                }
                if (IdentityCard.Length < 9)
                {
                    // Appends the check digit that rounds the sum up to a multiple of 10, for
                    // example sum 23 gives 7 and a total of 30, so this branch always passes.
                    int res = sum % 10 > 0 ? 10 - sum % 10 : sum % 10;
                    IdentityCard += res;
                    sum += res;
                }
                if (sum % 10 == 0)
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return false;
            }
        }
        public bool AddZeros()
        {
            bool res = false;
            if (IdentityCard.Length == 8)
            {
                res = true;
                IdentityCard = "0" + IdentityCard;
            }
            // Pads shorter input with leading zeros to 8 digits; input with more than 8 digits is
            // left unchanged.
            for (int i = IdentityCard.Length; IdentityCard.Length < 8; i++)
            {
                IdentityCard = "0" + IdentityCard;
            }
            return res;
        }
        public int CheckIdentityCard()
        {
            int sum = 0;
            int num;
            for (int i = 0; i < IdentityCard.Length; i++)
            {
                num = int.Parse(IdentityCard.Substring(i, 1));
                // Doubles the digits in the second, fourth and later positions, and subtracts 9
                // from any result above 9, for example 7 becomes 14 and then 5.
                num = ((i + 1) % 2 == 0) ? 2 * num : num;
                num = (num > 9) ? num - 9 : num;
                sum += num;
            }
            return sum;
        }
        #endregion

        public static MainDocs Select(string docType, double docNo)
        {
            // The key is the document type, the global year setting and the document number, in
            // that order.
            return FillObject.FromDB<MainDocs>(new object[] { docType, GlobalSetting.Year, docNo });
        }
        public override void AddList(DalApi.Document.Doc.Document doc, MainDocs main, List<CustomFields> customField, List<CustomFields> customFieldPrint, List<CustomFields> customFieldCard, List<DalApi.Document.Details.DocsDetails> detailsList, List<CustomFields> addFldList)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                base.AddList(doc, main, customField, customFieldPrint, customFieldCard, detailsList, addFldList);
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
            }
        }
        public override string Insert(dynamic syveRix, List<DalApi.Document.Details.DocsDetails> details)
        {
            Log.Info(Log.GetCurrentMethod());
            // Requires at least one detail row; the header takes its warehouse from the first one.
            Warehouse = details[0].Warehouse;
            // The first argument is 0 for a new document and 1 for an existing one. The currency
            // name is indexed by Type minus 1, so currency types start at 1.
            return Message = syveRix.Create_Main_Doc(DocNo == 0 ? 0 : 1, 1, DocTypeName, CustomerNo.ToString(), CustomerName, DocDateAfterParse?.ToString("dd/MM/yy"), DeliveryDate?.ToString("dd/MM/yy"), ProduceName, SortingNo, CustomerStreet, CustomerCity, CustomerZipCode, CustomerPhone, 0, VatPercent, DiscountSum, DalApi.Document.Doc.Document.sumMustVat, DalApi.Document.Doc.Document.sumExemptVat, DalApi.Document.Doc.Document.sumVat, Price, ManualNo, 0, TrackNo, Agent, "", Remark, "", "", FreeLbl, FreeTxt, "", "", DeliveryTo, Warehouse, ProductionDate?.Year, Convert.ToInt32(IsLocked), (int)Currency.Type, Currency.Gate, Doc.Currency.Name[(int)Currency.Type - 1], 0, 0, 0, 0, AccountNo,
                GetSumByType(typeof(Receipts.Credit)), GetSumByType(typeof(Receipts.Cheque)), GetSumByType(typeof(Receipts.Receipt)), AttachmentPath, 0, 0, 0, 0, 0, 0, DateTime.Now.ToString("HH:mm:ss"), SpNo, SpZCloseNo, CarNo, WorkNo);
        }
        public override string CreateEnd(dynamic syveRix)
        {
            // Passes 1 when a manual number is set, and sends the identity card after
            // ValidateIdentityCard may have normalized it.
            return syveRix.Create_End_doc(DocNo == 0 ? 0 : 1, DocNo, 0, 0, 0, ManualNo > 0 ? 1 : 0, 0, 1, 0, false, 0, "", IdentityCard);
        }
    }
}
