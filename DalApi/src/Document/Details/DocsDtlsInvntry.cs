using DalApi.Att;
using Log4NetGlobal;
using System;


namespace DalApi.Document.Details
{
    public class DocsDtlsInvntry : DocsDetails
    {
        /// <param name="uPInvntry"> 0-פירוק,מלאי (העברה בין מחסנים) ,1-הזנת מלאי (גם בפתיחה),2-...</param>
        /// <param name="invntryType">סוג מלאי 0-מחיר ממוצע,1-ולאחרונה,2-מחיר אחרון,3-מחיר מחירון</param>
        /// <param name="invntryVal">מלאי ערך חדש</param>
        /// <param name="uPInvntryCash">האם עדכון מלאי ביתרת מזומן 0-לא,1-כן</param>
        /// <param name="invntryVal2">מלאי ערך קודם</param>
        public DocsDtlsInvntry(bool uPInvntry, int invntryType, double invntryVal, bool uPInvntryCash, double invntryVal2)
        {
            UPInvntry = uPInvntry;
            InvntryType = invntryType;
            InvntryVal = invntryVal;
            UPInvntryCash = uPInvntryCash;
            InvntryVal2 = invntryVal2;
        }
        /// <summary>
        /// קוד הנחת שורה
        /// </summary>
        public int IdDtls { get; set; }
        /// <summary>
        /// 0-פירוק,מלאי (העברה בין מחסנים) ,1-הזנת מלאי (גם בפתיחה),2-...
        /// </summary>
        public bool UPInvntry { get; set; }
        /// <summary>
        /// סוג מלאי 0-מחיר ממוצע,1-ולאחרונה,2-מחיר אחרון,3-מחיר מחירון
        /// </summary>
        public int InvntryType { get; set; }
        /// <summary>
        /// מלאי ערך חדש
        /// </summary>
        public double InvntryVal { get; set; }
        /// <summary>
        /// האם עדכון מלאי ביתרת מזומן 0-לא,1-כן
        /// </summary>
        public bool UPInvntryCash { get; set; }
        /// <summary>
        /// מלאי ערך קודם
        /// </summary>
        public double InvntryVal2 { get; set; }



        public override string Insert(dynamic syveRix, Main.MainDocs main)
        {
            Log.Info(Log.GetCurrentMethod());
            return syveRix.Create_Line_Doc(main.DocDateAfterParse?.ToString("dd/MM/yy"), Amount, 0, 0, ItemNo, ItemName, PriceUnit, DiscountPercent, Price, LineNo, 0, "", 0, 0, main.Agent, main.CustomerNo, Warehouse, 0, Currency.Type, DalApi.Document.Doc.Currency.Symbol[(int)Currency.Type - 1], Currency.Gate, 0, ItemMustVat == true ? 0 : 1, "", main.Status, 0, 0, 0, 0, main.VatPercent, 0, 0, 0, 0, 0, 0, 0, "", 0, UPInvntry, InvntryType, InvntryVal, InvntryVal2, 0);
        }
    }
}
