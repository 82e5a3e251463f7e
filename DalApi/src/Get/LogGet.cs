/*
 * Log category enums: LogCaptionInForm fixes explicit values, LogCaptionEnum counts from zero.
 */
namespace DalApi.Get {
    public enum LogCaptionEnum {
        PRICELIST,
        PRICELIST_GROUP,
        PRICELIST_REPLACE,
        DOCUMENT
    }

    public enum LogCaptionInForm {
        AUTOGROUP_CHG = 0,
        Parit_AddNew_Yad = 8
    }
}
