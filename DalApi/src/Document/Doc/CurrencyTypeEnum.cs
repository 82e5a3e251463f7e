/*
 * Serializable currency kinds. MainDocs subtracts one from the value to index currency names.
 */
namespace DalApi.Document.Doc {
    using System.Runtime.Serialization;

    [DataContractAttribute]
    public enum CurrencyTypeEnum {
        [EnumMember]
        SHEKEL = 1,
        [EnumMember]
        DOLAR = 2
    }
}
