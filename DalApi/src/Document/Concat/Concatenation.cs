/*
 * Represents an existing document, keyed by DocNo, DocType and DocYear, that is concatenated into
 * a main document. After the data contract serializer fills the three keys, SetDefault loads the
 * document's detail lines and customer number from ShivukMismah and MainMismah. The details must
 * therefore be loaded before CheckDetails or Concat runs. Validate reports a missing document, a
 * closed one, or lines already transferred, and CheckDetails compares another line list with the
 * loaded lines. Concat links the main document's lines to this one, marks these lines transferred,
 * closes the document, and writes UP_ShivukMismah, UP_MainMismah and MismahLog rows.
 */
using DB;
using DalApi.Att;
using DalApi.Document.Details;
using DalApi.Document.Main;
using DalApi.Document.Doc;
using Log4NetGlobal;
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.ServiceModel;


namespace DalApi.Document.Concat
{
    [DataContract]
    public class Concatenation
    {
        [DataMember]
        [Required]
        public long DocNo { get; set; }

        [DataMember]
        [Required]
        public DocTypeEnum DocType { get; set; }

        [DataMember]
        [Required]
        public int DocYear { get; set; }

        [DefaultValueDB("MainMismah", "LakouahCod", "MismahNumber=@DocNo AND MismahIDNumber=@DocType AND YearNo=@Year")]
        public double? CustomerNo { get; set; }

        [DefaultValueDB("ShivukMismah", "*", "MismahNumber=@DocNo AND MismahIDNumber=@DocType AND YearNo=@Year")]
        public List<DocsDetails> details { get; set; }


        /// <summary>
        /// Runs after deserialization has set DocNo, DocType and DocYear, which every query in
        /// SetDefault needs.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserializing(StreamingContext context)
        {
            SetDefault();
        }

        /// <summary>
        /// Loads the lines first and the customer number second on one connection, then lets each
        /// line fill its attribute-driven defaults, keyed by its item number. Any failure is logged
        /// and rethrown, so deserialization fails with it.
        /// </summary>
        public virtual void SetDefault()
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());

                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    // get details by doc No
                    db.Sql = $"SELECT ShuraNumber AS LineNo, Amount, ParitNumber AS ItemNo, ParitName AS ItemName, Cash AS PriceUnit, " +
                             $"HanahaAhuz AS DiscountPercent, TotalShura AS Price, HanNumber AS AccountNo, Transfer, Amount2, StatusMismah, " +
                             $"KamutView, MatTotalLine " +
                             $"FROM ShivukMismah" +
                             $" WHERE MismahNumber={DocNo} AND MismahIDNumber={(int)DocType} AND YearNo={DocYear} ORDER BY ShuraNumber";

                    // The aliases give the columns the DocsDetails names, such as LineNo, ItemNo,
                    // ItemName and Price. Lines are ordered by ShuraNumber because Concat reads
                    // ShivukMismah again in the same order and pairs its rows with details by
                    // index.
                    details = db.ExecuteAndFillList<DocsDetails>();

                    //get customer account
                    db.Sql = $"SELECT LakouahCod FROM MainMismah WHERE MismahNumber={DocNo} AND MismahIDNumber={(int)DocType} AND YearNo={DocYear}";
                    object customerNo = db.ExecuteScalar();
                    // No row (null) gives 0; otherwise the scalar is unboxed directly as double,
                    // so LakouahCod must come back as a double.
                    CustomerNo = customerNo == null ? 0 : (double)customerNo;
                }
                //get Default Details
                foreach (DocsDetails dtl in details)
                {
                    // The only key offered is @ItemNo, and a null item number is sent as an empty
                    // string.
                    Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        { $"@ItemNo", dtl.ItemNo is null? "" :dtl.ItemNo}
                    };
                    FillObject.FillByDefualtAttribute(dtl, parameters);
                }

            }
            catch (System.Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                throw;
            }
        }


        /// <summary>
        /// Collects every problem instead of stopping at the first; an exception becomes a single
        /// result carrying its message instead of being thrown. These queries identify the type
        /// through MismahType, the text DocTypeDic gives for the numeric DocType.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());

                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    List<ValidationResult> results = new List<ValidationResult>();

                    db.Sql = "SELECT MismahLocked FROM MainMismah " +
                             $"WHERE MismahNumber = {DocNo} AND MismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}' AND YearNo = {DocYear}";
                    string lockstatus = (string)db.ExecuteScalar();
                    // A null lock status means no MainMismah row matched.
                    if (lockstatus is null)
                        results.Add(new ValidationResult("Concat document does not exist"));
                    // This is the same literal that Concat writes into MismahLocked when it closes
                    // the document.
                    if (lockstatus == "סגור")
                        results.Add(new ValidationResult($"Concat document is closed"));

                    db.Sql = "SELECT Transfer FROM ShivukMismah " +
                             $"WHERE MismahNumber = {DocNo} AND MismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}' AND YearNo = {DocYear}";
                    DataTable dt = db.ExecuteDataTable();

                    foreach (DataRow row in dt.Rows)
                    {
                        // Concat sets Transfer to -1, so any non-zero value marks a line as
                        // already transferred, and one result is added for each such line.
                        if (Convert.ToInt32(row["Transfer"]) != 0)
                            results.Add(new ValidationResult($"Details are transfered"));
                    }

                    return results;
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                return new List<ValidationResult> { new ValidationResult(ex.Message) };
            }
        }

        /// <summary>
        /// Walks both lists in order, with j over documentDetails and k over the loaded details. It
        /// returns true only if every loaded line finds a matching line in documentDetails, in the
        /// same relative order.
        /// </summary>
        public bool CheckDetails(List<DocsDetails> documentDetails)
        {
            //rows
            int j = 0;
            int k = 0;
            while (j < documentDetails.Count && k < details.Count)
            {
                // Lines match on ItemNo, except that two lines with an empty ItemNo match only
                // when their names are also equal.
                if (documentDetails[j].ItemNo == details[k].ItemNo &&
                    !(documentDetails[j].ItemNo == "" && details[k].ItemNo == "" && documentDetails[j].ItemName != details[k].ItemName))
                {
                    // A matched pair must also agree on name, on amount, and on price after
                    // Extension.Round to two places; any difference ends the check with false.
                    if (!((documentDetails[j].ItemName == details[k].ItemName && documentDetails[j].Amount == details[k].Amount)) ||
                        Extension.Round(documentDetails[j].Price, 2) != Extension.Round(details[k].Price, 2))
                        return false;
                    k++;
                }
                // Lines in documentDetails with no counterpart are skipped, but every loaded line
                // must be matched in order.
                j++;
            }

            // Example: documentDetails A, X, B against loaded A, B gives a match on A, skips X,
            // matches B, and k reaches 2, so the result is true. Loaded B, A would leave k at 1
            // and return false.
            if (k < details.Count)
                return false;

            return true;
        }

        /// <summary>
        /// Runs its statements one after another and records a message for each one that affects
        /// zero rows. After the last step it throws one exception listing them. SetDefault must
        /// already have loaded details.
        /// </summary>
        public void Concat(double mainDocNo, Document.Main.MainDocs main)
        {
            try
            {
                Log.Info(Log.GetCurrentMethod());
                using (IDataLayer db = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    string res = "";

                    // Points the main document's lines for the current GlobalSetting.Year back to
                    // this document through the BF columns.
                    db.Sql = "UPDATE ShivukMismah " +
                             $"SET BFMismahNumber = {DocNo}, BFMismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}', BFYearNo = {DocYear} " +
                             $"WHERE MismahNumber = {mainDocNo} AND MismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)main.DocType]}' AND YearNo = {DB.GlobalSetting.Year}";
                    int res1 = db.ExecuteNonQuery();
                    if (res1 == 0) res += $"Failed to update ShivukMismah BF";

                    db.Sql = $"UPDATE ShivukMismah SET Transfer = -1 " +
                             $"WHERE MismahNumber = {DocNo} AND MismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}' AND YearNo = {DocYear}";
                    int res2 = db.ExecuteNonQuery();
                    if (res2 == 0) res += $", Failed to update ShivukMismah Transfer";

                    db.Sql = $"SELECT Amount2, StatusMismah, KamutView, MatTotalLine FROM ShivukMismah" +
                             $" WHERE MismahNumber={DocNo} AND MismahIDNumber={(int)DocType} AND YearNo={DocYear} ORDER BY ShuraNumber";
                    // Read in the same ShuraNumber order as SetDefault, so dt.Rows[idx] belongs to
                    // details[idx]. If fewer rows come back than details holds, Rows[idx] throws.
                    DataTable dt = db.ExecuteDataTable();
                    int cnt = 0;
                    int idx = 0;
                    foreach (DocsDetails detail in details)
                    {
                        DataRow dr = dt.Rows[idx];
                        db.Sql = "INSERT INTO UP_ShivukMismah " +
                                 $"VALUES ({DocNo}, '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}', {DocYear}, {detail.LineNo}, {detail.Amount}, {detail.Price}, {dr["Amount2"]}, -1, {(int)dr["StatusMismah"]}, '{dr["KamutView"]}', {dr["MatTotalLine"]})";
                        int rs = db.ExecuteNonQuery();
                        cnt += rs;
                        // cnt counts the rows inserted so far, so the message shows how many
                        // inserts had succeeded before this one.
                        if (rs == 0) res += $", Failed to update UP_ShivukMismah{cnt}";
                        idx++;
                    }

                    // Closes the document with the lock literal that Validate checks for.
                    db.Sql = "UPDATE MainMismah SET MismahLocked = 'סגור' " +
                             $"WHERE MismahNumber = {DocNo} AND MismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}' AND YearNo = {DocYear}";
                    int res4 = db.ExecuteNonQuery();
                    if (res4 == 0) res += $", Failed to update MainMismah";

                    db.Sql = "SELECT StatusMismah FROM MainMismah " +
                             $"WHERE MismahNumber = {DocNo} AND MismahType = '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}' AND YearNo = {DocYear}";
                    object status = db.ExecuteScalar();

                    // main.IsLocked selects which of the two status literals is stored.
                    db.Sql = $"INSERT INTO UP_MainMismah " +
                             $"VALUES ({DocNo}, '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}', {DocYear}, '{(main.IsLocked? "פתוח" : "סגור")}', {status})";
                    int res3 = db.ExecuteNonQuery();
                    if (res3 == 0) res += $", Failed to update UP_MainMismah";

                    // The log date is written as dd/MM/yy text from the local clock.
                    db.Sql = "INSERT INTO MismahLog " +
                             $"VALUES ({DocNo}, '{Document.Main.DocTypeStr.DocTypeDic[(int)DocType]}', {DocYear}, {mainDocNo}, '{Document.Main.DocTypeStr.DocTypeDic[(int)main.DocType]}', {DB.GlobalSetting.Year}, '{DateTime.Now.ToString("dd/MM/yy")}')";
                    int res5 = db.ExecuteNonQuery();
                    if (res5 == 0) res += $", Failed to update MismahLog";


                    // Every earlier statement has already run when this throws; the exception only
                    // reports which steps affected no rows.
                    if (res != "")
                        throw new Exception(res);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Log.GetCurrentMethod(), ex);
                throw;
            }

        }
    }
}
