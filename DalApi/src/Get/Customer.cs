/*
 * Holds a customer record exchanged as a data contract, with fields tied by attributes to columns
 * of a Card table keyed by CardNumber. OnDeserializing runs after deserialization and from the
 * constructor, and passes the object and its Number to FillObject so those fields can be filled
 * from the attribute descriptions. A Number of 0 skips this filling.
 */
using DalApi.Att;
using System.Runtime.Serialization;

namespace DalApi.Get
{
    /// <summary>
    /// Customer Object
    /// </summary>
    [DataContract]
    public class Customer
    {
        public Customer()
        {
            // Number still holds its default 0 at this point, so the check in OnDeserializing
            // skips the fill here.
            OnDeserializing(new StreamingContext());
        }

        /// <summary>
        /// Customer Number
        /// </summary>
        [DataMember, CheckExist("Card", "CardNumber", 0L)]
        public long Number { get; set; }
        /// <summary>
        /// Customer Name
        /// </summary>
        [DataMember, DefaultValueDB("Card", "CardName", "CardNumber=@Number")]
        public string Name { get; set; }
        /// <summary>
        /// Customer Street
        /// </summary>
        [DataMember, DefaultValueDB("Card", "street", "CardNumber=@Number")]
        public string Street { get; set; }
        /// <summary>
        /// Customer City
        /// </summary>
        [DataMember, DefaultValueDB("Card", "City", "CardNumber=@Number")]
        public string City { get; set; }
        /// <summary>
        /// ZipCode
        /// </summary>
        [DataMember, DefaultValueDB("Card", "Mikud", "CardNumber=@Number")]
        public string ZipCode { get; set; }
        /// <summary>
        /// Phone1
        /// </summary>
        [DataMember, DefaultValueDB("Card", "Tel1", "CardNumber=@Number")]
        public string Phone { get; set; }

        [DataMember]
        public DocTypeEnum MyProperty { get; set; }

        /// <summary>
        /// Fill The Object
        /// </summary>
        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // Number is passed as the @Number value that each DefaultValueDB condition
            // "CardNumber=@Number" refers to.
            if (Number != 0)
                FillObject.FillByDefualtAttribute(this, new System.Collections.Generic.Dictionary<string, object> { { "@Number", Number } });
        }
    }
}
