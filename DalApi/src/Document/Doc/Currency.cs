/*
 * Holds a currency type and exchange rate for data contract serialization, replacing a zero rate
 * with 1 both on construction and after deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace DalApi.Document.Doc
{
    [DataContract]
    public class Currency
    {
        /// <summary>
        /// Callers index this as (int)Type - 1, so the first entry pairs with enum value 1.
        /// </summary>
        internal static readonly string[] Symbol = new string[2] { "₪", "$" };
        internal static readonly string[] Name = new string[2] { "שקל", "דולר" };
        public Currency()
        {
            OnDeserializing(default(StreamingContext));
            Type = CurrencyTypeEnum.SHEKEL;
        }

        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // A zero Gate, the default when it is unset or absent from the payload, becomes 1.
            Gate = Gate == 0 ? 1 : Gate;
        }

        [DataMember]
        public double Gate { get; set; }
        [DataMember]
        public CurrencyTypeEnum Type { get; set; }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is Currency)) return false;
            Currency item = (Currency)obj;
            if (Gate != item.Gate) return false;
            if (Type != item.Type) return false;
            return true;
        }
        public override int GetHashCode()
        {
            int res = 0;
            return res;
        }
    }
}
