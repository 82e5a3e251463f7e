/*
 * Represents a credit-card line of a receipt document, with its card, provider (SolekNo) and
 * instalment details. SetDefault fills the attribute defaults and normalises the instalment
 * fields. It then moves Date to the provider's charge date via CalcCreditDate. Validate checks
 * that the instalments add up to Sum. Insert sends everything, including the expiry as "ddMM" and
 * a text label for the transaction type, to Create_ShekINF on the object given as syveRix.
 */
using DalApi.Att;
using DB;
using Log4NetGlobal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Runtime.Serialization;

namespace DalApi.Document.Receipts
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(Receipt))]
    public class Credit : Receipt
    {
        [DataMember]
        [DefaultValue(TranTypeEnum.GENERAL)]
        public TranTypeEnum? TransactionType { get; set; } //סוג עסקה אצל הספק

        [DataMember]
        [DefaultValue(7)]
        [CheckExist("CreditList", "CreditNumber", 7)]
        public int? SolekNo { get; set; } //מספר ספק אשראי

        [DefaultValueDB("CreditList", "CreditName", "CreditNumber=@SolekNo")]
        public string SolekName { get; set; } //שם ספק אשראי

        [DataMember]
        [DefaultValue("")]
        public string CreditNo { get; set; } //מספר כרטיס אשראי

        [DataMember]
        [DefaultValue("")]
        public string CustomerID { get; set; } //עה'ק לאשראי

        [DataMember]
        public double? FirstPay { get; set; }//סכום תשלום ראשון

        [DataMember]
        public double ConstPay { get; set; }//סכום תשלום קבוע

        [DataMember]
        public int CountPay { get; set; } //מספר תשלומים

        [DataMember]
        public DateTime? DateExpired { get; set; }

        public override void SetDefault()
        {
            Log.Info(Log.GetCurrentMethod());
            // @SolekNo feeds the DefaultValueDB query that fills SolekName. It falls back to 7,
            // the same provider as the property's DefaultValue.
            FillObject.FillByDefualtAttribute(this, new Dictionary<string, object>() { { "@SolekNo", SolekNo ?? 7 } });
            // DateTime.MinValue marks "no expiry"; Insert turns it into an empty string.
            DateExpired = DateExpired ?? DateTime.MinValue;
            // Any count above one forces the PAYMENTS transaction type, whatever type was given.
            if (CountPay > 1)
                TransactionType = TranTypeEnum.PAYMENTS;
            // A count of zero becomes a single payment of the whole Sum. For example, Sum 300
            // gives CountPay 1 and FirstPay 300, which passes Validate because (1-1)*ConstPay +
            // 300 = 300.
            if (CountPay == 0)
            {
                CountPay = 1;
                FirstPay = Sum;
            }
            CalcCreditDate();
        }

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            Log.Info(Log.GetCurrentMethod());
            List<ValidationResult> result = new List<ValidationResult>();
            result.AddRange(base.Validate(validationContext));
            // For example, Sum 1000 with CountPay 4, FirstPay 250 and ConstPay 250 gives 3*250 +
            // 250 = 1000, which is valid. A null FirstPay makes the left side null, which never
            // equals Sum, so an error is added.
            if ((CountPay - 1) * ConstPay + FirstPay != Sum)
                result.Add(new ValidationResult("Sum Payments Not Valid"));
            // Null entries from the base results are dropped.
            result.RemoveAll(a => a == null);
            return result;
        }

        public override string Insert(object syveRix, Main.MainDocs main)
        {
            Log.Info(Log.GetCurrentMethod());
            var dateExpired = DateExpired == DateTime.MinValue ? "" : DateExpired?.ToString("ddMM");
            string transactionType = GetTranStr(TransactionType.Value);
            // The arguments are CountPay > 1 passed as a 1/0 flag, the card number, customer ID,
            // expiry and instalment data, then the currency type a second time.
            string retFromTalbevio = ((dynamic)syveRix).Create_ShekINF(LineNo, 0, Date?.ToString("dd/MM/yy"), SolekName,
                        CountPay > 1 ? 1 : 0, 0, "א", Sum, transactionType,
                main.DocType == DocTypeEnum.RECEIPT ? 2 : 1, 0, 0, Currency.Type,
                Doc.Currency.Symbol[(int)Currency.Type - 1], Currency.Gate, "", 1, CreditNo, CustomerID, dateExpired, "", 1, CountPay > 0 ? 6 : 0,
                        CountPay, FirstPay, ConstPay, Currency.Type
            );
            return retFromTalbevio;
        }

        /// <summary>
        /// Values outside the three listed cases get the same label as GENERAL.
        /// </summary>
        private string GetTranStr(TranTypeEnum tranType)
        {
            switch (tranType)
            {
                case TranTypeEnum.GENERAL:
                    return "רגיל";
                case TranTypeEnum.PAYMENTS:
                    return "תשלומים";
                case TranTypeEnum.CREDIT:
                    return "קרדיט";
            }
            return "רגיל";
        }
        /// <summary>
        /// Looks for the CreditDay row of SolekNo whose FirstDay–EndDay range holds today's day of
        /// the month, not Date's day. For example, Date 15/01 with CreditDay 31 and CurMonth 0
        /// moves to February, clamps 31 to 28 in a non-leap year, and gives 28/02.
        /// </summary>
        private void CalcCreditDate()
        {

            try
            {


                using (var conn = DataLayer.GetInstance(GetConnection.OleDbAri()))
                {
                    //קרדיט קאד / מס' ספק קרדיט
                    conn.Sql =
                        $"SELECT CreditDay, CurMonth FROM CreditDay WHERE CreditNumber = {SolekNo} AND FirstDay <= {DateTime.Now.Day} AND EndDay >= {DateTime.Now.Day}";

                    DataTable tbl = conn.ExecuteDataTable();

                    if (tbl.Rows.Count > 0)
                    {
                        int creditDay = Convert.ToInt32(tbl.Rows[0]["CreditDay"]);
                        byte curMonth = (byte)tbl.Rows[0]["CurMonth"];

                        // A CreditDay of 0 is treated as the first of the month.
                        if (creditDay == 0) creditDay = 1;
                        if (curMonth == 0) Date = Date?.AddMonths(1);

                        if (creditDay > DateTime.DaysInMonth(((DateTime)Date).Year, ((DateTime)Date).Month))
                            creditDay = DateTime.DaysInMonth(((DateTime)Date).Year, ((DateTime)Date).Month);

                        // The date is rebuilt as day/month/year text and parsed back with
                        // Convert.ToDateTime, so any time of day in Date is lost.
                        var credDate = creditDay + "/" + Date.Value.Month + "/" + Date.Value.Year;
                        Date = Convert.ToDateTime(credDate);
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and Date keeps whatever value it had reached.
                Log.Error(Log.GetCurrentMethod(), ex);
            }
        }
    }
}
