/*
 * Models the base receipt line, mapped to the ShekINF table, with Cheque, Credit and EFT as
 * derived kinds. After deserialization fills the DataMember properties, SetDefault fills attribute
 * defaults: a new Currency and the current date. Subclasses override SetDefault and Insert to add
 * their own fields. Select loads the lines of one document by type and number. Insert returns the
 * string result of the dynamic Create_ShekINF call.
 */
using DalApi.Att;
using DalApi.Document.Doc;
using DalApi.Document.Main;
using DalApi.Document.Receipts;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;

namespace DalApi.Document.Receipts
{
    /// <summary>
    /// The KnownType entries let the data contract serializer accept a Cheque, Credit or EFT
    /// wherever a Receipt is declared.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(Cheque))]
    [KnownType(typeof(Credit))]
    [KnownType(typeof(EFT))]
    [Table("ShekINF")]
    public class Receipt : Details.IDetails, IValidatableObject
    {        
        [DataMember]
        [Column("ShuraType")]
        public string Type { get; set; }
        /// <summary>
        /// DocNo and LineNo are not DataMembers, so serialization never sets them. Their values
        /// come from the mapped columns.
        /// </summary>
        [Column("MismahNumber")]
        public double DocNo { get; set; }
        [Column("ShuraNumber")]
        public int? LineNo { get; set; }
        [DataMember]
        [Required]
        public double? Sum { get; set; }
        [DataMember]
        [CustomDefaultValue(typeof(DalApi.Document.Doc.Currency), "@New")]
        public Currency Currency { get; set; }
        [DataMember]
        [Column("DateChk")]
        [CustomDefaultValue("@Now")]
        public DateTime? Date { get; set; }

        /// <summary>
        /// This runs after deserialization, because the attribute is OnDeserialized. The DataMember
        /// values are already set, so overrides can use them, as EFT does with Bank.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserializing(StreamingContext context)
        {            
            SetDefault();
        }
        public virtual void SetDefault()
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            this.FillByDefualtAttribute(new Dictionary<string, object>());
        }
        /// <summary>
        /// The base check yields one success result. Subclasses override it to add their own
        /// checks.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            yield return ValidationResult.Success;            
        }
        public static List<Receipt> Select(ReceiptDocTypeEnum docType, double docNo) =>
            FillObject.FromDBList<Receipt>(docType, docNo);
        public virtual string Insert(dynamic syveRix, MainDocs main)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            // Unlike EFT, the base line sends a zero number and empty texts, and passes
            // (int)main.DocType directly rather than mapping it to 2 or 1.
            return syveRix.Create_ShekINF(LineNo, //"Isdeb",
                   0,
                   Date?.ToString("dd/MM/yy"), // Date format default from sql server "Isdate",
                   "", //"SumType",
                   0, 
                   0, "מ", Sum,//"Isbalance",
                   "", //"SumType1",
                   (int)(main.DocType));
        }
        public string InsertCustomFld(dynamic syveRix)
        {
            return "Create";            
        }
    }
}
