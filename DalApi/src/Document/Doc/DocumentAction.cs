/*
 * Saves, closes, validates and totals documents through static helpers. Create hands an opened
 * handle through the main, payment, detail and summary steps and always closes it. Close locks an
 * order or price offer and marks it for transfer. ValidationChange compares an edited document
 * with its stored copy using LoadDocument, GetSettingByType and the item comparisons. Setting
 * lookups and VAT sums support these flows.
 */
using DB;
using Log4NetGlobal;
using System;
using System.Collections.Generic;
using System.Linq;
using static DB.GlobalSetting;
using DalApi.Document.Main;

namespace DalApi.Document.Doc
{
    public static class DocumentAction
    {
        public static int Create(Document document)
        {
            // Each step overwrites message, so only the summary step's text is parsed and logged
            // on success.
            string message = "";
            dynamic doc = null;
            try
            {
                doc = SyveRix.BeginShowGlobal();
                SyveRix.DocParameters(doc, document.Main);
                message = document.CreateMain(doc);
                message = document.CreatePayments(doc);
                message = document.CreateDetails(doc);
                message = document.CreateSummry(doc);
                // The first run of digits in the message becomes the result, e.g. "Saved 1234"
                // gives 1234; with no digits, Convert.ToInt32("") throws and the catch returns 0.
                return Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(message, @"\d+").Value);
            }
            catch (DocumentException e)
            {
                message = e.Message;
                Log.Error($"{Log.GetCurrentMethod()} - {message}", e);
                return 0;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Log.Error($"{Log.GetCurrentMethod()} - {message}", ex);
                return 0;
            }
            finally
            {
                // This runs after either return, so the handle is closed even on failure, and the
                // log then carries the error text instead.
                if (doc != null)
                    document.Close(doc);
                Log.Info($"{message} - {document.Main.DocType} - {document.Main.DocDateAfterParse.GetValueOrDefault().ToLongDateString()} - {CheckAccess.GetCurrentUser()}");
            }
        }

        public static bool Close(long docNo, string docType, int year)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                // Only orders and price offers can be closed; any other type returns false without
                // touching the database.
                var serialNo = GetDocSetting("MismahID", docType).SerialNo;
                if (serialNo != (int)DocTypeEnum.ORDER && serialNo != (int)DocTypeEnum.PRICE_OFFER)
                    return false;

                using (var conn = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    conn.Sql = "SELECT Count(*) as NumRows FROM MainMismah WHERE MismahNumber=@docNo AND MismahType=@docType AND Year=@year AND MismahLocked='פתוח'";
                    conn.AddParameters(docNo, docType, year);
                    // Zero means no matching row is still in the lock state the query tests, so an
                    // already closed or missing document is refused.
                    var cnt = (int)conn.ExecuteScalar();

                    if (cnt <= 0)
                        return false;

                    conn.Sql = "UPDATE MainMismah SET MismahLocked='סגור', MefikName=@UserName WHERE MismahNumber=@docNo AND MismahType=@docType AND Year=@year";
                    // Values are added in placeholder order, which differs between the three
                    // statements, because OleDb binds parameters by position.
                    conn.AddParameters(GetCurrentUser(), docNo, docType, year);
                    conn.ExecuteNonQuery();

                    conn.Sql = "UPDATE ShivukMismah SET Transfer=-1 WHERE MismahType=@docType AND MismahNumber=@docNo AND YearNo=@year";
                    conn.AddParameters(docType, docNo, year);
                    conn.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(Log.GetCurrentMethod(), e);
                return false;
            }
        }

        internal static bool ValidationChange(Document doc)
        {
            try
            {
                // The stored copy is read for the global Year, not a year taken from the document.
                var beforeDoc = LoadDocument(doc.Main.DocNo, doc.Main.DocTypeName, Year);
                if (beforeDoc.Main.IsLocked)
                    return false;

                if (!doc.Main.Equals(beforeDoc.Main) && !doc.Main.CheckChange(beforeDoc.Main))
                    return false;

                // TakeWhile counts the leading items that pass, so a shorter count means some item
                // failed; an item new to the stored copy gets a null beforeItem.
                if (doc.Details.Count() != doc.Details.TakeWhile((item) =>
                {
                    var beforeItem = beforeDoc.Details.FirstOrDefault((i) => i.ItemNo == item.ItemNo);
                    return item.Equals(beforeItem) || item.CheckChange(beforeItem, doc.Main.DocType);
                }).Count())
                    return false;

                // When Adate is off for the type, any item number shared with the stored copy
                // rejects the change; only orders have Adate on.
                if (!GetSettingByType(doc.Main.DocType).Adate)
                    if (beforeDoc.Details.Where(dt1 => doc.Details.Any(dt => dt.ItemNo == dt1.ItemNo)).Count() > 0)
                        return false;

                return true;
            }
            catch (Exception e)
            {
                Log.Error(Log.GetCurrentMethod(), e);
                return false;
            }
        }

        public static DocSetting GetDocSetting(string whereSql, object value)
        {
            // whereSql is joined into the SQL text as a column name, so only a single word is
            // accepted; null becomes "" and fails too.
            if (!System.Text.RegularExpressions.Regex.IsMatch(whereSql ?? "", @"^\w+$"))
                throw new ArgumentException("Invalid column name", nameof(whereSql));

            using (var conn = DataLayer.GetInstance(GetConnection.OleDbAri()))
            {
                // SugHan and SugMlay values above 1 become true for IsAccountancy and IsInventory.
                conn.Sql = "SELECT MismahIDNumber AS SerialNo,MismahID AS DocTypeName ,Cbool(IIF(SugHan>1,'TRUE','FALSE')) AS IsAccountancy,Cbool(IIF(SugMlay>1,'TRUE','FALSE')) AS IsInventory  FROM HgdarotMismah WHERE " + whereSql + "=@value";
                conn.AddParameters(value);
                return conn.ExecuteAndFill<DocSetting>();
            }
        }

        public static void GetSum(List<Details.DocsDetails> details, double vatPercent, out double sumMustVat, out double sumExemptVat, out double sumVat)
        {
            if (details != null)
            {
                sumMustVat = (details.Where(d => d.ItemMustVat == true)).Sum(d => d.Price).Round(2);
                sumExemptVat = (details.Where(d => d.ItemMustVat == false)).Sum(d => d.Price).Round(2);
                // VAT is taken on the unrounded taxable sum and then rounded: prices 100 taxable
                // and 50 exempt at 17 give 100, 50 and 17.
                sumVat = ((details.Where(d => d.ItemMustVat == true)).Sum(d => d.Price) * (vatPercent / 100)).Round(2);
            }
            else
            {
                sumMustVat = 0;
                sumExemptVat = 0;
                sumVat = 0;
            }
        }

        internal static Document LoadDocument(double docNo, string docType, int year)
        {
            return new Document()
            {
                Main = Main.MainDocs.Fill(docNo, docType, year),
                Details = Details.DocsDetails.Fill(docNo, docType, year),
            };
        }

        internal static (bool Ach, bool Avoda, bool Adate, bool Lak) GetSettingByType(DocTypeEnum? docType)
        {
            bool Avoda = false, Ach = false, Adate = false, Lak = false;

            // Orders enable all four flags, shipping only Ach, and any other type or null leaves
            // all false.
            switch (docType)
            {
                case DocTypeEnum.ORDER:
                    Avoda = true;
                    Ach = true;
                    Adate = true;
                    Lak = true;
                    break;
                case DocTypeEnum.SHIPPING:
                    Ach = true;
                    break;
            }
            return (Ach, Avoda, Adate, Lak);
        }

        internal static bool Equals<T>(T obj, object obj2)
        {
            if (obj2 == null)
                return false;

            if (!(obj2 is T))
                return false;

            // Properties come from obj's runtime type and are compared with object.Equals, so
            // reference-type values match only if their own Equals says so.
            foreach (var property in obj.GetType().GetProperties())
            {
                if (!object.Equals(property.GetValue(obj), property.GetValue(obj2)))
                    return false;
            }
            return true;
        }
    }
}
