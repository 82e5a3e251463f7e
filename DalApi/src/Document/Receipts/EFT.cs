/*
 * Models an electronic-transfer receipt line: it extends Receipt with a transfer number, bank
 * code, branch and account. Its SetDefault override fills BankName from the Card table using the
 * bank code. Because the base class calls SetDefault after deserialization, BankName is set before
 * Insert passes the line to the dynamic Create_ShekINF call.
 */
using DalApi.Att;
using DalApi.Document.Doc;
using DalApi.Document.Main;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace DalApi.Document.Receipts
{
    [DataContract(Namespace = "")]
    class EFT : Receipt
    {
        [DataMember]
        [DefaultValue(0d)]
        public double? Number { get; set; }
        [DataMember]
        [Required]
        [CheckExist(tblName: "Card", field: "CardNumber", _default: 0, where: "AND SugID='ב'", message: "")]
        public int? Bank { get; set; }
        [DefaultValueDB("Card", "CardName", "CardNumber=@Bank")]
        public string BankName { get; set; }
        [DataMember]
        public int Branch { get; set; }
        [DataMember]
        [DefaultValue("")]
        public string Account { get; set; }

        public override void SetDefault()
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // The "@Bank" key must match the parameter name in BankName's DefaultValueDB query. A
            // null Bank is bound as a null value.
            Dictionary<string, object> qParam = new Dictionary<string, object>() { { "@Bank", Bank } };
            this.FillByDefualtAttribute(qParam);
        }

        public override string Insert(dynamic syveRix, Main.MainDocs deals)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // The argument after "רגיל" is 2 for a RECEIPT document and 1 for any other type. The
            // symbol is read at index Type - 1, so a currency type of 1 reads Symbol[0]. A null
            // Date passes null.
            return syveRix.Create_ShekINF(LineNo, //"Isdeb",
                   Number,
                   Date?.ToString("dd/MM/yy"),
                   BankName, //ACCOUNTNAME
                   Account, //ACCOUNT
                   Branch,//"Branch",
                   "ה",//ItemKey
                   Sum,//"Isbalance",
                   "רגיל",//"SumType1", 
                   (deals.DocType == DocTypeEnum.RECEIPT ? 2 : 1),
                   0, 0, Currency.Type, Doc.Currency.Symbol[(int)Currency.Type - 1], Currency.Gate, Bank);
        }    
    }
}
