/*
 * Serializable enums for document types, receipt document types, document status and transaction
 * types. ReceiptDocTypeEnum numbers its members 1 and 2, not the DocTypeEnum values 320 and 400,
 * so moving between the two enums needs an explicit mapping rather than a cast.
 */
using System.Runtime.Serialization;

[DataContractAttribute]
public enum DocTypeEnum {
    [EnumMember]
    ORDER = 100,
    [EnumMember]
    SHIPPING = 200,
    [EnumMember]
    SHIPPING_SUPPLIER = 205,
    [EnumMember]
    RETURN = 210,
    [EnumMember]
    DEAL_INVOICE = 300,
    [EnumMember]
    TAX_INVOICE = 305,
    [EnumMember]
    CONCENTRATION_INVOICE = 310,
    [EnumMember]
    TAX_RECEIPT_INVOICE = 320,
    [EnumMember]
    TAX_CREDIT_INVOICE = 330,
    [EnumMember]
    RECEIPT = 400,
    [EnumMember]
    PURCHASE_ORDER = 500,
    [EnumMember]
    PRICE_OFFER = 1010
}

public enum ReceiptDocTypeEnum {
    [EnumMember]
    TAX_RECEIPT_INVOICE = 1,
    [EnumMember]
    RECEIPT = 2
}

[DataContractAttribute]
public enum StatusDocEnum {
    [EnumMember]
    ORIGINAL = 1,
    [EnumMember]
    COPY = 2,
    [EnumMember]
    CANCEL = 3
}

[DataContractAttribute]
public enum TranTypeEnum {
    [EnumMember]
    GENERAL = 1,
    [EnumMember]
    PAYMENTS = 2,
    [EnumMember]
    CREDIT = 3
}
