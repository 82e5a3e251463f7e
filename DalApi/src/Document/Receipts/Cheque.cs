/*
 * Represents a cheque line of a receipt document. SetDefault fills the attribute defaults and then
 * reads BankName from the Bank table by the Bank number. Insert passes the cheque fields to
 * Create_ShekINF on the object given as syveRix and returns that call's string. BankName is set
 * only in SetDefault, so Insert sends whatever BankName holds unless SetDefault ran first.
 */
using DalApi.Att;
using Log4NetGlobal;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DalApi.Document.Receipts
{
    [DataContract(Namespace = "")]
    public class Cheque : Receipt
    {
        [DataMember]
        [Column("ShekNumber")]
        [Required]
        public double? Number { get; set; } //מס' הפקודה

        [DataMember]
        [Required]
        [CheckExist("Bank", "BankNumber", 0, IgnoreDefault = false, ConnectionType = DB.ConnectionTypeEnum.Ari)]
        public int? Bank { get; set; }

        public string BankName { get; set; }

        [DataMember]
        public int Branch { get; set; }

        [DataMember]
        public int Account { get; set; }

        public override void SetDefault()
        {
            Log.Info(Log.GetCurrentMethod());
            // No parameters are supplied, so only defaults that need no query values can be filled
            // here.
            FillObject.FillByDefualtAttribute(this, new Dictionary<string, object>());

            using (var conn = DB.DataLayer.GetInstance(DB.GetConnection.OleDb(DB.ConnectionTypeEnum.Ari)))
            {
                conn.Sql = $"SELECT BankName FROM Bank WHERE BankNumber = {Bank}";
                // ExecuteScalar's result is cast straight to string, so the BankName column must
                // come back as text.
                BankName = (string)conn.ExecuteScalar();
            }
        }

        public override string Insert(object syveRix, Main.MainDocs deals)
        {
            Log.Info(Log.GetCurrentMethod());
            // The document-kind argument is 2 for RECEIPT documents and 1 for any other type.
            // Currency.Type is treated as 1-based when picking the symbol, so Type 1 selects
            // Symbol[0].
            string retFromTalbevio = ((dynamic)syveRix).Create_ShekINF(LineNo, Number, Date?.ToString("dd/MM/yy"), BankName,
                Account, Branch, "ש", Sum, "",
                deals.DocType == DocTypeEnum.RECEIPT ? 2 : 1, 0, 0, Currency.Type,
                Doc.Currency.Symbol[(int)Currency.Type - 1], Currency.Gate);
            return retFromTalbevio;
        }
    }
}
