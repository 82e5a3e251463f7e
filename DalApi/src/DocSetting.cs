/*
 * Plain data holder for a document type's serial number, name and two flags.
 */
namespace DalApi
{
    public class DocSetting
    {
        public int SerialNo { get; set; }
        public string DocTypeName { get; set; }
        public bool IsAccountancy { get; set; }
        public bool IsInventory { get; set; }
    }

}
