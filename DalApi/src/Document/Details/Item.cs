/*
 * Serializable product record with a code, name and unit price; Number and Name are marked
 * Required, and Number also carries a CheckExist attribute naming ShivukIndex, CardNumber and "0"
 * for validation elsewhere.
 */
using DalApi.Att;
using Log4NetGlobal;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace DalApi.Document.Details
{
    [DataContract]
    public class Item
    {
        ///<summary>
        ///קוד מוצר
        ///</summary>
        [DataMember]
        [Required]
        [CheckExist("ShivukIndex", "CardNumber", "0")]
        public string Number { get; set; }
        /// <summary>
        /// שם מוצר
        /// </summary>
        [DataMember]
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// מחיר ליחידה
        /// </summary>
        [DataMember]
        public double PriceUnit { get; set; }
    }
}
