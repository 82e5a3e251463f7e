/*
 * Gives the Hebrew text for each document type in DocTypeEnum. Each static property builds a new
 * instance on every read, so two reads are never the same reference and only Value should be
 * compared. ConvertToDocTypeStr picks the matching property for a member, and DocTypeDic holds
 * texts keyed by the member's number.
 */
using System;
using System.Collections.Generic;

namespace DalApi.Document.Main
{
    public class DocTypeStr
    {
        /// <summary>
        /// Both constructors are private, so only this class makes instances; this one leaves Value
        /// null.
        /// </summary>
        private DocTypeStr()
        {

        }

        private DocTypeStr(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// Expression-bodied properties: every access returns a fresh object.
        /// </summary>
        public static DocTypeStr ORDER => new DocTypeStr("הזמנה");
        public static DocTypeStr SHIPPING => new DocTypeStr("תעודת משלוח");
        public static DocTypeStr SHIPPING_SUPPLIER => new DocTypeStr("ספק משלוח");
        public static DocTypeStr RETURN => new DocTypeStr("תעודת החזרה");
        public static DocTypeStr DEAL_INVOICE => new DocTypeStr("חשבונית עסקה");
        public static DocTypeStr TAX_INVOICE => new DocTypeStr("חשבונית אשראי");
        public static DocTypeStr CONCENTRATION_INVOICE => new DocTypeStr("חשבונית מס ריכוז");
        public static DocTypeStr TAX_RECEIPT_INVOICE => new DocTypeStr("חשבונית מס/קבלה");
        public static DocTypeStr RECEIPT => new DocTypeStr("קבלה");
        public static DocTypeStr PURCHASE_ORDER => new DocTypeStr("הזמנת רכש מספק");
        public static DocTypeStr PRICE_OFFER => new DocTypeStr("הצעת מחיר");

        public static DocTypeStr ConvertToDocTypeStr(DocTypeEnum docType)
        {
            // A member with no case, such as (DocTypeEnum)99, returns this instance, whose Value
            // is null, instead of throwing.
            DocTypeStr docTypeStr = new DocTypeStr();
            switch (docType)
            {
                case DocTypeEnum.ORDER:
                    docTypeStr = ORDER;
                    break;
                case DocTypeEnum.SHIPPING:
                    docTypeStr = SHIPPING;
                    break;
                case DocTypeEnum.SHIPPING_SUPPLIER:
                    docTypeStr = SHIPPING_SUPPLIER;
                    break;
                case DocTypeEnum.RETURN:
                    docTypeStr = RETURN;
                    break;
                case DocTypeEnum.DEAL_INVOICE:
                    docTypeStr = DEAL_INVOICE;
                    break;
                case DocTypeEnum.TAX_INVOICE:
                    docTypeStr = TAX_INVOICE;
                    break;
                case DocTypeEnum.CONCENTRATION_INVOICE:
                    docTypeStr = CONCENTRATION_INVOICE;
                    break;
                case DocTypeEnum.TAX_RECEIPT_INVOICE:
                    docTypeStr = TAX_RECEIPT_INVOICE;
                    break;
                case DocTypeEnum.RECEIPT:
                    docTypeStr = RECEIPT;
                    break;
                case DocTypeEnum.PURCHASE_ORDER:
                    docTypeStr = PURCHASE_ORDER;
                    break;
                case DocTypeEnum.PRICE_OFFER:
                    docTypeStr = PRICE_OFFER;
                    break;
            }
            return docTypeStr;
        }

        /// <summary>
        /// The dictionary is keyed by the enum's number. Its texts match the properties' texts
        /// except for SHIPPING_SUPPLIER, so the two cannot be swapped for that type. It is a public
        /// static field shared by all callers.
        /// </summary>
        public static Dictionary<int, string> DocTypeDic = new Dictionary<int, string>
        {
            { (int)DocTypeEnum.ORDER,"הזמנה"},
            { (int)DocTypeEnum.SHIPPING,"תעודת משלוח"},
            { (int)DocTypeEnum.SHIPPING_SUPPLIER,"תעודת משלוח סוכן"},
            { (int)DocTypeEnum.RETURN,"תעודת החזרה" },
            { (int)DocTypeEnum.DEAL_INVOICE,"חשבונית עסקה" },
            { (int)DocTypeEnum.TAX_INVOICE,"חשבונית אשראי" },
            { (int)DocTypeEnum.CONCENTRATION_INVOICE,"חשבונית מס ריכוז" },
            { (int)DocTypeEnum.TAX_RECEIPT_INVOICE,"חשבונית מס/קבלה" },
            { (int)DocTypeEnum.RECEIPT,"קבלה" },
            { (int)DocTypeEnum.PURCHASE_ORDER,"הזמנת רכש מספק"},
            { (int)DocTypeEnum.PRICE_OFFER,"הצעת מחיר" }
        };
    }
}
